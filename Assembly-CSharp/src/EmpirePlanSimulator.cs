/*
 * Stands in for an empire's plan provider by keeping the current plan definition and cost per plan
 * class in two dictionaries. Callers submit plans and set costs directly. SubmitPlan notifies
 * listeners of the plan queue change, while SetCost and ResetEmpirePlan do not. Every method
 * taking a class rejects a null or empty class name with ArgumentNullException.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Unity.Framework;


public class EmpirePlanSimulator : IEmpirePlanProvider
{
	/// <summary>
	/// Raised only by SubmitPlan, with a Started action and no further detail.
	/// </summary>
	public event EventHandler<ConstructionChangeEventArgs> EmpirePlanQueueChanged;

	/// <summary>
	/// Returns null when no plan of this class has been submitted.
	/// </summary>
	public EmpirePlanDefinition GetCurrentEmpirePlanDefinition(StaticString empirePlanClass)
	{
		if (StaticString.IsNullOrEmpty(empirePlanClass))
		{
			throw new ArgumentNullException("empirePlanClass");
		}
		if (!this.currentEmpirePlanDefinitionByClass.ContainsKey(empirePlanClass))
		{
			return null;
		}
		return this.currentEmpirePlanDefinitionByClass[empirePlanClass];
	}

	/// <summary>
	/// Returns 0 when no cost has been set for this class.
	/// </summary>
	public float GetCurrentEmpirePlanCost(StaticString empirePlanClass)
	{
		if (StaticString.IsNullOrEmpty(empirePlanClass))
		{
			throw new ArgumentNullException("empirePlanClass");
		}
		if (!this.currentEmpirePlanCostByClass.ContainsKey(empirePlanClass))
		{
			return 0f;
		}
		return this.currentEmpirePlanCostByClass[empirePlanClass];
	}

	/// <summary>
	/// A later plan of the same class replaces the earlier one.
	/// </summary>
	public void SubmitPlan(EmpirePlanDefinition empirePlanDefinition)
	{
		if (empirePlanDefinition == null)
		{
			throw new ArgumentNullException();
		}
		if (!this.currentEmpirePlanDefinitionByClass.ContainsKey(empirePlanDefinition.EmpirePlanClass))
		{
			this.currentEmpirePlanDefinitionByClass.Add(empirePlanDefinition.EmpirePlanClass, null);
		}
		this.currentEmpirePlanDefinitionByClass[empirePlanDefinition.EmpirePlanClass] = empirePlanDefinition;
		if (this.EmpirePlanQueueChanged != null)
		{
			this.EmpirePlanQueueChanged(this, new ConstructionChangeEventArgs(ConstructionChangeEventAction.Started, null, null));
		}
	}

	public void SetCost(StaticString empirePlanClass, float cost)
	{
		if (StaticString.IsNullOrEmpty(empirePlanClass))
		{
			throw new ArgumentNullException("empirePlanClass");
		}
		// Adds the class if absent, otherwise overwrites its cost.
		this.currentEmpirePlanCostByClass[empirePlanClass] = cost;
	}

	/// <summary>
	/// Sets the level to 0 on the stored definition object itself, so any other holder of that
	/// instance sees the change. The cost becomes 0 even if the class had no entry yet.
	/// </summary>
	public void ResetEmpirePlan(StaticString empirePlanClass)
	{
		if (StaticString.IsNullOrEmpty(empirePlanClass))
		{
			throw new ArgumentNullException("empirePlanClass");
		}
		EmpirePlanDefinition currentEmpirePlanDefinition = this.GetCurrentEmpirePlanDefinition(empirePlanClass);
		if (currentEmpirePlanDefinition != null)
		{
			currentEmpirePlanDefinition.EmpirePlanLevel = 0;
		}
		this.currentEmpirePlanCostByClass[empirePlanClass] = 0f;
	}

	/// <summary>
	/// Keyed by plan class. Entries are filled only by SubmitPlan.
	/// </summary>
	private readonly Dictionary<StaticString, EmpirePlanDefinition> currentEmpirePlanDefinitionByClass = new Dictionary<StaticString, EmpirePlanDefinition>();

	/// <summary>
	/// Kept separate from the definitions, so a class can have a cost without a plan, or a plan
	/// without a cost.
	/// </summary>
	private readonly Dictionary<StaticString, float> currentEmpirePlanCostByClass = new Dictionary<StaticString, float>();
}
