using System;
using System.Collections;
using System.Reflection;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// A panel of the GUI scene. Its life cycle runs as coroutines: OnInitialize once, OnLoad when the GUI
    /// loads, OnLoadGame when a game is set, OnShow/OnHide any number of times, then OnUnloadGame and
    /// OnUnload. Members marked [Service] are filled from Services before OnLoad.
    /// </summary>
    public class GuiPanel : MonoBehaviour
    {
        public bool autoPlayModifiers = true;

        private UnityEngine.Coroutine initializing;

        private IGuiService guiService;

        /// <summary>
        /// The sub-panels this panel made from prefabs (Instanciate): they take and leave the game with it.
        /// </summary>
        private readonly System.Collections.Generic.List<GuiPanel> subPanels = new System.Collections.Generic.List<GuiPanel>();

        private readonly System.Collections.Generic.List<GuiPanel> heldPanels = new System.Collections.Generic.List<GuiPanel>();

        public event EventHandler VisibleChange;

        public AgeTransform AgeTransform
        {
            get { return this.GetComponent<AgeTransform>(); }
        }

        /// <summary>
        /// The GUI service that made the panel, else (a panel made from a prefab by hand, a feature) the one GUI service.
        /// </summary>
        public IGuiService GuiService
        {
            get { return this.guiService ?? Services.GetService<IGuiService>(); }
            set { this.guiService = value; }
        }

        public IGame Game { get; private set; }

        public bool HasBeenInitialized { get; private set; }

        public bool IsLoaded { get; private set; }

        public bool IsVisible { get; private set; }

        public bool IsHiding { get; private set; }

        /// <summary>
        /// Makes a sub-panel from a prefab under the parent (a frame's AgeTransform or its Transform); the parent
        /// panel drives its life cycle by hand, but hands it the game as it takes it.
        /// </summary>
        public static T Instanciate<T>(Component parent, Transform prefab, string name = null) where T : GuiPanel
        {
            Transform instance = (Transform)UnityEngine.Object.Instantiate(prefab);
            instance.parent = parent.transform;
            instance.name = string.IsNullOrEmpty(name) ? prefab.name : name;
            T panel = instance.GetComponent<T>() ?? instance.gameObject.AddComponent<T>();
            GuiPanel.AdoptSubPanel(parent.transform, panel);
            return panel;
        }

        /// <summary>
        /// Makes a panel made from a prefab under the parent (GuiPanel.Instanciate, AgeTransform.InstanciateChild) a
        /// sub-panel of the nearest panel above it, with its GUI service.
        /// </summary>
        internal static void AdoptSubPanel(Transform parent, GuiPanel panel)
        {
            GuiPanel owner = null;
            for (Transform ancestor = parent; ancestor != null && owner == null; ancestor = ancestor.parent)
            {
                owner = ancestor.GetComponent<GuiPanel>();
            }

            panel.GuiService = owner != null ? owner.GuiService : Services.GetService<IGuiService>();
            if (owner != null)
            {
                owner.subPanels.Add(panel);
            }
        }

        /// <summary>
        /// A sub-panel that the scene puts in one of this panel's references (a notification's contender panels, a
        /// screen's enumerators) loads with this panel, after the ones its OnLoad loads itself, and takes and leaves the
        /// game with it.
        /// </summary>
        internal void AddSubPanel(GuiPanel panel)
        {
            this.heldPanels.Add(panel);
        }

        /// <summary>
        /// Escape or right click: a panel that handles it returns true.
        /// </summary>
        public virtual bool HandleCancelRequest()
        {
            return false;
        }

        public virtual void Load()
        {
            if (!this.IsLoaded)
            {
                this.IsLoaded = true;
                this.StartCoroutine(this.DoLoad());
            }
        }

        public virtual void Unload()
        {
            if (this.IsLoaded)
            {
                if (this.IsVisible)
                {
                    this.Hide(true);
                }

                if (this.Game != null)
                {
                    this.UnloadGame(this.Game);
                }

                this.OnUnload();
                this.IsLoaded = false;
            }
        }

        public void LoadGame(IGame game)
        {
            this.Game = game;
            this.StartCoroutine(this.DoLoadGame());
            this.subPanels.RemoveAll(panel => panel == null);
            this.subPanels.ForEach(panel => panel.LoadGame(game));
            this.heldPanels.FindAll(panel => panel.IsLoaded).ForEach(panel => panel.LoadGame(game));
        }

        public void UnloadGame(IGame game)
        {
            if (this.IsVisible)
            {
                this.Hide(true);
            }

            // A sub-panel that took the game before it was ever loaded (not shown yet) has no OnLoad of its own to undo.
            if (this.IsLoaded)
            {
                this.OnUnloadGame(game);
            }

            this.Game = null;
            this.subPanels.RemoveAll(panel => panel == null);
            this.subPanels.ForEach(panel => panel.UnloadGame(game));
            this.heldPanels.FindAll(panel => panel.Game != null).ForEach(panel => panel.UnloadGame(game));
        }

        public virtual void Show(params object[] parameters)
        {
            if (!this.IsLoaded)
            {
                this.Load();
            }

            this.IsHiding = false;
            this.SetVisible(true);
            this.StartCoroutine(this.OnShow(parameters ?? new object[0]));
        }

        public void Hide()
        {
            this.Hide(false);
        }

        public virtual void Hide(bool instant)
        {
            if (this.IsVisible)
            {
                this.IsHiding = true;
                this.StartCoroutine(this.DoHide(instant));
            }
        }

        /// <summary>
        /// Runs OnShow again with new parameters on a shown panel.
        /// </summary>
        /// <summary>
        /// Redraws the panel from its bound data; panels override it.
        /// </summary>
        public virtual void RefreshContent()
        {
        }

        public virtual void Refresh(params object[] parameters)
        {
            if (this.IsVisible)
            {
                this.StartCoroutine(this.OnShow(parameters ?? new object[0]));
            }
        }

        protected virtual void Awake()
        {
        }

        protected virtual IEnumerator Start()
        {
            yield return this.Initialize();
        }

        protected virtual IEnumerator OnInitialize()
        {
            yield break;
        }

        protected virtual IEnumerator OnLoad()
        {
            yield break;
        }

        protected virtual IEnumerator OnLoadGame()
        {
            yield break;
        }

        protected virtual IEnumerator OnShow(params object[] parameters)
        {
            if (this.autoPlayModifiers && this.AgeTransform != null && this.AgeTransform.HasModifiers)
            {
                this.AgeTransform.StartAllModifiers(true, false);
            }

            yield break;
        }

        protected virtual IEnumerator OnHide(bool instant)
        {
            yield break;
        }

        protected virtual void OnUnloadGame(IGame game)
        {
        }

        protected virtual void OnUnload()
        {
        }

        private IEnumerator Initialize()
        {
            if (this.initializing == null)
            {
                this.initializing = this.StartCoroutine(this.DoInitialize());
            }

            while (!this.HasBeenInitialized)
            {
                yield return null;
            }
        }

        private IEnumerator DoInitialize()
        {
            yield return this.OnInitialize();
            this.HasBeenInitialized = true;
        }

        private IEnumerator DoLoad()
        {
            yield return this.Initialize();
            this.InjectServices();
            yield return this.OnLoad();
            this.heldPanels.ForEach(panel => panel.Load());
        }

        private IEnumerator DoLoadGame()
        {
            yield return this.Initialize();
            yield return this.OnLoadGame();
        }

        private IEnumerator DoHide(bool instant)
        {
            yield return this.OnHide(instant);
            if (!instant && this.AgeTransform != null)
            {
                while (this.AgeTransform.ModifiersRunning)
                {
                    yield return null;
                }
            }

            this.IsHiding = false;
            this.SetVisible(false);
        }

        private void SetVisible(bool visible)
        {
            if (this.AgeTransform != null)
            {
                this.AgeTransform.Visible = visible;
            }

            if (this.IsVisible != visible)
            {
                this.IsVisible = visible;
                if (this.VisibleChange != null)
                {
                    this.VisibleChange(this, EventArgs.Empty);
                }
            }
        }

        private void InjectServices()
        {
            for (Type type = this.GetType(); type != typeof(GuiPanel); type = type.BaseType)
            {
                foreach (PropertyInfo property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (property.IsDefined(typeof(ServiceAttribute), true) && property.CanWrite)
                    {
                        property.SetValue(this, typeof(Services).GetMethod("GetService", Type.EmptyTypes).MakeGenericMethod(property.PropertyType).Invoke(null, null), null);
                    }
                }
            }
        }
    }
}
