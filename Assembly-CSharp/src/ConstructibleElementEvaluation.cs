/*
 * Looks up AI evaluation parameters and prerequisites for constructible elements. Initialize must
 * finish before any lookup: it registers the helper as a service, loads the AI parameter table,
 * and builds a name-keyed cache of parameters for each constructible element in the database. Unit
 * designs bypass that cache and are built on each call from the shared table row named
 * "UnitDesign". Release empties the cache.
 */
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

using System;
using System.Collections;
using System.Collections.Generic;

public class ConstructibleElementEvaluation : AIHelper, IConstructibleElementEvaluationAIHelper, IAIEvaluationHelper<ConstructibleElement>, IService
{
	private IDatabase<AIParameterDatatableElement> aiParameterDatabase;

	/// <summary>
	/// Keyed by element name and filled only during Initialize, so elements added to the database
	/// later have no entry.
	/// </summary>
	private readonly Dictionary<StaticString, IAIParameter[]> aiParametersByElement = new Dictionary<StaticString, IAIParameter[]>();

	public ConstructibleElementEvaluation()
	{
	}

	public override IEnumerator Initialize(IServiceContainer serviceContainer, Game game)
	{
		// The base initialization runs to completion first; after that, this helper registers
		// itself under IConstructibleElementEvaluationAIHelper.
		yield return base.Initialize(serviceContainer, game);
		serviceContainer.AddService<IConstructibleElementEvaluationAIHelper>(this);
		aiParameterDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<AIParameterDatatableElement>(false);
		// Clearing before the rebuild matters because InitializeAIEvaluableElement skips names
		// already present, so stale entries from an earlier run would otherwise survive.
		aiParametersByElement.Clear();
		IDatabase<ConstructibleElement> constructibleElementDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<ConstructibleElement>(false);
		ConstructibleElement[] constructibleElements = constructibleElementDatabase.GetValues();
		if (constructibleElements != null)
		{
			for (int index = 0; index < constructibleElements.Length; index++)
			{
				ConstructibleElement constructibleElement = constructibleElements[index];
				this.InitializeAIEvaluableElement(constructibleElement, constructibleElement.Descriptors);
			}
		}
	}

	public override void Release()
	{
		base.Release();
		aiParametersByElement.Clear();
	}

	public bool TryGetAIParameters(ConstructibleElement element, out IAIParameter[] aiParameters)
	{
		if (element == null)
		{
			throw new ArgumentNullException("element");
		}

		// All unit designs share the one "UnitDesign" row, which is turned into new parameter
		// objects on every call. A missing row throws instead of returning false.
		if (element is UnitDesign)
		{
			AIParameterDatatableElement unitDesignAIParameterDatatableElement = null;
			if (!aiParameterDatabase.TryGetValue("UnitDesign", out unitDesignAIParameterDatatableElement))
			{
				throw new ArgumentNullException("element");
			}

			// Non-float values become expression parameters, so the result keeps the row's length
			// and order.
			List<IAIParameter> result = new List<IAIParameter>();
			for (int index = 0; index < unitDesignAIParameterDatatableElement.AIParameters.Length; index++)
			{
				IAIParameter aiParameter = null;
				if (unitDesignAIParameterDatatableElement.AIParameters[index].Value is float)
				{
					aiParameter = new AIParameterDefinition { Name = unitDesignAIParameterDatatableElement.AIParameters[index].Name, Value = (float)unitDesignAIParameterDatatableElement.AIParameters[index].Value };
				}
				else
				{
					aiParameter = new AIParameterInterpreterDefinition { Name = unitDesignAIParameterDatatableElement.AIParameters[index].Name, InterpreterExpression = unitDesignAIParameterDatatableElement.AIParameters[index].Value as string };
				}
				result.Add(aiParameter);
			}
			aiParameters = result.ToArray();
			return true;
		}
		// Any other element gets false if Initialize stored no entry under its name.
		return this.aiParametersByElement.TryGetValue(element.Name, out aiParameters);
	}

	public bool TryGetAIPrerequisites(ConstructibleElement constructibleElement, out Prerequisite[] aiPrerequisites)
	{
		if (constructibleElement == null)
		{
			throw new ArgumentNullException("constructibleElement");
		}
		aiPrerequisites = null;
		// Returns true whenever AIInfo exists, even if its AIPrerequisites is null, so the out
		// array can still be null on success.
		if (constructibleElement.AIInfo == null)
		{
			return false;
		}
		aiPrerequisites = constructibleElement.AIInfo.AIPrerequisites;
		return true;
	}

	private void InitializeAIEvaluableElement(ConstructibleElement constructibleElement, SimulationDescriptor[] simulationDescriptors)
	{
		if (constructibleElement == null)
		{
			throw new ArgumentNullException("constructibleElement");
		}

		// The first element seen with a given name keeps its entry; later elements with the same
		// name are ignored.
		if (this.aiParametersByElement.ContainsKey(constructibleElement.Name))
		{
			return;
		}
		List<IAIParameter> aiParameters = new List<IAIParameter>();
		AIInfo aiInfo = constructibleElement.AIInfo;
		// Parameters from the element's own AIInfo take precedence. The table row is consulted
		// only when AIInfo or its parameter list is absent. An element with neither still gets an
		// entry holding an empty array.
		if (aiInfo != null && aiInfo.AIParameters != null)
		{
			aiParameters.AddRange(aiInfo.AIParameters);
		}
		else if (this.aiParameterDatabase != null && this.aiParameterDatabase.ContainsKey(constructibleElement.Name))
		{
			AIParameterDatatableElement aiParameterDatatableElement = this.aiParameterDatabase.GetValue(constructibleElement.Name);
			// A row that is null or has no parameter list leaves the element with no entry at all,
			// so TryGetAIParameters returns false for it.
			if (aiParameterDatatableElement == null)
			{
				return;
			}


			if (aiParameterDatatableElement.AIParameters == null)
			{
				return;
			}
			for (int index = 0; index < aiParameterDatatableElement.AIParameters.Length; index++)
			{
				IAIParameter aiParameter = null;
				// The table holds a float whenever the XML text parsed as a number. A value of "2"
				// becomes a fixed parameter of 2, and any other text becomes an interpreter
				// expression.
				if (aiParameterDatatableElement.AIParameters[index].Value is float)
				{
					aiParameter = new AIParameterDefinition { Name = aiParameterDatatableElement.AIParameters[index].Name, Value = (float)aiParameterDatatableElement.AIParameters[index].Value };
				}
				else
				{
					aiParameter = new AIParameterInterpreterDefinition { Name = aiParameterDatatableElement.AIParameters[index].Name, InterpreterExpression = aiParameterDatatableElement.AIParameters[index].Value as string };
				}
				aiParameters.Add(aiParameter);
			}
		}
		this.aiParametersByElement.Add(constructibleElement.Name, aiParameters.ToArray());
	}
}
