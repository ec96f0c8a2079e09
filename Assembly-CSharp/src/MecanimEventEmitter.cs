/*
 * Turns animator events into alteration notifications for this object. Start caches the Animator
 * and its controller's instance id or disables the component; each Update then either sets up the
 * AlterationController, or asks MecanimEventManager for the events due this frame, publishes each
 * event's context and forwards its static name and optional parameter to the controller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor.Unity.Framework;
public class MecanimEventEmitter : MonoBehaviour
{
	protected Animator animator;
	protected AlterationController alterationController;
	protected List<MecanimEvent> currentEvent;
	protected int animatorControllerInstanceId;
	public UnityEngine.Object AnimatorController { get; set; }


	/// <summary>
	/// Disables the emitter when there is no Animator or no controller assigned, since Update
	/// relies on both.
	/// </summary>
	public void Start()
	{
		this.animator = base.GetComponent<Animator>();
		if (this.animator == null)
		{
			Debug.LogWarning("Do not find animator component.");
			base.enabled = false;
		}
		else
		{
			this.AnimatorController = this.animator.runtimeAnimatorController;
			if (this.AnimatorController == null)
			{
				Debug.LogWarning("Please assgin animator in editor. Add emitter at runtime is not currently supported.");
				base.enabled = false;
			}
			else
			{
				this.animatorControllerInstanceId = this.AnimatorController.GetInstanceID();
				this.currentEvent = new List<MecanimEvent>();
				this.alterationController = null;
			}
		}
	}
	public void Update()
	{
		// Until the alteration controller exists, a frame only retries setup and reads no events.
		if(this.alterationController == null)
		{
			this.LoadAlterations();
			return;
		}

		MecanimEventManager.GetEvents(this.currentEvent, this.animatorControllerInstanceId, this.animator);
		MecanimEvent evt = null;
		for (int i = 0; i < this.currentEvent.Count; i++)
		{
			evt = this.currentEvent[i];
			// The static context is set before notifying, so handlers can read
			// MecanimEvent.Context for the event being sent.
			MecanimEvent.SetCurrentContext(evt);

			// Events without a string parameter get an empty argument array; otherwise
			// StaticStringParam is the single argument.
			if (string.IsNullOrEmpty(evt.StringParam))
			{
				this.alterationController.NotifyEvent(evt.EventStaticName, new object[0]);
			}
			else
			{
				this.alterationController.NotifyEvent(evt.EventStaticName, new object[]
				{
					evt.StaticStringParam
				});
			}
		}
		// The list is reused every frame and is cleared so events are not sent twice.
		this.currentEvent.Clear();
	}
    protected void LoadAlterations()
    {
        // Nothing happens until the AlterationData database is available, so Update keeps calling
        // this; missing AudioEmitter and AlterationController components are added first.
        IDatabase<AlterationData> database = Databases.GetDatabase<AlterationData>(false);

        if (database != null)
        {
            if (this.GetComponent<AudioEmitter>() == null)
            {
                gameObject.AddComponent<AudioEmitter>();
            }

            this.alterationController = this.GetComponent<AlterationController>();

            if (this.alterationController == null)
            {
                this.gameObject.AddComponent<AlterationController>();
                this.alterationController = this.GetComponent<AlterationController>();
            }

            this.alterationController.LoadAlterations();
        }
    }
}
