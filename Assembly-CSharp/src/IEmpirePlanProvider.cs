/*
 * Provides the current empire plan per class, accepts submitted plans, and raises an event when
 * the plan queue changes.
 */
using System;

public interface IEmpirePlanProvider
{
    event EventHandler<ConstructionChangeEventArgs> EmpirePlanQueueChanged;

    EmpirePlanDefinition GetCurrentEmpirePlanDefinition(Cyrotor.StaticString empirePlanClass);

    void SubmitPlan(EmpirePlanDefinition empirePlanDefinition);
}
