/*
 * Every interval, picks one pawn animator under this object at random and may switch it to an
 * alternative idle animation. Each pawn has a penalty that makes repeats rare. Ignite must run
 * first: it collects the pawns and seeds their penalties. Update can switch pawn animators off
 * while the object is off screen, and only counts time while the object is visible.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using UnityEngine;

public class WorldUnitAnimatorConstraint : MonoBehaviour
{
	public float IntervalInSecond = 3f;

	/// <summary>
	/// Only index 0 is read.
	/// </summary>
	public float[] AlternativeIdleWeight = new float[]
	{
		0.1f
	};

	public float RandomPenaltyWhenPlayed = 2f;

	public float RandomPenaltyWhenAnotherPlayed = 0.75f;

	public float RandomPenaltyRegainEachTurn = 0.05f;

	public float MaxPenaltyModifier = 2f;

	private float timer;

	private float[] randomPenalty;

	private bool canDeactivateAnimator;

	private WorldPawnAnimatorConstraint[] PawnAnimators
	{
		get;
		set;
	}

	public IEnumerator Ignite(bool deactivateAnimator = true)
	{
		this.PawnAnimators = base.GetComponentsInChildren<WorldPawnAnimatorConstraint>();
		if (this.PawnAnimators == null || this.PawnAnimators.Length == 0)
		{
			// With no pawns the component is disabled and randomPenalty stays null.
			base.enabled = false;
		}
		else
		{
			this.randomPenalty = new float[this.PawnAnimators.Length];
			for (int i = 0; i < this.PawnAnimators.Length; i++)
			{
				// Seeded between 0 and RandomPenaltyWhenPlayed, so pawns start out of step.
				this.randomPenalty[i] = UnityEngine.Random.Range(0f, this.RandomPenaltyWhenPlayed);
			}
		}
		this.canDeactivateAnimator = deactivateAnimator;
		yield break;
	}

	protected virtual void Update()
	{
		if (this.PawnAnimators == null)
		{
			return;
		}
		if (this.canDeactivateAnimator)
		{
			ICameraService cameraService = Services.GetService<ICameraService>();
			if (cameraService != null)
			{
				Vector3 position = base.transform.position;
				Vector3 viewportPosition = cameraService.Camera.WorldToViewportPoint(position);
				bool onScreen = true;
				// Off screen means behind the camera (z below 0) or outside the 0 to 1 viewport
				// range.
				if (viewportPosition.z < 0f || viewportPosition.x < 0f || viewportPosition.x > 1f || viewportPosition.y < 0f || viewportPosition.y > 1f)
				{
					onScreen = false;
				}
				for (int i = 0; i < this.PawnAnimators.Length; i++)
				{
					this.PawnAnimators[i].Animator.enabled = onScreen;
					this.PawnAnimators[i].enabled = onScreen;
				}
				if (!onScreen)
				{
					// Returning before the timer update pauses the interval while off screen.
					return;
				}
			}
		}
		this.timer += Time.deltaTime;
		if (this.timer > this.IntervalInSecond)
		{
			this.timer = 0f;
			int pawnIndex = UnityEngine.Random.Range(0, this.PawnAnimators.Length);
			int idleIndex = 0;
			// With weight 0.1 and penalty 0, a roll below 0.1 plays (about one time in ten). A
			// penalty of 0.1 or more blocks play. In a quiet interval every pawn regains 0.05, so
			// a penalty of 2 is gone after 40 quiet intervals.
			bool playIdle = UnityEngine.Random.Range(0f, 1f) + this.randomPenalty[pawnIndex] < this.AlternativeIdleWeight[idleIndex];
			for (int j = 0; j < this.PawnAnimators.Length; j++)
			{
				if (this.PawnAnimators[j].enabled)
				{
					if (this.PawnAnimators[j].Animator.gameObject.activeSelf)
					{
						if (j == pawnIndex && playIdle)
						{
							this.PawnAnimators[j].Animator.SetInteger("RandomIdle", idleIndex);
							this.randomPenalty[j] += UnityEngine.Random.Range(this.RandomPenaltyWhenPlayed, this.RandomPenaltyWhenPlayed * this.MaxPenaltyModifier);
						}
						else
						{
							// Every other active pawn is set to -1.
							this.PawnAnimators[j].Animator.SetInteger("RandomIdle", -1);
							if (playIdle)
							{
								// Other pawns also gain a smaller penalty whenever any pawn plays.
								this.randomPenalty[j] += UnityEngine.Random.Range(this.RandomPenaltyWhenAnotherPlayed, this.RandomPenaltyWhenAnotherPlayed * this.MaxPenaltyModifier);
							}
							else
							{
								this.randomPenalty[j] = Mathf.Max(0f, this.randomPenalty[j] - this.RandomPenaltyRegainEachTurn);
							}
						}
					}
				}
			}
		}
	}
}
