/*
 * Acts as the cursor target for an army in the world view: it gives the tooltip system an "Army"
 * class, the army's localized name and the Army itself as context, and switches the cursor service
 * to an army cursor when selected. WorldArmy reuses or adds this component during its ignition,
 * and WorldArmy here is simply the entity held by the base class.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;
using System.Xml.Serialization;


public class ArmyWorldCursorTarget : EntityWorldCursorTarget<WorldArmy>
	{
		public override StaticString TooltipClass
		{
			get
			{
				return "Army";
			}
		}
		
		public override string TooltipContent
		{
			get
			{
				if (this.WorldArmy != null)
				{
					return this.WorldArmy.Army.LocalizedName;
				}
				
				// Without a bound world army the base class decides the tooltip text.
				return base.TooltipContent;
			}
		}
		
		public override object TooltipContext
		{
			get
			{
				if (this.WorldArmy != null)
				{
					return this.WorldArmy.Army;
				}
				
				return null;
			}
		}
		
		public WorldArmy WorldArmy
		{
			get { return this.WorldEntity; }
		}
		
		protected override void OnDestroy()
		{
			if (this.Selected)
			{
				ICursorService cursor = Services.GetService<ICursorService>();
				if (cursor != null)
				{
					// Only a selected target switched the cursor in OnSelectionChanged, so only
					// then is the cursor handed back toward WorldCursor before destruction.
					cursor.ChangeCursorBack(typeof(WorldCursor));
				}
			}
			
			base.OnDestroy();
		}
		
		protected override void OnHighlightChanged(bool previouslyHighlighted, bool highlighted)
		{
			base.OnHighlightChanged(previouslyHighlighted, highlighted);
		}
		
		protected override void OnSelectionChanged(bool previouslySelected, bool selected)
		{
			base.OnSelectionChanged(previouslySelected, selected);
			
			if (selected)
			{
				//
				// The selection must have changed the cursor from world cursor to entity cursor.
				//
				ICursorService cursor = Services.GetService<ICursorService>();
				if (cursor != null)
				{
					// Passes both this target and its army so the army cursor can act on the
					// selected army.
					cursor.ChangeCursor(typeof(ArmyWorldCursor), this, this.WorldArmy);
				}
			}
		}
	}
