/*
 * Service contract that records render statistics by name, each with an occupation percent and a
 * panoramic value. It exposes all of them or one by name, and raises ReferenceEmpireChanged for
 * its reference empire.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

public interface IWorldViewStatisticsService : IService
{
	event EventHandler ReferenceEmpireChanged;

	IEnumerable<DefaultWorldViewStatistics.RenderStatistics> Statistics { get; }

	Empire ReferenceEmpire { get; }

	void RegisterStatistics(Cyrotor.StaticString statisticsName, float occupationPercent, float panoramic);

	DefaultWorldViewStatistics.RenderStatistics GetStatistics(Cyrotor.StaticString statisticName);
}
