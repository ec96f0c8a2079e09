/*
 * Hands the configured event data sources to MecanimEventManager on Awake, only logging when none
 * are set.
 */
using UnityEngine;
public class MecanimEventSetupHelper : MonoBehaviour
{
	public MecanimEventData[] DataSources;
	
	public void Awake()
	{
		if (this.DataSources == null || this.DataSources.Length == 0)
		{
			Debug.Log("Please setup data source of event system.");
			return;
		}
		MecanimEventManager.SetEventDataSource(this.DataSources);
	}
}
