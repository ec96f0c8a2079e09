using System;
using System.Collections;
using Cyrotor.Unity.Framework;

/// <summary>
/// Relays the players' synchronisation state changes that the game server finds to the panels that show them.
/// </summary>
public class SynchronizationManager : Manager, ISynchronizationService
{
	public event EventHandler<SynchronizationStateChangedArgs> SynchronizationStateChanged;

	public override IEnumerator BindServices()
	{
		yield return base.BindServices();
		Services.AddService<ISynchronizationService>(this);
	}

	public void NotifySynchronizationStateChanged(object sender, SynchronizationStateChangedArgs e)
	{
		if (this.SynchronizationStateChanged != null)
		{
			this.SynchronizationStateChanged(sender, e);
		}
	}
}
