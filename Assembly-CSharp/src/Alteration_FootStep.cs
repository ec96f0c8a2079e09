/*
 * Shows footstep particles by cycling through a fixed pool of effect objects that Awake
 * instantiates. Each footstep event names a foot, and the matching bone is searched under this
 * object. The next pooled effect is moved to that bone, emits one particle, and is then parented
 * either to the bone or to the world patch under it. OnDisable destroys the pool and sets it to
 * null, and the next footstep event builds it again.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class Alteration_FootStep : Alteration
{
	public GameObject FxPrefab;

	public int EmiterCount;

	public string RightFootBoneName;

	public string LeftFootBoneName;

	public bool BindToBone;

	protected GameObject[] instantiatedFxPrefabs;

	protected ParticleSystem[] particuleSystems;

	protected int currentEmiterIndex;

	protected readonly StaticString Right = new StaticString("right");

	private readonly StaticString name = new StaticString("Alteration_FootStep");

	public override StaticString Name
	{
		get
		{
			return name;
		}
	}

	public override Response HandleEvent(StaticString eventName, params object[] parameters)
	{
		if (eventName == Name && parameters.Length >= 1)
		{
			StaticString staticString = (StaticString)parameters[0];
			string empty = string.Empty;
			// Any side other than "right" falls back to the left foot bone.
			empty = ((staticString != Right) ? LeftFootBoneName : RightFootBoneName);
			Transform transform = base.gameObject.transform.Search(empty);
			BuildPool();
			// Skips silently when the bone is not found, the pool was never built, or the index is
			// out of range, for example when EmiterCount is zero.
			if (transform != null && instantiatedFxPrefabs != null && particuleSystems != null && currentEmiterIndex < EmiterCount)
			{
				GameObject gameObject = instantiatedFxPrefabs[currentEmiterIndex];
				ParticleSystem particleSystem = particuleSystems[currentEmiterIndex];
				if (particleSystem != null)
				{
					gameObject.transform.position = transform.position;
					particleSystem.Emit(1);
					if (BindToBone)
					{
						gameObject.transform.parent = transform;
					}
					else
					{
						WorldPawn worldPawn = GetComponent<WorldPawn>();
						if (worldPawn != null)
						{
							// Without bone binding, the effect stays where it was emitted by being
							// parented to the world patch found at the bone's position.
							WorldPatch worldPatch = positionService.GetWorldPatch(positionService.GetWorldPosition(transform.position));
							if (worldPatch != null)
							{
								gameObject.transform.parent = worldPatch.RootedTransform;
							}
						}
					}
					// Round-robin: with EmiterCount 3 the index goes 0, 1, 2, 0, so the oldest
					// effect is the one reused.
					currentEmiterIndex = (currentEmiterIndex + 1) % EmiterCount;
				}
			}
		}
		return Response.Pass;
	}

	public override void OnDisable()
	{
		if (instantiatedFxPrefabs != null)
		{
			for (int i = 0; i < instantiatedFxPrefabs.Length; i++)
			{
				if (instantiatedFxPrefabs[i] != null)
				{
					Object.Destroy(instantiatedFxPrefabs[i]);
				}
			}
		}
		instantiatedFxPrefabs = null;
	}

	protected override void Awake()
	{
		base.Awake();
		BuildPool();
	}

	private void BuildPool()
	{
		// Builds the pool only once, and only when a prefab is assigned.
		if (!(FxPrefab != null) || instantiatedFxPrefabs != null)
		{
			return;
		}
		instantiatedFxPrefabs = new GameObject[EmiterCount];
		particuleSystems = new ParticleSystem[EmiterCount];
		for (int i = 0; i < EmiterCount; i++)
		{
			instantiatedFxPrefabs[i] = Object.Instantiate(FxPrefab) as GameObject;
			particuleSystems[i] = instantiatedFxPrefabs[i].GetComponentInChildren<ParticleSystem>();
			if (fxManagerParent != null)
			{
				instantiatedFxPrefabs[i].transform.parent = fxManagerParent.transform;
			}
		}
		currentEmiterIndex = 0;
	}
}
