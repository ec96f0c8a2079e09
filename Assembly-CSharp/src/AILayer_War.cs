/*
 * Keeps one war status per rival empire and starts one offensive commander against each empire
 * whose status is not None. Initialize sizes the status array from the empire's diplomatic
 * relations and registers the local-needs and execute-needs passes. Callers move an empire to
 * Preparing or Engaged. Each local-needs pass marks an empire Ready once its commander reports
 * being ready to attack. Engaging a war authorizes every commander that is already ready, and the
 * status array is saved and restored as a counted list of integers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class AILayer_War : AILayerCommanderController, IXmlSerializable
{
	public enum WarDoctrineType
	{
		None,
		Offensive
	}

	public enum WarStatusType
	{
		None,
		Preparing,
		Ready,
		Engaged,
		Winning,
		Losing
	}

	private AILayer_War.WarStatusType[] warStateByEmpire;

	// Constructors
	public AILayer_War()
	{
	}

	// Methods
	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);

		// Count comes from the attribute WriteXml puts on the WarStatusByEmpire element. When it
		// is zero the whole element is skipped and warStateByEmpire keeps whatever array it
		// already held.
		int count = reader.GetAttribute<int>("Count");
		if(count > 0)
		{
			warStateByEmpire = new AILayer_War.WarStatusType[count];
			reader.ReadStartElement("WarStatusByEmpire");
			try
			{
				for(int i = 0; i < count; i++)
				{
                    // Statuses are stored as their integer enum values, so reordering
                    // WarStatusType would change the meaning of saved data.
                    warStateByEmpire[i] = (AILayer_War.WarStatusType)reader.ReadElementString<int>("WarStatus");
				}
			}
			catch
			{
				throw;
			}
			reader.ReadEndElement("WarStatusByEmpire");
		}
		else
		{
			reader.Skip();
		}

	}
	
	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
        writer.WriteStartElement("WarStatusByEmpire");
		writer.WriteAttributeString<int>("Count", (this.warStateByEmpire == null ? 0 : this.warStateByEmpire.Length));
		for(int i=0; i<this.warStateByEmpire.Length; i = i + 1)
		{
			writer.WriteElementString<int>("WarStatus", (int)this.warStateByEmpire[i]);
		}
        writer.WriteEndElement();
	}

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);
		
		DepartmentOfForeignAffairs departmentOfForeignAffairs = base.AIEntity.Empire.GetAgency<DepartmentOfForeignAffairs>();
		// One slot per diplomatic relation. The same index later selects game.Empires[i] in
		// GenerateNewCommander and is compared with commander.Enemy.Index, so both orderings must
		// line up.
		this.warStateByEmpire = new AILayer_War.WarStatusType[departmentOfForeignAffairs.DiplomaticRelations.Count];
		for(int i = 0; i < this.warStateByEmpire.Length; i = i + 1)
		{
			this.warStateByEmpire[i] = AILayer_War.WarStatusType.None;
		}
		base.AIEntity.RegisterPass(AIEntity.Passes.CreateLocalNeeds.ToString(), "AILayer_War_CreateLocalNeedsPass", new AIEntity.AIAction(this.CreateLocalNeeds), new StaticString[0]);
		base.AIEntity.RegisterPass(AIEntity.Passes.ExecuteNeeds.ToString(), "AILayer_War_ExecuteNeedsPass", new AIEntity.AIAction(this.ExecuteNeeds), new StaticString[0]);
		yield break;
	}
	
	public override IEnumerator Load()
	{
		yield return base.Load();
		yield break;
	}
	
	public override void Release()
	{
		base.Release();
	}
	
	/// <summary>
	/// empireIndex must lie within the array built in Initialize or ReadXml, otherwise the indexer
	/// throws.
	/// </summary>
	public bool GetWarStatusWithEmpire(int empireIndex, AILayer_War.WarStatusType status)
	{
		return this.warStateByEmpire[empireIndex] == status;
	}
	
	/// <summary>
	/// True as soon as any rival has a status other than None; GenerateNewCommander relies on this
	/// to do nothing at peace.
	/// </summary>
	public bool IsWarInProgres()
	{
		for(int i = 0; i < this.warStateByEmpire.Length; i = i + 1)
		{
			if(this.warStateByEmpire[i] != AILayer_War.WarStatusType.None)
			{
				return true;
			}
		}
		return false;
	}
	
	public void PrepareWarWithEmpire(int empireIndex)
	{
		this.warStateByEmpire[empireIndex] = AILayer_War.WarStatusType.Preparing;
	}

	public void EngageWarWithEmpire(int empireIndex)
	{
		this.warStateByEmpire[empireIndex] = AILayer_War.WarStatusType.Engaged;
        
        // Every commander already ready to attack is authorized, not only the one facing
        // empireIndex. Commanders that become ready later are not authorized by this call.
        for(int i = 0; i < this.AICommanders.Count; i = i+1)
        {
            AICommander_OffensiveWar commander = this.AICommanders[i] as AICommander_OffensiveWar;
            if(commander.IsReadyToAttack)
            {
                commander.IsAutorizedToAttack = true;
            }
        }
	}

	protected override void CreateLocalNeeds(StaticString context, StaticString pass)
	{
		base.CreateLocalNeeds(context, pass);
        // Any empire whose commander reports IsReadyToAttack is set to Ready, whatever its
        // previous status was.
        for(int i = 0; i < this.warStateByEmpire.Length; i = i + 1)
        {
            if(this.IsCommanderReadyToAttack(i))
            {
                this.warStateByEmpire[i] = AILayer_War.WarStatusType.Ready;
            }
        }
	}

	protected override void ExecuteNeeds(StaticString context, StaticString pass)
	{
		base.ExecuteNeeds(context, pass);
	}

	protected override void GenerateNewCommander()
	{
		if(!this.IsWarInProgres())
		{
			return;
		}

        IGameService gameService = Services.GetService<IGameService>();
        Game game = gameService.Game  as Game;
		for(int i = 0; i < this.warStateByEmpire.Length; i = i + 1)
		{
			// At most one commander per rival, so repeated passes add no duplicates. For example,
			// statuses [None, Preparing, Ready] with an existing commander for empire 2 add one
			// commander, against empire 1.
			if(this.warStateByEmpire[i] != WarStatusType.None && !this.IsCommanderAssociatedToWar(i))
			{
                AICommander_OffensiveWar warCommander = new AICommander_OffensiveWar
				{
                    AIPlayer = this.AIEntity.AIPlayer,
                    Empire = this.AIEntity.Empire,
                    Enemy = game.Empires[i]
                };
				base.AddCommander(warCommander, false);
			}
		}
	}

	private bool IsCommanderAssociatedToWar(int enemyEmpireIndex)
	{
		for(int i = 0; i < this.AICommanders.Count; i++)
		{
            // Only AICommander_OffensiveWar instances are added by GenerateNewCommander, and this
            // cast relies on that.
            AICommander_OffensiveWar commander = this.AICommanders[i] as AICommander_OffensiveWar;
            if(commander.Enemy.Index == enemyEmpireIndex)
			{
				return true;
			}
		}
		return false;
	}

    private bool IsCommanderReadyToAttack(int enemyEmpireIndex)
    {
        for(int i = 0; i < this.AICommanders.Count; i++)
        {
            AICommander_OffensiveWar commander = this.AICommanders[i] as AICommander_OffensiveWar;
            if(commander.Enemy.Index == enemyEmpireIndex
                && commander.IsReadyToAttack)
            {
                return true;
            }
        }
        return false;
    }	
}
