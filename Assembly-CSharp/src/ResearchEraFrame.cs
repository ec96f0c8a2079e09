/*
 * Draws one research era as a disk of technology frames around a central era icon, and shows how
 * close a locked era is to unlocking. SetupEra must run first. It stores the empire, era and
 * selection client, and finds the disk centre. It then collects the visible technologies that
 * belong to this era and whose prerequisites are met, and builds one TechnologyFrame per
 * technology through SetupTechnology. RefreshEra recolours the disk, rewrites its tooltip and
 * draws one progress sector per counted technology. It then reuses the refresh delegate stored by
 * SetupEra so each frame shows its current state.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ResearchEraFrame : MonoBehaviour
{
	public Empire Empire { get; private set; }

	public ResearchEraFrame.TechnologyEra Era { get; private set; }

	public List<TechnologyDefinition> Technologies { get; private set; }

	/// <summary>
	/// Uses the map filled by SetupTechnology, so the Dictionary indexer throws
	/// KeyNotFoundException for a definition that was not set up in this era.
	/// </summary>
	public AgeTransform GetTechnologyAgeTransform(TechnologyDefinition definition)
	{
		return this.technologiesDictionnary[definition].AgeTransform;
	}

	public void SetSimpleMode(bool simple)
	{
		for (int i = 0; i < this.TechnologiesContainer.GetChildren().Count; i++)
		{
			this.TechnologiesContainer.GetChildren()[i].GetComponent<TechnologyFrame>().SetSimpleMode(simple);
		}
	}

	public void RefreshEra(bool unlocked)
	{
		// Hides every progress sector left over from an earlier call; only the sectors still
		// counted are shown again further down.
		for (int i = 0; i < this.EraUnlockContainer.GetChildren().Count; i++)
		{
			this.EraUnlockContainer.GetChildren()[i].Visible = false;
		}
		if (unlocked)
		{
			this.EraDisk.TintColor = this.EnabledEraColor;
			this.EraNumber.TintColor = this.EnabledTextColor;
			this.EraDisk.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%ResearchEraUnlockedDescription").Replace("$EraEffects", AgeLocalizer.Instance.LocalizeString("%NotificationNewEra" + this.Era.EraNumber + "Effects"));
		}
		else
		{
			this.EraDisk.TintColor = this.DisabledEraColor;
			this.EraNumber.TintColor = this.DisabledTextColor;
			// requiredCount is the number of technologies required; unlockedCount is how many are unlocked in the
			// previous era.
			int requiredCount = (int)this.Empire.GetAgency<DepartmentOfScience>().GetResearchPropertyValue(SimulationProperties.EraTechnologyCountPrerequisite);
			int unlockedCount = (int)this.Empire.GetAgency<DepartmentOfScience>().GetResearchPropertyValue("Era" + (this.Era.EraNumber - 1) + "UnlockedTechnologyCount");
			if (unlockedCount == 0)
			{
				this.EraDisk.AgeTransform.AgeTooltip.Content = "%ResearchEraLockedDescription";
			}
			else
			{
				this.EraDisk.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%ResearchEraPartiallyUnlockedFormat");
				this.EraDisk.AgeTransform.AgeTooltip.Content = this.EraDisk.AgeTransform.AgeTooltip.Content.Replace("$Num", unlockedCount.ToString());
				this.EraDisk.AgeTransform.AgeTooltip.Content = this.EraDisk.AgeTransform.AgeTooltip.Content.Replace("$Total", requiredCount.ToString());
			}
			if (requiredCount > 0)
			{
				this.EraUnlockContainer.ReserveChildren(unlockedCount, this.EraUnlockPrefab, "Item");
				// Splits the full circle evenly among the required technologies and trims d
				// degrees from each end of every sector. For example, with requiredCount = 8 and unlockedCount = 3,
				// each slot is 45 degrees and the sectors span 3–42, 48–87 and 93–132. When requiredCount is
				// zero this block is skipped, so no division by zero happens.
				float slotAngle = 360f / requiredCount;
				float d = 3f;
				for (int j = 0; j < this.EraUnlockContainer.GetChildren().Count; j++)
				{
					if (j < unlockedCount)
					{
						AgePrimitiveSector sector = this.EraUnlockContainer.GetChildren()[j].GetComponent<AgePrimitiveSector>();
						sector.MinAngle = slotAngle * j + d;
						sector.MaxAngle = slotAngle * (j + 1) - d;
						this.EraUnlockContainer.GetChildren()[j].Visible = true;
						this.EraUnlockContainer.StartAllModifiers(true, true);
					}
				}
			}
		}
		// refreshTechnologyDelegate is only assigned in SetupEra, so SetupEra must be called
		// before RefreshEra.
		this.TechnologiesContainer.RefreshChildrenIList<TechnologyDefinition>(this.Technologies, this.refreshTechnologyDelegate, true, false);
	}

	public void SetupEra(Empire empire, ResearchEraFrame.TechnologyEra era, GameObject client, List<string> researchCategories)
	{
		this.selectionClient = client;
		this.Era = era;
		this.Empire = empire;
		// The centre is in this frame's local size; technology positions are offsets from it.
		this.diskCenter.Set(0.5f * this.AgeTransform.Width, 0.5f * this.AgeTransform.Height);
		// A fresh map on every call keeps repeated SetupEra calls from adding duplicate keys in
		// SetupTechnology.
		this.technologiesDictionnary = new Dictionary<TechnologyDefinition, TechnologyFrame>();
		IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
		this.EraNumber.Text = "-";
		// An era number of zero or less, such as the -1 left by TechnologyEra when no era GUI
		// element exists, is shown as "-".
		if (this.Era.EraNumber > 0)
		{
			this.EraNumber.Text = AgeUtils.ToRoman(this.Era.EraNumber);
		}
		for (int i = 0; i < researchCategories.Count; i++)
		{
			GuiElement guiElement;
			// Categories beyond the number of CategoryImages slots, or without a GUI element, are
			// skipped.
			if (i < this.CategoryImages.Length && guiPanelHelper.TryGetGuiElement(researchCategories[i], out guiElement))
			{
				this.CategoryImages[i].AgeTransform.AgeTooltip.Content = guiElement.Title;
				Texture2D image;
				if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
				{
					this.CategoryImages[i].Image = image;
				}
			}
		}
		this.Technologies = new List<TechnologyDefinition>();
		IDatabase<DepartmentOfScience.ConstructibleElement> database = Databases.GetDatabase<DepartmentOfScience.ConstructibleElement>(false);
		foreach (DepartmentOfScience.ConstructibleElement constructibleElement in database.GetValues())
		{
			TechnologyDefinition technologyDefinition = constructibleElement as TechnologyDefinition;
			if (technologyDefinition != null && technologyDefinition.Visibility != TechnologyDefinitionVisibility.Hidden && DepartmentOfTheTreasury.CheckConstructiblePrerequisites(this.Empire, constructibleElement, new string[]
			{
				"Prerequisite",
				"Discard"
			}))
			{
				GuiElement technologyElement;
				if (guiPanelHelper.TryGetGuiElement(technologyDefinition.Name, out technologyElement))
				{
					TechnologyGuiElement technologyGuiElement = technologyElement as TechnologyGuiElement;
					// Keeps a technology only if its GUI element is a TechnologyGuiElement whose
					// era reference equals this era's definition name.
					if (!(technologyGuiElement == null) && !(technologyGuiElement.TechnologyEraReference != era.Definition.Name))
					{
						this.Technologies.Add(technologyDefinition);
					}
				}
			}
		}
		if (this.Technologies.Count > 0)
		{
			// The angle step is the full circle divided by the technology count, capped at
			// TechnologiesPerLayer. For example, 5 technologies give 2π/5, while 12 technologies
			// with 8 per layer give 2π/8.
			if (this.Technologies.Count < this.TechnologiesPerLayer)
			{
				this.spreadAngle = 6.28318548f / this.Technologies.Count;
			}
			else
			{
				this.spreadAngle = 6.28318548f / this.TechnologiesPerLayer;
			}
		}
		// Creates one child per technology before SetupTechnology fills them in list order.
		this.TechnologiesContainer.ReserveChildren(this.Technologies.Count, this.TechnologyFramePrefab, "Item");
		this.TechnologiesContainer.RefreshChildrenIList<TechnologyDefinition>(this.Technologies, new AgeTransform.RefreshTableItem<TechnologyDefinition>(this.SetupTechnology), true, false);
		this.refreshTechnologyDelegate = new AgeTransform.RefreshTableItem<TechnologyDefinition>(this.RefreshTechnology);
	}

	/// <summary>
	/// Places the frame so that its centre lies at the disk centre plus the GUI element offset. The
	/// offset is scaled by HighDefinitionFactor in high definition. For example, with a centre x of
	/// 200, X = 50, a factor of 1.5 and a width of 60, the left edge is 200 + 75 − 30 = 245. Frames
	/// without a GUI element are centred on the disk.
	/// </summary>
	private void SetupTechnology(AgeTransform tableitem, TechnologyDefinition technologyDefinition, int index)
	{
		TechnologyFrame technologyFrame = tableitem.GetComponent<TechnologyFrame>();
		// Throws if the same definition appears twice in Technologies.
		this.technologiesDictionnary.Add(technologyDefinition, technologyFrame);
		technologyFrame.SetupTechnology(this.Empire, technologyDefinition, this.selectionClient);
		technologyFrame.name = technologyDefinition.Name;
		if (technologyFrame.TechnologyGuiElement != null)
		{
			technologyFrame.AgeTransform.X = this.diskCenter.x + (AgeUtils.HighDefinition ? ((float)technologyFrame.TechnologyGuiElement.X * AgeUtils.HighDefinitionFactor) : ((float)technologyFrame.TechnologyGuiElement.X));
			technologyFrame.AgeTransform.Y = this.diskCenter.y + (AgeUtils.HighDefinition ? ((float)technologyFrame.TechnologyGuiElement.Y * AgeUtils.HighDefinitionFactor) : ((float)technologyFrame.TechnologyGuiElement.Y));
			technologyFrame.AgeTransform.X -= 0.5f * technologyFrame.AgeTransform.Width;
			technologyFrame.AgeTransform.Y -= 0.5f * technologyFrame.AgeTransform.Height;
		}
		else
		{
			technologyFrame.AgeTransform.X = this.diskCenter.x;
			technologyFrame.AgeTransform.Y = this.diskCenter.y;
			technologyFrame.AgeTransform.X -= 0.5f * technologyFrame.AgeTransform.Width;
			technologyFrame.AgeTransform.Y -= 0.5f * technologyFrame.AgeTransform.Height;
		}
	}

	private void RefreshTechnology(AgeTransform tableitem, TechnologyDefinition technologyDefinition, int index)
	{
		TechnologyFrame technologyFrame = tableitem.GetComponent<TechnologyFrame>();
		DepartmentOfScience agency = this.Empire.GetAgency<DepartmentOfScience>();
		// The state is read from DepartmentOfScience on every refresh, so frames always show the
		// current research state.
		technologyFrame.Refresh(this.Empire, agency.GetTechnologyState(technologyDefinition));
	}

	public int TechnologiesPerLayer = 8;

	public float NominalLayerRadius = 0.45f;

	public AgeTransform AgeTransform;

	public AgePrimitiveImage EraDisk;

	public AgePrimitiveLabel EraNumber;

	public AgeTransform EraUnlockContainer;

	public AgeTransform TechnologiesContainer;

	public AgePrimitiveImage[] CategoryImages;

	public Transform TechnologyFramePrefab;

	public Transform EraUnlockPrefab;

	public Color DisabledEraColor;

	public Color EnabledEraColor;

	public Color DisabledTextColor;

	public Color EnabledTextColor;

	private float spreadAngle;

	private Vector2 diskCenter;

	private AgeTransform.RefreshTableItem<TechnologyDefinition> refreshTechnologyDelegate;

	private Dictionary<TechnologyDefinition, TechnologyFrame> technologiesDictionnary;

	private GameObject selectionClient;

	/// <summary>
	/// Pairs an era definition with the number shown on its disk. The constructor throws on a null
	/// definition. The number stays -1 unless a TechnologyEraGuiElement with the same name exists.
	/// </summary>
	public struct TechnologyEra
	{
		public TechnologyEra(TechnologyEraDefinition definition)
		{
			if (definition == null)
			{
				throw new ArgumentNullException("definition");
			}
			this.definition = definition;
			this.eraNumber = -1;
			IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
			GuiElement guiElement;
			if (guiPanelHelper.TryGetGuiElement(definition.Name, out guiElement))
			{
				TechnologyEraGuiElement technologyEraGuiElement = guiElement as TechnologyEraGuiElement;
				if (technologyEraGuiElement != null)
				{
					this.eraNumber = technologyEraGuiElement.TechnologyEraNumber;
				}
			}
		}

		public int EraNumber
		{
			get
			{
				return this.eraNumber;
			}
			private set
			{
				this.eraNumber = value;
			}
		}

		public TechnologyEraDefinition Definition
		{
			get
			{
				return this.definition;
			}
			private set
			{
				this.definition = value;
			}
		}

		private TechnologyEraDefinition definition;

		private int eraNumber;
	}
}
