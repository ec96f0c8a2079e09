/*
 * Moves a minor empire's roaming armies through a sequence of deployment steps. On Load, steps are
 * built from the DeploymentStepDefinition database unless they were restored from a save, and they
 * are chained so each starts when the previous one ends. Each CreateLocalNeeds pass advances the
 * current step by turn and hands it to every AICommander_Roaming. GenerateNewCommander adds
 * commanders for armies not yet covered while the current step allows spawning. The step list and
 * the current index are saved with the layer.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class AILayer_Roaming : AILayerCommanderController, IXmlSerializable
{

#region private field
	
	/// <summary>
	/// Index into deploymentSteps, saved as "CurrentDeploymentStepIndex".
	/// </summary>
	private int currentDeploymentStepOrder = 0;

	private List<AIMinorEmpireDeploymentStep> deploymentSteps = new List<AIMinorEmpireDeploymentStep>();

	private AIEntity_MinorEmpire aiEntityMinorEmpire;
	
	private DepartmentOfDefense defense;

#endregion

#region IXmlSerializable
	public override void ReadXml(XmlReader reader)
	{
		// The index is read before the base data, matching the order in which WriteXml writes
		// them.
		this.currentDeploymentStepOrder = reader.GetAttribute<int>("CurrentDeploymentStepIndex");
		
		base.ReadXml(reader);
		var deploymentSteps = reader.GetAttribute<int>("Count");
		if (deploymentSteps > 0)
        {
            this.deploymentSteps = new List<AIMinorEmpireDeploymentStep>();
            reader.ReadStartElement("DeploymentSteps");
            try
            {
                for (int i = 0; i < deploymentSteps; i++)
                {
                    var element = reader.ReadElementSerializable<AIMinorEmpireDeploymentStep>();
                    this.deploymentSteps.Add(element);
                }
            }
            catch
            {
                throw;
            }
            reader.ReadEndElement();
        }
        else
        {
            // No deployment steps were saved: skip the empty element.
            reader.Skip();
        }
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<int>("CurrentDeploymentStepIndex", this.currentDeploymentStepOrder);
		base.WriteXml(writer);
		writer.WriteStartElement("DeploymentSteps");
		// The count is an attribute of the DeploymentSteps element, so ReadXml knows how many
		// steps follow.
		writer.WriteAttributeString<int>("Count", (this.deploymentSteps == null) ? 0 : this.deploymentSteps.Count);
		if (this.deploymentSteps != null)
		{
			for (int i = 0; i < this.deploymentSteps.Count; i++)
			{
				IXmlSerializable element = this.deploymentSteps[i];
				writer.WriteElementSerializable<IXmlSerializable>(ref element);
			}
		}
		writer.WriteEndElement();
	}
#endregion
     
#region properties
	/// <summary>
	/// Returns null for an empty list or for an index out of range.
	/// </summary>
	public AIMinorEmpireDeploymentStep CurrentDeploymentStep
	{
		get
		{
			if (this.deploymentSteps.Count == 0 || this.currentDeploymentStepOrder < 0 || this.currentDeploymentStepOrder >= this.deploymentSteps.Count)
			{
				return null;
			}
			return this.deploymentSteps[this.currentDeploymentStepOrder];
		}
	}

	public MinorEmpire MinorEmpire
	{
		get
		{
			return this.AIEntity.Empire as MinorEmpire;
		}
	}
#endregion
#region AILayer
	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);
		this.AIEntity.RegisterPass(AIEntity.Passes.CreateLocalNeeds.ToString(), "AILayer_Roaming_CreateLocalNeedsPass", new AIEntity.AIAction(this.CreateLocalNeeds));
		this.AIEntity.RegisterPass(AIEntity.Passes.ExecuteNeeds.ToString(), "AILayer_Roaming_ExecuteNeedsPass", new AIEntity.AIAction(this.ExecuteNeeds));
		this.aiEntityMinorEmpire = aiEntity as AIEntity_MinorEmpire;
		
		this.defense = aiEntity.Empire.GetAgency<DepartmentOfDefense>();
		this.currentDeploymentStepOrder = 0;
	}

	public override System.Collections.IEnumerator Load()
	{
		// Steps restored by ReadXml are kept; only a fresh game builds them from the database.
		if (this.deploymentSteps.Count == 0)
		{
			this.InitializeDeploymentSteps();
		}
		this.ComputeCurrentDeploymentStep();
		yield return base.Load();
	}

	public override void Release()
	{
		base.Release();
		this.aiEntityMinorEmpire = null;
		this.defense = null;
		this.deploymentSteps.Clear();
	}

	protected override void CreateLocalNeeds(StaticString context, StaticString pass)
	{
		
		this.ComputeCurrentDeploymentStep();
		base.CreateLocalNeeds(context, pass);
	}

	protected override void GenerateNewCommander()
	{
		base.GenerateNewCommander();

		var worldAtlas = AIScheduler.Services.GetService<IWorldAtlasAIHelper>();
		// Adds one commander per army beyond the current commander count. For example, 4 armies
		// and 2 commanders add 2; if commanders outnumber armies, none are added.
		if (this.CurrentDeploymentStep.ArmySpawnAllowed)
		{
			int armyCount = defense.Armies.Count - this.aiCommanders.Count;
			for (int i = 0; i < armyCount; i++)
			{				
				this.AddCommander(new AICommander_Roaming
				{
					AIPlayer = this.AIEntity.AIPlayer,
					Empire = this.AIEntity.Empire,
					CurrentStep = this.CurrentDeploymentStep
				}, false);
			}
		}

	}
#endregion

	private void ComputeCurrentDeploymentStep()
	{
		// A step with a Duration of int.MaxValue never ends, so the index stays on it.
		// Skips every step that is already over. With durations 5 and 10, the steps start at 0 and
		// 5. On turn 12 the index moves from 0 to 1, because 12 >= 0+5 but 12 < 5+10.
		while (this.currentDeploymentStepOrder < this.deploymentSteps.Count - 1 && this.CurrentDeploymentStep.Duration != int.MaxValue && this.aiEntityMinorEmpire.Turn >= this.CurrentDeploymentStep.StartTurn + this.CurrentDeploymentStep.Duration)
		{
			this.currentDeploymentStepOrder++;
		}
		// Keeps every roaming commander on the same step as the layer.
		foreach (AICommander aicommander in this.AICommanders)
		{
			if (aicommander is AICommander_Roaming)
			{
				(aicommander as AICommander_Roaming).CurrentStep = this.CurrentDeploymentStep;
			}
		}
	}

	private void InitializeDeploymentSteps()
	{
		List<DeploymentStepDefinition> deploymentStepDefinitions = new List<DeploymentStepDefinition>(Databases.GetDatabase<DeploymentStepDefinition>(false));
		this.deploymentSteps = deploymentStepDefinitions.ConvertAll<AIMinorEmpireDeploymentStep>((DeploymentStepDefinition input) => new AIMinorEmpireDeploymentStep(input));
		this.currentDeploymentStepOrder = 0;
		// Start turns are chained, so each step starts at the previous step's start plus its
		// duration.
		this.deploymentSteps[0].StartTurn = 0;
		for (int i = 1; i < this.deploymentSteps.Count; i++)
		{
			this.deploymentSteps[i].StartTurn = this.deploymentSteps[i - 1].StartTurn + this.deploymentSteps[i - 1].Duration;
		}
	}
}
