using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

namespace Cyrotor.Unity.Gui
{
	/// <summary>
	/// The GUI service: loads the GUI scene (made in code, see GuiScene), holds its one panel of each panel
	/// class of the build, shows and hides them by type and hands them the game when one is set. It gives both
	/// the framework's IGuiService and the game's, answers Escape with a cancel request, and keeps the GUI settings
	/// (IGuiSettingsService) in the registry under Settings/UI.
	/// </summary>
	public class GuiService : Manager, global::IGuiService, IGuiSettingsService
	{
		public const string HighDefinitionUIRegistryPath = "Settings/UI/HighDefinitionUI";

		private readonly Dictionary<Type, GuiPanel> panels = new Dictionary<Type, GuiPanel>();

		private readonly GuiPanelHelper guiPanelHelper = new GuiPanelHelper();

		private IGameService gameService;

		public event EventHandler GuiSceneStateChange;

		public IGuiPanelHelper GuiPanelHelper
		{
			get { return this.guiPanelHelper; }
		}

		public IGuiSimulationParser GuiSimulationParser { get; private set; }

		public bool IsGuiSceneLoaded { get; private set; }

		/// <summary>
		/// Gets or sets whether the GUI is scaled up for high-definition screens (AgeUtils.HighDefinition).
		/// </summary>
		public bool HighDefinitionUI
		{
			get
			{
				return AgeUtils.HighDefinition;
			}

			set
			{
				AgeUtils.HighDefinition = value;
				Framework.Application.Registry.SetValue<bool>(GuiService.HighDefinitionUIRegistryPath, value);
			}
		}

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			this.GuiSimulationParser = new SimulationEffectParser { GuiService = this };
			Services.AddServices(this, typeof(Cyrotor.Unity.Gui.IGuiService));
			Services.AddService<IGuiSettingsService>(this);
			AgeUtils.HighDefinition = Framework.Application.Registry.GetValue<bool>(GuiService.HighDefinitionUIRegistryPath, false);
			base.StartCoroutine(this.LoadGuiScene());
			base.StartCoroutine(this.BindGameService());
		}

		/// <summary>
		/// Gets the GUI cursor shown (the engine stand-in draws no cursor) and its image.
		/// </summary>
		public GuiCursor CurrentCursor { get; private set; }

		public Texture2D CurrentCursorTexture { get; private set; }

		/// <summary>
		/// Shows the GUI cursor of that name from the GuiCursor database; an unknown name keeps the current one.
		/// </summary>
		public void ChangeCursor(StaticString cursorName)
		{
			IDatabase<GuiCursor> database = Databases.GetDatabase<GuiCursor>(false);
			GuiCursor cursor;
			if (database != null && database.TryGetValue(cursorName, out cursor))
			{
				this.CurrentCursor = cursor;
				this.CurrentCursorTexture = AgeManager.Instance.FindDynamicTexture(cursor.Image.Path, false);
			}
		}

		public void ChangeCursorToDefault()
		{
			this.CurrentCursor = null;
			this.CurrentCursorTexture = null;
		}

		public string FormatSymbol(StaticString name)
		{
			string symbol = string.Empty;
			this.TryFormatSymbol(name, ref symbol, true);
			return symbol;
		}

		public bool TryFormatSymbol(StaticString name, ref string symbol, bool silent = false)
		{
			GuiElement guiElement;
			ExtendedGuiElement extendedGuiElement = this.guiPanelHelper.TryGetGuiElement(name, out guiElement) ? guiElement as ExtendedGuiElement : null;
			if (extendedGuiElement == null || string.IsNullOrEmpty(extendedGuiElement.SymbolString))
			{
				if (!silent)
				{
					Diagnostics.Diagnostics.Log("[GuiService] No symbol for '{0}'.", name);
				}

				return false;
			}

			symbol = extendedGuiElement.SymbolString;
			return true;
		}

		public T GetGuiPanel<T>() where T : GuiPanel
		{
			return this.GetGuiPanel(typeof(T)) as T;
		}

		public GuiPanel GetGuiPanel(Type type)
		{
			GuiPanel panel;
			this.panels.TryGetValue(type, out panel);
			return panel;
		}

		public void Show(Type type, params object[] parameters)
		{
			GuiPanel panel = this.GetGuiPanel(type);
			if (panel != null)
			{
				panel.Show(parameters);
			}
		}

		public void Hide(Type type)
		{
			GuiPanel panel = this.GetGuiPanel(type);
			if (panel != null)
			{
				panel.Hide(false);
			}
		}

