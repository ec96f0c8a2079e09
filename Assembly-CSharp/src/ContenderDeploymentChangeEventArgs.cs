/*
 * Event data carrying a contender and a deployment, both set once in the constructor and read-only
 * afterwards.
 */
using System;

public class ContenderDeploymentChangeEventArgs : EventArgs
{
	public Contender Contender { get; private set; }

	public Deployment Deployment { get; private set; }

	public ContenderDeploymentChangeEventArgs(Contender contender, Deployment deployment)
	{
		this.Contender = contender;
		this.Deployment = deployment;
	}
}
