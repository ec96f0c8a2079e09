/*
 * Event data that holds one city, set at construction and read-only afterwards.
 */
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;

public class PopulationRepartitionEventArgs : EventArgs
{
	public PopulationRepartitionEventArgs(City city)
	{
		this.City = city;
	}

	public City City { get; private set; }
}
