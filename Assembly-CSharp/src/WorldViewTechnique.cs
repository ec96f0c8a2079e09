/*
 * Sets up a world-map rendering technique that also acts as a service registry for the ancillary
 * components beneath it. Ignite starts every ancillary's ignition coroutine, waits for all of
 * them, runs the OnIgnite hook and then marks the technique initialized. Load attaches the
 * configured patch renderers to every world patch, then loads the ancillaries that support loading
 * and reports progress. Load relies on the WorldController and ancillary array that Ignite sets,
 * so Ignite must run first. Teardown is split across Release, UnloadAncillaries and Unload, while
 * Dispose is reached from OnDestroy or the finalizer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Diagnostics;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class WorldViewTechnique : Cyrotor.Unity.Framework.Behaviour, IDisposable, IServiceContainer, Cyrotor.Unity.Framework.IServiceProvider
{
	public WorldViewTechnique()
	{
		this.services = new Dictionary<Type, IService>();
	}

	~WorldViewTechnique()
	{
		this.Dispose(false);
	}

	public bool HasBeenInitialized { get; private set; }

	public bool HasBeenLoaded { get; private set; }

	public Cyrotor.Unity.Framework.IServiceProvider Services
	{
		get
		{
			return this;
		}
	}

	public WorldController WorldController { get; private set; }

	public WorldView WorldView { get; private set; }

	public T GetService<T>() where T : class, IService
	{
		// Services are keyed by the exact type used when registering, so a service added under a
		// concrete type is not found when requested by an interface.
		if (this.services.ContainsKey(typeof(T)))
		{
			return this.services[typeof(T)] as T;
		}
		return default(T);
	}

	public void AddService<T>(T service) where T : IService
	{
		// Dictionary.Add throws if the type already has a service, so each type can be registered
		// only once until Release clears the map.
		this.services.Add(typeof(T), service);
	}

	public void AddService(Type type, IService service)
	{
		this.services.Add(type, service);
	}

	public IService GetService(Type type)
	{
		if (this.services.ContainsKey(type))
		{
			return this.services[type];
		}
		return null;
	}

	protected bool Disposed { get; private set; }

	public void Dispose()
	{
		this.Dispose(true);
	}

	protected virtual void Dispose(bool disposing)
	{
		// This guard makes the OnDestroy and finalizer paths log and set the flags only once.
		if (!this.Disposed)
		{
			UnityEngine.Debug.Log(string.Format("Disposing({0})...", disposing.ToString()));
			this.disposing = disposing;
			this.Disposed = true;
		}
	}

	public virtual IEnumerator Ignite(WorldView worldView)
	{
		this.WorldView = worldView;
		this.WorldController = worldView.GetComponent<WorldController>();
		this.ancillaries = base.GetComponentsInChildren<Ancillary>();
		// Every ancillary is started before any is awaited, so they ignite concurrently; the next
		// loop waits on them in array order and rethrows the first failure it finds.
		UnityCoroutine[] coroutines = new UnityCoroutine[this.ancillaries.Length];
		for (int index = 0; index < this.ancillaries.Length; index++)
		{
			coroutines[index] = UnityCoroutine.StartCoroutine(this, this.ancillaries[index].Ignite(this), null);
		}
		for (int index = 0; index < this.ancillaries.Length; index++)
		{
			while (!coroutines[index].IsFinished)
			{
				if (coroutines[index].LastException != null)
				{
					throw new Exception("The world view technique has encountered an error while igniting one of its ancillaries.", coroutines[index].LastException);
				}
				yield return null;
			}
			if (coroutines[index].LastException != null)
			{
				throw new Exception("The world view technique has encountered an error while igniting one of its ancillaries.", coroutines[index].LastException);
			}
		}
		yield return this.OnIgnite();
		this.HasBeenInitialized = true;
		yield break;
	}

	public virtual IEnumerator Load()
	{
		// Patch renderers are attached before any ancillary loads.
		yield return this.ParsePatchRenderer();
		for (int index = 0; index < this.ancillaries.Length; index++)
		{
			if (this.ancillaries[index] is WorldViewTechniqueAncillary)
			{
				yield return (this.ancillaries[index] as WorldViewTechniqueAncillary).Load();
			}
			// Progress is index divided by length, so with four ancillaries it reports 0, 0.25,
			// 0.5 and 0.75.
			Progress.SetProgress((float)index / (float)this.ancillaries.Length, "Load rendering technique ancillaries.");
		}
		this.HasBeenLoaded = true;
		yield break;
	}

	public void Release()
	{
		// OnRelease runs before the ancillaries are released, so an override still sees them.
		this.OnRelease();
		if (this.ancillaries != null)
		{
			for (int i = 0; i < this.ancillaries.Length; i++)
			{
				this.ancillaries[i].Release();
				this.ancillaries[i] = null;
			}
			this.ancillaries = null;
		}
		this.HasBeenLoaded = false;
		this.HasBeenInitialized = false;
		this.services.Clear();
	}

	public void UnloadAncillaries()
	{
		if (this.ancillaries != null)
		{
			for (int i = 0; i < this.ancillaries.Length; i++)
			{
				if (this.ancillaries[i] is WorldViewTechniqueAncillary)
				{
					(this.ancillaries[i] as WorldViewTechniqueAncillary).Unload();
				}
			}
			// Once the array is dropped here, a later Release finds it null and releases no
			// ancillaries.
			this.ancillaries = null;
		}
	}

	public virtual void Unload()
	{
		this.WorldController = null;
		this.WorldView = null;
		this.WorldMovementSettings = null;
	}

	protected virtual void OnDestroy()
	{
		this.Dispose();
	}

	protected virtual IEnumerator OnIgnite()
	{
		yield break;
	}

	protected virtual void OnRelease()
	{
	}

	private void AddPatchRenderersToWorldPatch(WorldPatch worldPatch)
	{
		for (int i = 0; i < this.PatchRenderers.Length; i++)
		{
			// Each entry is a type name resolved by reflection, and the lookup is repeated for
			// every patch.
			Type type = System.Type.GetType(this.PatchRenderers[i]);
			worldPatch.AddPatchRenderer(type, this);
		}
	}

	private IEnumerator ParsePatchRenderer()
	{
		// The total is the column count multiplied by the patch count of the first column.
		int overall = this.WorldController.WorldColumns.Length * this.WorldController.WorldColumns[0].WorldPatches.Length;
		for (int column = 0; column < this.WorldController.WorldColumns.Length; column++)
		{
			for (int row = 0; row < this.WorldController.WorldColumns[column].WorldPatches.Length; row++)
			{
				Progress.SetProgress((float)(column * this.WorldController.WorldColumns[0].WorldPatches.Length + row) / (float)overall, "Parse patch renderers");
				this.AddPatchRenderersToWorldPatch(this.WorldController.WorldColumns[column].WorldPatches[row]);
			}
		}
		yield break;
	}

	public CameraSettings CameraSettings;

	public string[] PatchRenderers;

	public WorldMovementSettings WorldMovementSettings;

	public string Name = string.Empty;

	private Ancillary[] ancillaries;

	private bool disposing;

	private Dictionary<Type, IService> services;
}
