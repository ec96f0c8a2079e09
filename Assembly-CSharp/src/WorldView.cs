/*
 * Drives the world view. On Awake it picks up the sibling camera controller, world controller and
 * world renderer components; on Load it loads the camera controller and then the renderer; and on
 * LoadGame it loads the game into the world controller and shows the world screens. A world view
 * technique, chosen from the prefab list by name, is swapped in by a coroutine that releases the
 * old technique and its patches, instantiates the new prefab, rebuilds patches, ignites and loads
 * it, and then reports Ready after the renderer's first post-draw. Update handles the cursor and
 * technique hotkeys plus development-only commands.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Diagnostics;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.View;
using UnityEngine;

[Tag("View")]
public class WorldView : Cyrotor.Unity.View.View
{
    public static int NumberOfHexagonsPerPatchAlongX = 10;

    public static int NumberOfHexagonsPerPatchAlongY = 10;

    public static float ElevationHeight = 0.3f;

    public GameObject[] WorldViewTechniques;

    public string DefaultWorldViewTechniqueName = "Default";

    private WorldViewTechnique currentWorldViewTechnique;

    private WorldViewCameraController cameraController;

    private WorldController worldController;

    private WorldRenderer worldRenderer;

    private List<WorldPatch> worldPatches;

    private ICursorService cursorService;

    private bool gdcCheatActivation;

    public event EventHandler<WorldViewTechniqueChangeEventArgs> WorldViewTechniqueChange;

    public override ICameraController CameraController
    {
        get { return this.cameraController; }
    }

    public StaticString CurrentWorldViewTechniqueName
    {
        get
        {
            if (this.currentWorldViewTechnique == null)
            {
                return StaticString.Empty;
            }

            return this.currentWorldViewTechnique.Name;
        }
    }

    public WorldViewTechnique CurrentWorldViewTechnique
    {
        get { return currentWorldViewTechnique; }
        private set { this.currentWorldViewTechnique = null; }
    }

    public WorldController WorldController
    {
        get { return this.worldController; }
    }

    public WorldRenderer WorldRenderer
    {
        get { return this.worldRenderer; }
    }

    public override void Activate(bool active, params object[] parameters)
    {
        base.Activate(active, parameters);
        var audioLayeredMusicService = Services.GetService<IAudioLayeredMusicService>();
        // Ambiance music stops only on deactivation; activation leaves it as it is.
        if (audioLayeredMusicService != null && !active)
        {
            audioLayeredMusicService.StopAmbianceMusic();
        }
    }

    public override void Focus(bool focused)
    {
        base.Focus(focused);
        if (focused)
        {
            if (this.CameraService != null)
            {
                // Hands this view's camera controller to the camera service each time the view
                // gains focus.
                this.CameraService.CameraController = this.CameraController;
            }

            // Each focus reloads the default technique, which releases and rebuilds the current
            // one even when it is already the default.
            this.ReloadWorldViewTechnique(this.DefaultWorldViewTechniqueName);
            var service = Services.GetService<ICursorService>();
            if (service != null)
            {
                service.ChangeCursor(typeof(WorldCursor));
            }
        }
    }

    public void ReloadWorldViewTechnique(StaticString name)
    {
        // Find the world view technique prefab by its name.
        foreach (var worldViewTechnique in this.WorldViewTechniques)
        {
            // The first prefab whose WorldViewTechnique name matches is used; when none matches,
            // nothing is reloaded and the current technique stays.
            var worldViewTechniqueComponent = worldViewTechnique.GetComponent<WorldViewTechnique>();
            if (worldViewTechniqueComponent != null && worldViewTechniqueComponent.Name == name)
            {
                // The reload runs as a coroutine, and an exception raised inside it is routed to
                // ReloadCurrentWorldViewTechnique_ExceptionCallback.
                UnityCoroutine.StartCoroutine(
                    this, 
                    this.ReloadCurrentWorldViewTechnique(worldViewTechnique), 
                    this.ReloadCurrentWorldViewTechnique_ExceptionCallback);
                break;
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();
        this.cameraController = this.GetComponent<WorldViewCameraController>();
        this.worldController = this.GetComponent<WorldController>();
        this.worldRenderer = this.GetComponent<WorldRenderer>();
    }

    protected override IEnumerator Load()
    {
        yield return base.Load();

        // Progress steps from 0 to 0.5 to 1 as the camera controller and then the world renderer
        // finish loading; either step is skipped when its component is missing.
        Progress.SetProgress(0f, "Loading the world view... camera controller...");
        if (this.cameraController != null)
        {
            yield return this.cameraController.Load();
        }

        Progress.SetProgress(0.5f, "Loading the world view.... world renderer...");
        if (this.worldRenderer != null)
        {
            yield return this.worldRenderer.Load();
        }

        // The cursor service is fetched only at the end of loading, and Update does nothing until
        // it is set.
        this.cursorService = Services.GetService<ICursorService>();

        Progress.SetProgress(1f, "Loading the world view... complete!");
    }

    protected override IEnumerator LoadGame(IGame game)
    {
        yield return base.LoadGame(game);

        // This is null when the game is not of type Game, and it is passed on to the world
        // controller as it is.
        var fantasyGame = this.Game as Game;

        if (this.worldController != null)
        {
            yield return this.worldController.LoadGame(fantasyGame);
        }

        var service = Services.GetService<Cyrotor.Unity.Gui.IGuiService>();
        if (service != null)
        {
            service.GetGuiPanel<GameWorldScreen>().Show();
            service.GetGuiPanel<GameOverlayPanel>().Show();
        }
    }

    protected override void UnloadGame(IGame game)
    {
        var service = Services.GetService<Cyrotor.Unity.Gui.IGuiService>();
        if (service != null)
        {
            service.GetGuiPanel<GameWorldScreen>().Hide(true);
            service.GetGuiPanel<GameOverlayPanel>().Hide(true);
        }

        // The technique and its patches are released before the world controller unloads the game
        // and before the base unload runs.
        this.ReleaseCurrentWorldViewTechnique();
        this.worldController.UnloadGame(game);
        base.UnloadGame(game);
    }

    protected virtual void Update()
    {
        if (this.cursorService == null)
        {
            return;
        }

        // The G key toggles between the god cursor and the normal world cursor when the
        // application accessibility level is Casual or lower.
        if (Cyrotor.Unity.Framework.Application.Version.Accessibility <= Accessibility.Casual &&
            Input.GetKeyUp(KeyCode.G))
        {
            // Change cursor
            var cursor = this.cursorService.CurrentCursor;
            if (cursor != null && cursor is GodWorldCursor)
            {
                this.cursorService.ChangeCursor(typeof(WorldCursor));
            }
            else
            {
                this.cursorService.ChangeCursor(typeof(GodWorldCursor));
            }
        }

        #region User interface

        // Tab advances to the next technique in the prefab array, wrapping at the end: with three
        // prefabs and the current one at index 2, (2 + 1) % 3 selects index 0.
        if (Input.GetKeyUp(KeyCode.Tab) &&
            this.WorldViewTechniques.Length > 1 && // no need to switch when there is only 1 world view technique available
            this.currentWorldViewTechnique != null)
        {
            for (int i = 0; i < this.WorldViewTechniques.Length; ++i)
            {
                var worldViewTechnique = this.WorldViewTechniques[i].GetComponent<WorldViewTechnique>();
                if (worldViewTechnique != null)
                {
                    if (this.currentWorldViewTechnique.Name == worldViewTechnique.Name)
                    {
                        // The loop breaks right after i is reassigned, so the changed index is
                        // used only to pick the prefab.
                        i = (i + 1) % this.WorldViewTechniques.Length;
                        UnityCoroutine.StartCoroutine(
                            this,
                            this.ReloadCurrentWorldViewTechnique(this.WorldViewTechniques[i]),
                            this.ReloadCurrentWorldViewTechnique_ExceptionCallback);
                        break;
                    }
                }
            }
        }

        #endregion

        #region GDC Cheats

        if (Cyrotor.Unity.Framework.Application.Version.Accessibility <= Accessibility.Dev)
        {
            // Alt+F1 toggles the command hotkeys, and the flag persists across frames until it is
            // toggled again.
            if (Input.GetKeyUp(KeyCode.F1) && Input.GetKey(KeyCode.LeftAlt))
            {
                this.gdcCheatActivation = !this.gdcCheatActivation;
            }

            if (this.gdcCheatActivation)
            {
                // While the flag is set, F2 to F6 each run one console command through the command
                // service.
                var commandService = Services.GetService<ICommandService>();

                // Get money
                if (Input.GetKeyUp(KeyCode.F2))
                {
                    commandService.Execute("/ShowMeTheMoney");
                }

                // Makes the edicts progress
                if (Input.GetKeyUp(KeyCode.F3))
                {
                    commandService.Execute("/ShowMeTheWay");
                }

                // Change the season
                if (Input.GetKeyUp(KeyCode.F4))
                {
                    var seasonService = this.Game.Services.GetService<ISeasonService>();
                    // F4 picks one of two commands depending on whether the current season's name
                    // is Summer.
                    if (seasonService.GetCurrentSeason().SeasonDefinition.SeasonName == "Summer")
                    {
                        commandService.Execute("/WinterIsComing");
                    }
                    else
                    {
                        commandService.Execute("/LetTheSunshineIn");
                    }
                }

                // Give all technologies
                if (Input.GetKeyUp(KeyCode.F5))
                {
                    commandService.Execute("/LightMeUp");
                }

                // Modifies some keyboard shortcuts
                if (Input.GetKeyUp(KeyCode.F6))
                {
                    commandService.Execute("/IAmACheater");
                }
            }
        }

        #endregion
    }

    private void OnWorldViewTechniqueChanged(WorldViewTechniqueChangeEventArgs e)
    {
        // The event is skipped when nothing is subscribed.
        if (this.WorldViewTechniqueChange != null)
        {
            this.WorldViewTechniqueChange(this, e);
        }
    }

    private IEnumerator ReloadCurrentWorldViewTechnique(GameObject worldViewTechniquePrefab)
    {
        // Since this is an iterator, the null check fires when the coroutine first runs, not at
        // the call, and the exception takes the coroutine's exception path.
        if (worldViewTechniquePrefab == null)
        {
            throw new ArgumentNullException("worldViewTechniquePrefab");
        }

        Progress.SetProgress(1, "Releasing the previous render view technique...");

        // The old technique and its patches are gone before the new prefab is instantiated, so the
        // two techniques are never live at the same time.
        this.ReleaseCurrentWorldViewTechnique();

        var currentWorldViewTechniqueObject = Instantiate(worldViewTechniquePrefab) as GameObject;
        // The instance is parented under the view before patches are created and before Ignite
        // receives the view.
        currentWorldViewTechniqueObject.transform.parent = this.gameObject.transform;
        var technique = currentWorldViewTechniqueObject.GetComponent<WorldViewTechnique>();

        yield return this.worldController.CreatePatches();

        Progress.SetProgress(1, "Initializing the render view technique...");

        yield return technique.Ignite(this);

        // The technique becomes current only after a successful Ignite; until then
        // currentWorldViewTechnique stays null, so Tab cycling is disabled meanwhile.
        if (technique.HasBeenInitialized)
        {
            this.currentWorldViewTechnique = technique;

            Progress.SetProgress(1, "Loading the render view technique...");

            yield return this.currentWorldViewTechnique.Load();

            this.OnWorldViewTechniqueChanged(
                new WorldViewTechniqueChangeEventArgs(
                    WorldViewTechniqueChangeAction.Loaded, this.currentWorldViewTechnique));

            Progress.SetProgress(1, "Waiting for first frame to render...", "World rendering");

            // Ready is deferred to the first PostDraw after loading, and the handler unsubscribes
            // itself so it runs once.
            this.worldRenderer.PostDraw += this.WorldRenderer_PostDraw;
        }
        else
        {
            // Clean up to save any memory
            this.worldController.DestroyPatches();
            // When Ignite fails without raising an exception, the new patches and object are
            // destroyed and an exception is thrown so the exception callback still runs.
            DestroyImmediate(currentWorldViewTechniqueObject);
            throw new InvalidOperationException(
                "The technique initialization has failed but no exception have been raised.");
        }
    }

    private void ReleaseCurrentWorldViewTechnique()
    {
        if (this.currentWorldViewTechnique == null)
        {
            return;
        }

        // Releasing is raised while the technique is still loaded, so listeners can still read it;
        // Released is raised afterwards and carries null.
        this.OnWorldViewTechniqueChanged(
            new WorldViewTechniqueChangeEventArgs(
                WorldViewTechniqueChangeAction.Releasing, this.currentWorldViewTechnique));

        this.currentWorldViewTechnique.UnloadAncillaries();
        this.worldController.DestroyPatches();
        this.currentWorldViewTechnique.Unload();
        this.currentWorldViewTechnique.Release();
        DestroyImmediate(this.currentWorldViewTechnique.gameObject);
        this.currentWorldViewTechnique = null;

        this.OnWorldViewTechniqueChanged(
            new WorldViewTechniqueChangeEventArgs(
                WorldViewTechniqueChangeAction.Released, null));
    }

    private void ReloadCurrentWorldViewTechnique_ExceptionCallback(object sender, CoroutineExceptionEventArgs e)
    {
        IGuiService guiService = Cyrotor.Unity.Framework.Services.GetService<IGuiService>();
        // Recovers from a failed reload by restoring the default cursor and posting a change to
        // the out-of-game runtime state.
        guiService.ChangeCursorToDefault();

        var runtimeService = Cyrotor.Unity.Framework.Services.GetService<IRuntimeService>();
        runtimeService.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame));
    }

    private void WorldRenderer_PostDraw(object sender, Camera camera)
    {
        this.worldRenderer.PostDraw -= this.WorldRenderer_PostDraw;

        // Clears the progress left by the reload before Ready is raised, then sets a final
        // completion message.
        Progress.Clear();

        this.OnWorldViewTechniqueChanged(
            new WorldViewTechniqueChangeEventArgs(
                WorldViewTechniqueChangeAction.Ready, this.currentWorldViewTechnique));

        Progress.SetProgress(1, "Render view technique initialization and loading complete.");
    }
}
