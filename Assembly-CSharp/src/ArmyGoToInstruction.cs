#region Header
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
#endregion

/// <summary>
/// A move of an army along a path that does something on arrival (the subclasses): the transportation department
/// keeps it while the army is on its way, calls OnStartMoving when it sets off and OnStopMoving when it stops.
/// </summary>
public abstract class ArmyGoToInstruction : IXmlSerializable
{
	protected ArmyGoToInstruction(GameEntityGUID armyGuid)
	{
		this.ArmyGUID = armyGuid;
	}

	protected ArmyGoToInstruction()
	{
	}

	public GameEntityGUID ArmyGUID { get; private set; }

	/// <summary>
	/// The army, looked up in the game entity repository (null once it is gone).
	/// </summary>
	public Army Army
	{
		get
		{
			IGameEntity gameEntity;
			Services.GetService<IGameService>().Game.Services.GetService<IGameEntityRepositoryService>().TryGetValue(this.ArmyGUID, out gameEntity);
			return gameEntity as Army;
		}
	}

	public global::Empire Empire
	{
		get
		{
			Army army = this.Army;
			return (army != null) ? army.Empire : null;
		}
	}

	public WorldPath WorldPath { get; set; }

	public ArmyMoveToInstruction ArmyMoveToInstruction { get; set; }

	public bool IsMoving { get; private set; }

	public bool IsMoveCancelled { get; private set; }

	/// <summary>
	/// Stops the move; the instruction's arrival action is not done. With notify, OnStopMoving still runs.
	/// </summary>
	public void Cancel(bool notify)
	{
		this.IsMoveCancelled = true;
		if (this.IsMoving)
		{
			this.IsMoving = false;
			if (notify)
			{
				this.OnStopMoving();
			}
		}
	}

	public void StartMoving()
	{
		if (!this.IsMoving && !this.IsMoveCancelled)
		{
			this.IsMoving = true;
			this.OnStartMoving();
		}
	}

	public void StopMoving()
	{
		if (this.IsMoving)
		{
			this.IsMoving = false;
			this.OnStopMoving();
		}
	}

	public virtual void ReadXml(XmlReader reader)
	{
		this.ArmyGUID = reader.GetAttribute<ulong>("ArmyGUID");
		reader.ReadStartElement();
		this.WorldPath = reader.ReadElementSerializable<WorldPath>("WorldPath");
	}

	public virtual void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("ArmyGUID", this.ArmyGUID);
		WorldPath worldPath = this.WorldPath;
		writer.WriteElementSerializable<WorldPath>("WorldPath", ref worldPath);
	}

	protected virtual void OnStartMoving()
	{
	}

	protected virtual void OnStopMoving()
	{
	}
}
