/*
 * Base for objects that carry alterations and sound. Ignite, run as a coroutine, makes sure an
 * AudioEmitter and an AlterationController exist on the same GameObject. It then has the
 * controller load its alterations and marks the object initialized. OnDestroy calls Release only
 * after Ignite has completed, and Release clears that mark again.
 */
using Cyrotor.Unity.Framework;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime;
using UnityEngine;
using Debug = System.Diagnostics.Debug;

public class AlterableBehavior : Cyrotor.Unity.Framework.Behaviour
{
	/// <summary>
	/// Set once LoadAlterations has run, so later calls return without touching the controller
	/// again.
	/// </summary>
	protected bool alterationAlredyLoaded;

	private bool IsInitialized;

	public AlterationController AlterationController
	{
		get;
		protected set;
	}

	public AudioEmitter AudioEmitter
	{
		get;
		protected set;
	}

	public AlterableBehavior()
	{
		this.alterationAlredyLoaded = false;
	}

	public virtual IEnumerator Ignite()
	{
		this.AudioEmitter = base.GetComponent<AudioEmitter>();
		if (this.AudioEmitter == null)
		{
			this.AudioEmitter = base.gameObject.AddComponent<AudioEmitter>();
		}
		this.LoadAlterations();
		this.IsInitialized = true;
		// The coroutine ends at its first step, so all the work above runs synchronously as soon
		// as it is started.
		yield break;
	}

	protected void LoadAlterations()
	{
		if (this.alterationAlredyLoaded)
		{
			return;
		}
		this.AlterationController = base.GetComponent<AlterationController>();
		if (this.AlterationController == null)
		{
			base.gameObject.AddComponent<AlterationController>();
			this.AlterationController = base.GetComponent<AlterationController>();
		}
		this.AlterationController.LoadAlterations();
		this.alterationAlredyLoaded = true;
	}

	protected virtual new void OnDestroy()
	{
		if (this.IsInitialized)
		{
			this.Release();
		}
	}

	public virtual void Release()
	{
		this.IsInitialized = false;
	}
}