		public bool HandleCancelRequest()
		{
			GuiModalManager modalManager = Services.GetService<GuiModalManager>();
			if (modalManager != null && modalManager.CurrentModalPanel != null)
			{
				return modalManager.CurrentModalPanel.HandleCancelRequest();
			}

			return GuiScreen.CurrentScreen != null && GuiScreen.CurrentScreen.HandleCancelRequest();
		}

		private void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				this.HandleCancelRequest();
			}
		}

		protected override void Releasing()
		{
			if (this.IsGuiSceneLoaded)
			{
				foreach (GuiPanel panel in this.panels.Values)
				{
					try
					{
						panel.Unload();
					}
					catch (Exception exception)
					{
						Cyrotor.Diagnostics.Diagnostics.LogError("[GuiService] {0} does not unload: {1}", panel.GetType().Name, exception);
					}
				}

				this.IsGuiSceneLoaded = false;
				this.OnGuiSceneStateChange();
			}

			base.Releasing();
		}

		/// <summary>
		/// Makes one object per concrete panel class of the game's assembly, lets them initialize, then loads them.
		/// </summary>
		private IEnumerator LoadGuiScene()
		{
			Transform root = new GameObject("GUI").transform;
			root.parent = this.transform;
			Transform prefabs = new GameObject("Prefabs").transform;
			prefabs.parent = root;
			prefabs.gameObject.SetActive(false);
			GuiScene.LoadPrefabsUnder(prefabs);
			foreach (Type type in typeof(GuiService).Assembly.GetTypes())
			{
				if (typeof(GuiPanel).IsAssignableFrom(type) && !type.IsAbstract && !type.IsGenericTypeDefinition)
				{
					GuiPanel panel = GuiScene.CreatePanel(type, root, prefabs);
					// The sub-panels that the panel holds answer to the same service.
					Array.ForEach(panel.GetComponentsInChildren<GuiPanel>(true), held => held.GuiService = this);
					this.panels.Add(type, panel);
				}
			}

			// The battle panel's parent, which it tells to shut the battle down once it has ended, is the world screen
			// that shows it.
			((MetaPanelBattle)this.panels[typeof(MetaPanelBattle)]).ParentObject = this.panels[typeof(GameWorldScreen)].gameObject;

			foreach (GuiPanel panel in this.panels.Values)
			{
				while (!panel.HasBeenInitialized)
				{
					yield return null;
				}
			}

			// The panels read the current view as they load (the world screen its camera): they load once the runtime
			// shows a view.
			Cyrotor.Unity.View.IViewService viewService = null;
			yield return this.BindService<Cyrotor.Unity.View.IViewService>(service => viewService = service);
			while (viewService.CurrentView == null)
			{
				yield return null;
			}

			// The scene is made in code: a panel that looks for an asset or a child that the real scene holds does not
			// load, and leaves the scene.
			foreach (GuiPanel panel in new List<GuiPanel>(this.panels.Values))
			{
				try
				{
					panel.Load();
				}
				catch (Exception exception)
				{
					Cyrotor.Diagnostics.Diagnostics.LogError("[GuiService] {0} does not load: {1}", panel.GetType().Name, exception);
					this.panels.Remove(panel.GetType());
				}
			}

			this.IsGuiSceneLoaded = true;
			this.SetLastError(ManagerError.None, string.Format("GUI scene loaded: {0} panels.", this.panels.Count));
			this.OnGuiSceneStateChange();
		}

		private IEnumerator BindGameService()
		{
			yield return this.BindService<IGameService>(service => this.gameService = service);
			this.gameService.GameChange += this.GameService_GameChange;
		}

		private void GameService_GameChange(object sender, GameChangeEventArgs e)
		{
			foreach (GuiPanel panel in new List<GuiPanel>(this.panels.Values))
			{
				try
				{
					if (e.Action == GameChangeAction.Set)
					{
						panel.LoadGame(e.Game);
					}
					else
					{
						panel.UnloadGame(e.Game);
					}
				}
				catch (Exception exception)
				{
					// As at the scene's load: a panel that reads a child of the real scene leaves the scene made in code.
					Cyrotor.Diagnostics.Diagnostics.LogError("[GuiService] {0} does not take the game ({1}): {2}", panel.GetType().Name, e.Action, exception);
					this.panels.Remove(panel.GetType());
				}
			}
		}

		private void OnGuiSceneStateChange()
		{
			if (this.GuiSceneStateChange != null)
			{
				this.GuiSceneStateChange(this, EventArgs.Empty);
			}
		}
	}
}
