/*
 * Describes, as XML-serializable data, a visual effect tied to a battle alteration: its target,
 * how the unit it plays on is picked, an optional transition carrying projectile data, and
 * alteration events with typed parameters. Each StaticString value is paired with a string
 * property that the serializer reads and writes as an attribute.
 */
namespace Cyrotor.Endless.Gameplay.Battle
{
    using Cyrotor;
    using System;
    using System.Runtime.InteropServices;
    using System.Xml.Serialization;

	public class BattleVisualEffect
	{
		/// <summary>
		/// Defaults when the XML omits them: the effect's target unit is used and there is no
		/// transition.
		/// </summary>
		protected BattleVisualEffect()
		{
			this.UnitSelection = UnitSelectionMethod.EffectTarget;
			this.Transition = null;
		}

		[XmlIgnore]
		public StaticString BattleVisualEffectName { get; set; }

		[XmlIgnore]
		public StaticString Target { get; set; }
		[XmlAttribute("UnitSelectionMethod")]
		public UnitSelectionMethod UnitSelection { get; set; }
		[XmlAttribute("Target")]
		public String XmlSerializableTarget
		{
			// A null target is written as an empty string; reading any string, empty included,
			// produces a StaticString.
			get
			{
				if (this.Target != null)
					return this.Target.ToString();
				return String.Empty;
			}
			set { this.Target = new StaticString(value); }
		}

		[XmlIgnore]
		public StaticString AlterationTrigger { get; protected set; }
		[XmlAttribute("AlterationTrigger")]
		public String XmlSerializableAlterationTrigger
		{
			get
			{
				if (this.AlterationTrigger != null)
					return this.AlterationTrigger.ToString();
				return String.Empty;
			}
			set { this.AlterationTrigger = new StaticString(value); }
		}

		[XmlElement(ElementName = "BattleVisualEffectTransition", Type = typeof(TransitionData))]
		public TransitionData Transition { get; set; }

		[XmlElement("AlterationEvent")]
		public AlterationEvent[] AlterationEvents { get; protected set; }

		/// <summary>
		/// Two predefined names a Target value can be compared with.
		/// </summary>
		public struct TargetType
		{
			public static StaticString Pawn = new StaticString("Pawn");
			public static StaticString Unit = new StaticString("Unit");
		}

		[StructLayout(LayoutKind.Sequential, Size = 1)]
		public struct AlterationEvent
		{
			[XmlIgnore]
			public StaticString EventName { get; set; }
			[XmlAttribute("EventName")]
			public String XmlSerializableEventName
			{
				get
				{
					if (this.EventName != null)
						return this.EventName.ToString();
					return String.Empty;
				}
				set { this.EventName = new StaticString(value); }
			}

			/// <summary>
			/// Each child element's name picks the parameter's type, so these elements become
			/// float, string, bool and int entries in document order.
			/// </summary>
			[XmlElement(ElementName = "FloatParam", Type = typeof(float))]
			[XmlElement(ElementName = "StringParam", Type = typeof(string))]
			[XmlElement(ElementName = "BoolParam", Type = typeof(bool))]
			[XmlElement(ElementName = "IntParam", Type = typeof(int))]
			public object[] Params { get; set; }
		}

		public class TransitionData
		{
			public TransitionData()
			{
			}

			[XmlAttribute("SourceUnitSelectionMethod")]
			public BattleVisualEffect.UnitSelectionMethod SourceUnitSelection { get; private set; }

			[XmlAttribute("TargetUnitSelectionMethod")]
			public BattleVisualEffect.UnitSelectionMethod TargetUnitSelection { get; private set; }

			[XmlElement(ElementName = "Projectile", Type = typeof(BattleActionData_Projectile))]
			public BattleActionData_Projectile ProjectileData { get; private set; }

			[XmlElement("TransitionEndAlterationEvent")]
			public BattleVisualEffect.AlterationEvent[] TransitionEndAlterationEvents { get; protected set; }
		}

		public enum UnitSelectionMethod
		{
			Instigator,
			InstigatorCurrentTarget,
			EffectTarget
		}
	}
}
