/*
 * Builds per-hex lookup textures that shaders read to draw fog of war, exploration, battle zones,
 * anomalies, region data and fids highlights for the empire of the active player. Load sizes two
 * LookupTextureHandler instances to the world grid and gives the first one an extra filtered
 * render texture. GenerateTextureFromMap fills their color buffers from the world maps and from
 * the per-hex counters that the Add and Remove methods keep, then marks both handlers dirty. On
 * each PostDraw the class eases the global shader status values, rebuilds the buffers when
 * textureLookupMapDirty is set, uploads and blits the textures, and runs the per-patch handlers
 * whose hexes changed. Load depends on worldController and on the pending lists, both of which
 * BindServices sets up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Math;
using Cyrotor.Utilities.Maps;
using Mivetro.Geometry;
using UnityEngine;

public class VisibilityRenderer : WorldViewTechniqueAncillary, IService, IVisibilityRendererService
{
	/// <summary>
	/// Pairs a CPU Color32 buffer with a point-filtered RGBA32 Texture2D that is published under a
	/// global shader name. It can also own a bilinear render texture that is redrawn from that
	/// Texture2D through a material. Callers write into ColorBuffer and call MarkAsDirty, and the
	/// next Update uploads the buffer and redraws the render texture.
	/// </summary>
	private class LookupTextureHandler
	{
		/// <summary>
		/// This field is static, so every handler shares it, and the first constructor to run
		/// creates it. Unload binds it to the global names so that shaders sampling those names
		/// afterwards read white.
		/// </summary>
		private static Texture2D whiteTexture = null;

		private int textureWidth;

		private int textureHeight;

		private int renderTextureWidth;

		private int renderTextureHeight;

		private Texture2D texture;

		private Color32[] colorBuffer;

		private RenderTexture renderTexture;

		private Material updateRenderTextureMaterial;

		/// <summary>
		/// MarkAsDirty sets this flag and Apply clears it, so Update uploads at most once however
		/// many writes happened in between.
		/// </summary>
		private bool dirty;

		/// <summary>
		/// This is true only when the material was cloned, so Unload destroys the clone but leaves
		/// alone a material that came straight from Resources.Load.
		/// </summary>
		private bool materialIsCopied;

		private bool loaded;

		private string textureShaderName = string.Empty;

		private string renderTextureShaderName = string.Empty;

		private string updateRenderTextureMaterialName = string.Empty;

		public Color32[] ColorBuffer => colorBuffer;

		public int TextureWidth => textureWidth;

		public int TextureHeight => textureHeight;

		public bool Loaded => loaded;

		/// <summary>
		/// The texture is created here, so the global shader name is bound as soon as the handler
		/// exists. In this class the size is always the world's column and row count.
		/// </summary>
		public LookupTextureHandler(string textureShaderName, int width, int height)
		{
			this.textureShaderName = textureShaderName;
			textureWidth = width;
			textureHeight = height;
			loaded = true;
			CreateTexture();
			if (whiteTexture == null)
			{
				whiteTexture = new Texture2D(2, 2);
				for (int i = 0; i < whiteTexture.width; i++)
				{
					for (int j = 0; j < whiteTexture.height; j++)
					{
						whiteTexture.SetPixel(i, j, Color.white);
					}
				}
				whiteTexture.Apply();
			}
		}

		/// <summary>
		/// The name and size are stored so that Reload can rebuild the render texture. Load calls
		/// this only on the first handler.
		/// </summary>
		public void AddARenderLookupRenderTexture(string renderTextureShaderName, int width, int height, string materialName)
		{
			renderTextureWidth = width;
			renderTextureHeight = height;
			this.renderTextureShaderName = renderTextureShaderName;
			updateRenderTextureMaterialName = materialName;
			CreateRenderTexture();
		}

		public void MarkAsDirty()
		{
			dirty = true;
		}

		/// <summary>
		/// This re-uploads the whole buffer in one call, however few pixels changed.
		/// </summary>
		public void Apply()
		{
			texture.SetPixels32(colorBuffer);
			texture.Apply();
			dirty = false;
		}

		/// <summary>
		/// Uploading comes before the blit so the render texture is drawn from the current buffer.
		/// The blit runs on every call while a render texture exists, even when nothing was dirty.
		/// </summary>
		public void Update()
		{
			if (dirty)
			{
				Apply();
			}
			if (renderTexture != null)
			{
				Texture2D source = texture;
				RenderTexture dest = renderTexture;
				Graphics.Blit(source, dest, updateRenderTextureMaterial);
			}
		}

		/// <summary>
		/// The globals are rebound to whiteTexture before the textures are destroyed, so the shader
		/// names never point at a destroyed object.
		/// </summary>
		public void Unload()
		{
			Shader.SetGlobalTexture(textureShaderName, whiteTexture);
			UnityEngine.Object.DestroyImmediate(texture, true);
			texture = null;
			colorBuffer = null;
			if (renderTexture != null)
			{
				Shader.SetGlobalTexture(renderTextureShaderName, whiteTexture);
				UnityEngine.Object.DestroyImmediate(renderTexture, true);
				renderTexture = null;
			}
			if (materialIsCopied)
			{
				UnityEngine.Object.DestroyImmediate(updateRenderTextureMaterial, true);
				updateRenderTextureMaterial = null;
			}
			loaded = false;
		}

		/// <summary>
		/// renderTextureShaderName stays empty unless AddARenderLookupRenderTexture ran, so only
		/// the handler that had a render texture gets one back. The buffer comes back all zeros.
		/// </summary>
		public void Reload()
		{
			CreateTexture();
			if (renderTextureShaderName.Length > 0)
			{
				CreateRenderTexture();
			}
		}

		/// <summary>
		/// Every texel starts at zero. GenerateTextureFromMap treats r == 0 as "was unexplored", so
		/// after a reset every hex first reads as unexplored. Point filtering keeps each texel as
		/// one hex with no blending, and Repeat makes coordinates outside 0..1 wrap to the opposite
		/// edge.
		/// </summary>
		private void CreateTexture()
		{
			Color32 color = new Color32(0, 0, 0, 0);
			texture = new Texture2D(textureWidth, textureHeight, TextureFormat.RGBA32, mipmap: false);
			colorBuffer = new Color32[textureWidth * textureHeight];
			for (int i = 0; i < colorBuffer.Length; i++)
			{
				colorBuffer[i] = color;
			}
			texture.SetPixels32(colorBuffer);
			texture.filterMode = FilterMode.Point;
			texture.wrapMode = TextureWrapMode.Repeat;
			texture.Apply();
			Shader.SetGlobalTexture(textureShaderName, texture);
		}

		/// <summary>
		/// The render texture has no depth buffer. Its update material is loaded from Resources by
		/// path and is cloned when the graphics preference asks for it, so that changes to the
		/// material do not reach the shared asset.
		/// </summary>
		private void CreateRenderTexture()
		{
			RenderTextureFormat format = RenderTextureFormat.ARGB32;
			renderTexture = new RenderTexture(renderTextureWidth, renderTextureHeight, 0, format);
			renderTexture.filterMode = FilterMode.Bilinear;
			renderTexture.useMipMap = false;
			renderTexture.wrapMode = TextureWrapMode.Repeat;
			Shader.SetGlobalTexture(renderTextureShaderName, renderTexture);
			updateRenderTextureMaterial = (Resources.Load(updateRenderTextureMaterialName, typeof(Material)) as Material);
			if (GameManager.Preferences.GameGraphicSettings.UseCopyOfMaterialThatCouldBeChanged)
			{
				updateRenderTextureMaterial = new Material(updateRenderTextureMaterial);
				materialIsCopied = true;
			}
		}
	}

	/// <summary>
	/// Load passes these same strings as literals rather than through the constants, so renaming a
	/// shader property means changing both places.
	/// </summary>
	private const string FirstLookupTextureName = "_FirstHexaTextureLookup";

	private const string SecondLookupTextureName = "_SecondHexaTextureLookup";

	private const string FilteredFirstLookupTextureUpdateMaterialName = "Materials/Environment/FirstLookupTextureUpdateMat";

	private const string FilteredFirstLookupTextureName = "_FilteredFirstHexaTexture";

	private Empire empireToDisplay;

	/// <summary>
	/// This flag is set by counter changes, by a VisibilityRefreshed event for the displayed
	/// empire, by a change of active player and by a change to the fog-of-war preference. PostDraw
	/// then rebuilds the textures once, however many of these happened.
	/// </summary>
	private bool textureLookupMapDirty = false;

	private LookupTextureHandler firstLookupTextureHandler;

	private LookupTextureHandler secondLookupTextureHandler;

	private bool globalShaderValuesBound = false;

	/// <summary>
	/// These are reference counts per hex, indexed row * worldColumnCount + column. They stay null
	/// until Load allocates them, and until then Add calls go to the pending lists. A hex counts as
	/// active while its count is above zero, so overlapping sources each add once and remove once.
	/// </summary>
	private int[] winterProtection = null;

	private List<WorldPosition> pendingWinterProtection;

	private int[] battleZoneHex = null;

	private List<WorldPosition> pendingBattleZoneHex;

	/// <summary>
	/// This is the total of all fids enhance counts. While it is above zero, the y target of
	/// fidsVisibilityStatus is 1.
	/// </summary>
	private int fidsEnhanceVisibilityHexCount = 0;

	private int[] fidsEnhanceVisibilityHex = null;

	private List<WorldPosition> pendingFidsEnhanceVisibilityHex;

	private GridMap<short> visibilityMap;

	private GridMap<short> explorationMap;

	private GridMap<short> regionsMap;

	private int worldColumnCount;

	private int worldRowCount;

	private int exploredPatchWidth;

	private int exploredPatchHeight;

	/// <summary>
	/// Holds one flag per patch, indexed column + row * exploredPatchWidth. A flag is true when at
	/// least one hex in the patch is explored, or when fog of war is off.
	/// </summary>
	private bool[] exploredPatch;

	private global::Layer layer2DView;

	private global::Layer layer2DViewEmpire;

	/// <summary>
	/// A rebuild sets a patch's flag when any of its hexes changes in the red or green channel.
	/// NotifyPatchVisibilityChanged clears the flag after running that patch's handlers.
	/// </summary>
	private bool[] patchVisibilityChanged;

	/// <summary>
	/// A rebuild sets these flags, but only callers clear them, through
	/// ClearExplorationChangedValues or FillExplorationChangedValues.
	/// </summary>
	private bool[] patchExplorationChanged;

	private List<Action>[] patchVisibilityEventHandlers;

	private bool lastPostDrawEnableFogOfWar;

	private float hexaGridVisibilityStatus = 0f;

	/// <summary>
	/// x is the eased "fids everywhere" status and y is the eased "enhanced hexes" status, each
	/// within 0..1. z and w stay at 0 in this class.
	/// </summary>
	private Vector4 fidsVisibilityStatus = new Vector4(0f, 0f, 0f, 0f);

	[Cyrotor.Unity.Framework.Ancillary]
	private IVisibilityService visibilityService = null;

	private WorldController worldController;

	/// <summary>
	/// If the game already exists, the completion handler runs at once; otherwise it is subscribed
	/// and runs later. Until it reports "Ready." or error 1, the status stays at "Waiting".
	/// </summary>
	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		if (WorldViewTechnique == null)
		{
			throw new InvalidOperationException("Invalid null technique.");
		}
		worldController = WorldViewTechnique.WorldController;
		IGameService gameService = Services.GetService<IGameService>();
		SetLastError(0, "Waiting for game creation completion...");
		if (gameService.Game != null)
		{
			GameService_CreateGameComplete(this, new CreateGameCompleteEventArgs(gameService.Game, null, false));
		}
		else
		{
			gameService.CreateGameComplete += GameService_CreateGameComplete;
		}
		serviceContainer.AddService<IVisibilityRendererService>(this);
		// These lists hold Add calls made before Load allocates the counter arrays.
		pendingWinterProtection = new List<WorldPosition>();
		pendingBattleZoneHex = new List<WorldPosition>();
		pendingFidsEnhanceVisibilityHex = new List<WorldPosition>();
	}

	public override IEnumerator Load()
	{
		yield return base.Load();
		WorldParameters worldParameters = worldController.World.WorldParameters;
		worldColumnCount = worldParameters.Columns;
		worldRowCount = worldParameters.Rows;
		firstLookupTextureHandler = new LookupTextureHandler("_FirstHexaTextureLookup", worldColumnCount, worldRowCount);
		secondLookupTextureHandler = new LookupTextureHandler("_SecondHexaTextureLookup", worldColumnCount, worldRowCount);
		// The filtered texture gets its own power-of-two size rather than one texel per hex, as
		// computed by FilteredFirstLookupTextureSize.
		Int2 filteredTextureSize = FilteredFirstLookupTextureSize(worldColumnCount, worldRowCount);
		firstLookupTextureHandler.AddARenderLookupRenderTexture("_FilteredFirstHexaTexture", filteredTextureSize.X, filteredTextureSize.Y, "Materials/Environment/FirstLookupTextureUpdateMat");
		visibilityMap = (worldController.World.Atlas.GetMap(WorldAtlas.Maps.Visibility) as GridMap<short>);
		explorationMap = (worldController.World.Atlas.GetMap(WorldAtlas.Maps.Exploration) as GridMap<short>);
		regionsMap = (worldController.World.Atlas.GetMap(WorldAtlas.Maps.Regions) as GridMap<short>);
		int numberOfHexagonsPerPatchAlongX = WorldView.NumberOfHexagonsPerPatchAlongX;
		int numberOfHexagonsPerPatchAlongY = WorldView.NumberOfHexagonsPerPatchAlongY;
		// A partial patch at the world's edge counts as a patch, as the world controller makes it.
		exploredPatchWidth = (worldColumnCount + numberOfHexagonsPerPatchAlongX - 1) / numberOfHexagonsPerPatchAlongX;
		exploredPatchHeight = (worldRowCount + numberOfHexagonsPerPatchAlongY - 1) / numberOfHexagonsPerPatchAlongY;
		exploredPatch = new bool[exploredPatchWidth * exploredPatchHeight];
		patchVisibilityChanged = new bool[exploredPatchWidth * exploredPatchHeight];
		patchExplorationChanged = new bool[exploredPatchWidth * exploredPatchHeight];
		patchVisibilityEventHandlers = new List<Action>[exploredPatchWidth * exploredPatchHeight];
		for (int i = 0; i < patchVisibilityEventHandlers.Length; i++)
		{
			patchVisibilityEventHandlers[i] = new List<Action>();
		}
		// Recording the current preference here stops the first PostDraw from seeing a change and
		// rebuilding for no reason.
		lastPostDrawEnableFogOfWar = GameManager.Preferences.GameplayGraphicOptions.EnableFogOfWar;
		ILayerService layerService = WorldViewTechnique.GetService<ILayerService>();
		layer2DView = layerService.GetLayer<global::Layer>("View2D");
		layer2DViewEmpire = layerService.GetLayer<global::Layer>("View2DEmpire");
		// Once these arrays exist, the Add and Remove methods stop queueing and update the
		// counters directly.
		winterProtection = new int[worldRowCount * worldColumnCount];
		for (int j = 0; j < winterProtection.Length; j++)
		{
			winterProtection[j] = 0;
		}
		battleZoneHex = new int[worldRowCount * worldColumnCount];
		for (int k = 0; k < battleZoneHex.Length; k++)
		{
			battleZoneHex[k] = 0;
		}
		fidsEnhanceVisibilityHex = new int[worldRowCount * worldColumnCount];
		for (int l = 0; l < fidsEnhanceVisibilityHex.Length; l++)
		{
			fidsEnhanceVisibilityHex[l] = 0;
		}
		// Passing true snaps the statuses straight to their targets, so the first frame does not
		// fade in.
		UpdateHexaGridVisibilityStatus(applyImmediatly: true);
		UpdateFidsVisibilityStatus(applyImmediatly: true);
		// If empireToDisplay is still null, this builds nothing but still clears
		// textureLookupMapDirty. The textures are then rebuilt at the next trigger.
		UpdateVisibilityRenderer();
		WorldRenderer worldRenderer = worldController.GetComponent<WorldRenderer>();
		worldRenderer.PostDraw += PostDraw;
		// Positions queued before the arrays existed are replayed now.
		for (int m = 0; m < pendingWinterProtection.Count; m++)
		{
			AddWinterProtection(pendingWinterProtection[m]);
		}
		pendingWinterProtection.Clear();
		for (int n = 0; n < pendingBattleZoneHex.Count; n++)
		{
			AddBattleZoneHex(pendingBattleZoneHex[n]);
		}
		pendingBattleZoneHex.Clear();
		for (int o = 0; o < pendingFidsEnhanceVisibilityHex.Count; o++)
		{
			AddFidsEnhanceVisibilityHex(pendingFidsEnhanceVisibilityHex[o]);
		}
		pendingFidsEnhanceVisibilityHex.Clear();
	}

	/// <summary>
	/// Doubles each side, starting from 256, until it covers five texels per tile or reaches 2048.
	/// Because the start is a power of two, every result is a power of two from 256 to 2048. For
	/// example, a world of 100 by 60 gives X: 256 &lt; 500, so 512, then stop; and Y: 256 &lt; 300,
	/// so 512. The result is 512 by 512.
	/// </summary>
	protected Int2 FilteredFirstLookupTextureSize(int worldWidth, int worldHeight)
	{
		Int2 maximumSize = new Int2(2048, 2048);
		Int2 size = new Int2(256, 256);
		int texelsPerTile = 5;
		while (size.X < worldWidth * texelsPerTile && size.X < maximumSize.X)
		{
			size.X *= 2;
		}
		while (size.Y < worldHeight * texelsPerTile && size.Y < maximumSize.Y)
		{
			size.Y *= 2;
		}
		return size;
	}

	/// <summary>
	/// Each view that shows through its layer's opacity contributes a fixed mask, and the masks are
	/// ORed together. During a cross-fade, for example when View2D has opacity 0.5, both the world
	/// mask and the 2D mask are included. If layer2DView is missing, the world view counts as
	/// shown.
	/// </summary>
	public uint GetLayerMaskWithCurrentPlayerView()
	{
		bool worldViewShown = layer2DView == null || layer2DView.Opacity < 1f;
		bool view2DShown = layer2DView != null && layer2DView.Opacity > 0f && layer2DViewEmpire.Opacity < 1f;
		bool view2DEmpireShown = layer2DViewEmpire != null && layer2DViewEmpire.Opacity > 0f;
		uint worldViewMask = 4294967231u;
		uint view2DMask = 4227833815u;
		uint view2DEmpireMask = 4210958103u;
		uint viewMask = (worldViewShown ? worldViewMask : 0) | (view2DShown ? view2DMask : 0) | (view2DEmpireShown ? view2DEmpireMask : 0);
		uint fullMask = uint.MaxValue;
		bool fidsShown = fidsVisibilityStatus.x > 0f || fidsVisibilityStatus.y > 0f;
		// When neither fids status is above zero, this mask clears a bit; otherwise it keeps every
		// bit.
		uint fidsMask = (uint)(fidsShown ? (-1) : (-67108865));
		return fullMask & viewMask & fidsMask;
	}

	/// <summary>
	/// Each output reads false until Load allocates the arrays. The patch coordinates are not
	/// bounds-checked, so callers must pass coordinates within the patch grid.
	/// </summary>
	public void PatchEploredByCurrentPlayer(int patchColumn, int patchRow, ref bool explored, ref bool explorationChanged, ref bool visibilityChanged)
	{
		explored = (exploredPatch != null && exploredPatch[patchColumn + patchRow * exploredPatchWidth]);
		explorationChanged = (patchExplorationChanged != null && patchExplorationChanged[patchColumn + patchRow * exploredPatchWidth]);
		visibilityChanged = (patchVisibilityChanged != null && patchVisibilityChanged[patchColumn + patchRow * exploredPatchWidth]);
	}

	public void ClearExplorationChangedValues()
	{
		FillExplorationChangedValues(value: false);
	}

	public void FillExplorationChangedValues(bool value)
	{
		if (patchExplorationChanged != null)
		{
			for (int i = 0; i < patchExplorationChanged.Length; i++)
			{
				patchExplorationChanged[i] = value;
			}
		}
	}

	/// <summary>
	/// Returns false before Load and true whenever fog of war is off. Otherwise it requires every
	/// bit of the displayed empire in the exploration map, which needs empireToDisplay to be
	/// non-null.
	/// </summary>
	public bool PositionExploredByCurrentPlayer(WorldPosition position)
	{
		if (visibilityMap != null)
		{
			if (!GameManager.Preferences.GameplayGraphicOptions.EnableFogOfWar)
			{
				return true;
			}
			if ((explorationMap.GetValue(position.Row, position.Column) & empireToDisplay.Bits) != empireToDisplay.Bits)
			{
				return false;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// The patch comes from integer division of the hex position. For example, with 8 hexes per
	/// patch on both axes, hex column 17, row 5 falls in patch column 2, row 0. The same action may
	/// be added more than once, and the handlers run during PostDraw from
	/// NotifyPatchVisibilityChanged.
	/// </summary>
	public void RegisterPatchVisibilityChangedEventHandler(WorldPosition position, Action action)
	{
		if (!position.IsValid)
		{
			throw new ArgumentException("Position must be valid.", "position");
		}
		if (action == null)
		{
			throw new ArgumentNullException("action");
		}
		int numberOfHexagonsPerPatchAlongY = WorldView.NumberOfHexagonsPerPatchAlongY;
		int numberOfHexagonsPerPatchAlongX = WorldView.NumberOfHexagonsPerPatchAlongX;
		int patchRow = position.Row / numberOfHexagonsPerPatchAlongY;
		int index = position.Column / numberOfHexagonsPerPatchAlongX + patchRow * exploredPatchWidth;
		patchVisibilityEventHandlers[index].Add(action);
	}

	public void AddWinterProtection(WorldPosition position)
	{
		if (winterProtection == null)
		{
			pendingWinterProtection.Add(position);
			return;
		}
		// The modulo wraps coordinates that are past the edge. For example, with 100 columns and
		// 50 rows, column 105, row 3 maps to index 5 + 300 = 305.
		int index = position.Column % worldColumnCount + position.Row % worldRowCount * worldColumnCount;
		winterProtection[index]++;
		textureLookupMapDirty = true;
	}

	/// <summary>
	/// Before Load, this removes one queued match by moving the last entry into its slot, so the
	/// order of the queue is not kept. If no match is queued, it does nothing. After Load, it
	/// undoes one AddWinterProtection call.
	/// </summary>
	public void RemoveWinterProtection(WorldPosition position)
	{
		if (winterProtection == null)
		{
			for (int i = 0; i < pendingWinterProtection.Count; i++)
			{
				if (pendingWinterProtection[i] == position)
				{
					pendingWinterProtection[i] = pendingWinterProtection[pendingWinterProtection.Count - 1];
					pendingWinterProtection.RemoveAt(pendingWinterProtection.Count - 1);
					break;
				}
			}
			return;
		}
		int index = position.Column % worldColumnCount + position.Row % worldRowCount * worldColumnCount;
		winterProtection[index]--;
		textureLookupMapDirty = true;
	}

	/// <summary>
	/// Uses the same counting and queueing scheme as AddWinterProtection. A counted hex gets green
	/// 0 in the first texture.
	/// </summary>
	public void AddBattleZoneHex(WorldPosition position)
	{
		if (battleZoneHex == null)
		{
			pendingBattleZoneHex.Add(position);
			return;
		}
		int index = position.Column % worldColumnCount + position.Row % worldRowCount * worldColumnCount;
		battleZoneHex[index]++;
		textureLookupMapDirty = true;
	}

	public void RemoveBattleZoneHex(WorldPosition position)
	{
		if (battleZoneHex == null)
		{
			for (int i = 0; i < pendingBattleZoneHex.Count; i++)
			{
				if (pendingBattleZoneHex[i] == position)
				{
					pendingBattleZoneHex[i] = pendingBattleZoneHex[pendingBattleZoneHex.Count - 1];
					pendingBattleZoneHex.RemoveAt(pendingBattleZoneHex.Count - 1);
					break;
				}
			}
			return;
		}
		int index = position.Column % worldColumnCount + position.Row % worldRowCount * worldColumnCount;
		battleZoneHex[index]--;
		textureLookupMapDirty = true;
	}

	/// <summary>
	/// Besides counting the hex, this also raises the total that drives the y component of
	/// fidsVisibilityStatus.
	/// </summary>
	public void AddFidsEnhanceVisibilityHex(WorldPosition position)
	{
		if (fidsEnhanceVisibilityHex == null)
		{
			pendingFidsEnhanceVisibilityHex.Add(position);
			return;
		}
		int index = position.Column % worldColumnCount + position.Row % worldRowCount * worldColumnCount;
		fidsEnhanceVisibilityHex[index]++;
		fidsEnhanceVisibilityHexCount++;
		textureLookupMapDirty = true;
	}

	/// <summary>
	/// This undoes one AddFidsEnhanceVisibilityHex call, including its share of the total, or
	/// removes one queued match.
	/// </summary>
	public void RemoveFidsEnhanceVisibilityHex(WorldPosition position)
	{
		if (battleZoneHex == null)
		{
			for (int i = 0; i < pendingFidsEnhanceVisibilityHex.Count; i++)
			{
				if (pendingFidsEnhanceVisibilityHex[i] == position)
				{
					pendingFidsEnhanceVisibilityHex[i] = pendingFidsEnhanceVisibilityHex[pendingFidsEnhanceVisibilityHex.Count - 1];
					pendingFidsEnhanceVisibilityHex.RemoveAt(pendingFidsEnhanceVisibilityHex.Count - 1);
					break;
				}
			}
			return;
		}
		int index = position.Column % worldColumnCount + position.Row % worldRowCount * worldColumnCount;
		fidsEnhanceVisibilityHex[index]--;
		fidsEnhanceVisibilityHexCount--;
		textureLookupMapDirty = true;
	}

	/// <summary>
	/// PostDraw is unsubscribed first so that no draw runs against the textures destroyed below.
	/// The handlers then rebind their global names to white before destroying their textures.
	/// </summary>
	public override void Unload()
	{
		base.Unload();
		WorldRenderer worldRenderer = worldController.GetComponent<WorldRenderer>();
		worldRenderer.PostDraw -= PostDraw;
		UnbindTexturesAndKeyWords();
		firstLookupTextureHandler.Unload();
		secondLookupTextureHandler.Unload();
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService != null)
		{
			gameService.CreateGameComplete -= GameService_CreateGameComplete;
		}
		IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
		playerControllerRepositoryService.ActivePlayerControllerChange -= PlayerControllerRepository_ActivePlayerControllerChange;
		visibilityService.VisibilityRefreshed -= VisibilityService_VisibilityRefreshed;
		visibilityService = null;
		worldController = null;
		empireToDisplay = null;
	}

	/// <summary>
	/// List.Remove drops only the first matching action, so an action registered twice must be
	/// unregistered twice.
	/// </summary>
	public void UnregisterPatchVisibilityChangedEventHandler(WorldPosition position, Action action)
	{
		if (!position.IsValid)
		{
			throw new ArgumentException("Position must be valid.", "position");
		}
		if (action == null)
		{
			throw new ArgumentNullException("action");
		}
		int numberOfHexagonsPerPatchAlongY = WorldView.NumberOfHexagonsPerPatchAlongY;
		int numberOfHexagonsPerPatchAlongX = WorldView.NumberOfHexagonsPerPatchAlongX;
		int patchRow = position.Row / numberOfHexagonsPerPatchAlongY;
		int index = position.Column / numberOfHexagonsPerPatchAlongX + patchRow * exploredPatchWidth;
		patchVisibilityEventHandlers[index].Remove(action);
	}

	/// <summary>
	/// The flag makes the keyword swap happen once between each call to UnbindTexturesAndKeyWords.
	/// </summary>
	protected void BindTexturesAndKeyWords()
	{
		if (!globalShaderValuesBound)
		{
			globalShaderValuesBound = true;
			Shader.DisableKeyword("DEFAULT_RENDERER");
			Shader.EnableKeyword("INGAME_RENDERER");
		}
	}

	protected void UnbindTexturesAndKeyWords()
	{
		Shader.EnableKeyword("DEFAULT_RENDERER");
		Shader.DisableKeyword("INGAME_RENDERER");
		globalShaderValuesBound = false;
	}

	/// <summary>
	/// The statuses move one easing step per call. The rebuild runs before the handlers' Update
	/// calls, so new buffers are uploaded within the same call. When fog of war is off, every patch
	/// is marked explored even if no rebuild ran.
	/// </summary>
	protected void PostDraw(object sender, Camera camera)
	{
		BindTexturesAndKeyWords();
		UpdateHexaGridVisibilityStatus(applyImmediatly: false);
		UpdateFidsVisibilityStatus(applyImmediatly: false);
		if (lastPostDrawEnableFogOfWar != GameManager.Preferences.GameplayGraphicOptions.EnableFogOfWar)
		{
			textureLookupMapDirty = true;
			lastPostDrawEnableFogOfWar = GameManager.Preferences.GameplayGraphicOptions.EnableFogOfWar;
		}
		if (textureLookupMapDirty)
		{
			UpdateVisibilityRenderer();
		}
		firstLookupTextureHandler.Update();
		secondLookupTextureHandler.Update();
		if (!GameManager.Preferences.GameplayGraphicOptions.EnableFogOfWar)
		{
			FillExploratedPatch(value: true);
		}
	}

	/// <summary>
	/// Shifts the column left by row / 2 and wraps it within the row. For example, with 100
	/// columns, column 3, row 7 gives (100 + 3 - 3) % 100 + 700 = 700, and column 0, row 4 gives 98
	/// + 400 = 498. The result stays non-negative while row / 2 is at most columnCount + column.
	/// </summary>
	private static int GetPixelIndex(int column, int row, int columnCount, int rowCount)
	{
		return (columnCount + column - row / 2) % columnCount + row * columnCount;
	}

	/// <summary>
	/// If the visibility service is missing, the status becomes error 1 and VisibilityRefreshed is
	/// never subscribed. In that case, rebuilds come only from the other dirty triggers.
	/// </summary>
	private void GameService_CreateGameComplete(object sender, CreateGameCompleteEventArgs e)
	{
		IPlayerControllerRepositoryService playerControllerRepositoryService = e.Game.Services.GetService<IPlayerControllerRepositoryService>();
		playerControllerRepositoryService.ActivePlayerControllerChange += PlayerControllerRepository_ActivePlayerControllerChange;
		if (playerControllerRepositoryService.ActivePlayerController != null)
		{
			empireToDisplay = (playerControllerRepositoryService.ActivePlayerController.Empire as Empire);
		}
		visibilityService = e.Game.Services.GetService<IVisibilityService>();
		if (visibilityService == null)
		{
			SetLastError(1, "Can't retrieve the visibility service.");
			return;
		}
		visibilityService.VisibilityRefreshed += VisibilityService_VisibilityRefreshed;
		SetLastError(0, "Ready.");
	}

	private void FillExploratedPatch(bool value)
	{
		for (int i = 0; i < exploredPatchHeight; i++)
		{
			for (int j = 0; j < exploredPatchWidth; j++)
			{
				exploredPatch[j + i * exploredPatchWidth] = value;
			}
		}
	}

	/// <summary>
	/// Returns early, without marking either handler dirty, when there is no world or no empire to
	/// display.
	/// </summary>
	private void GenerateTextureFromMap()
	{
		if (worldController == null || worldController.World == null || empireToDisplay == null)
		{
			return;
		}
		int numberOfHexagonsPerPatchAlongY = WorldView.NumberOfHexagonsPerPatchAlongY;
		int numberOfHexagonsPerPatchAlongX = WorldView.NumberOfHexagonsPerPatchAlongX;
		// The flags are reset here and then ORed per hex, so a patch ends up true if any of its
		// hexes is explored.
		FillExploratedPatch(false);
		GridMap<byte> anomaliesMap = WorldViewTechnique.WorldController.WorldAtlas.GetMap(WorldAtlas.Maps.Anomalies) as GridMap<byte>;
		bool enableFogOfWar = GameManager.Preferences.GameplayGraphicOptions.EnableFogOfWar;
		Color32[] firstColorBuffer = firstLookupTextureHandler.ColorBuffer;
		Color32[] secondColorBuffer = secondLookupTextureHandler.ColorBuffer;
		for (int i = 0; i < worldRowCount; i++)
		{
			int patchRow = i / numberOfHexagonsPerPatchAlongY;
			for (int j = 0; j < worldColumnCount; j++)
			{
				int patchColumn = j / numberOfHexagonsPerPatchAlongX;
				int patchIndex = patchColumn + patchRow * exploredPatchWidth;
				short visibility = visibilityMap.GetValue(i, j);
				// A hex counts as visible or explored only when all of the empire's bits are set.
				// With fog of war off, both flags are false, so every hex reads as visible.
				bool notVisible = (visibility & empireToDisplay.Bits) != empireToDisplay.Bits && enableFogOfWar;
				short exploration = explorationMap.GetValue(i, j);
				bool unexplored = (exploration & empireToDisplay.Bits) != empireToDisplay.Bits && enableFogOfWar;
				exploredPatch[patchIndex] |= !unexplored;
				short regionIndex = regionsMap.GetValue(i, j);
				bool inEmpireNeighbourhood = (worldController.World.Regions[regionIndex].EmpireBitsForNeighbourhood & empireToDisplay.Bits) != 0;
				bool hasAnomaly = anomaliesMap.GetValue(i, j) != 0;
				bool winterProtected = winterProtection[i * worldColumnCount + j] > 0;
				bool inBattleZone = battleZoneHex[i * worldColumnCount + j] > 0;
				bool fidsEnhanced = fidsEnhanceVisibilityHex[i * worldColumnCount + j] > 0;
				int pixelIndex = GetPixelIndex(j, i, worldColumnCount, worldRowCount);
				Color32 previousColor = firstColorBuffer[pixelIndex];
				// The red channel is 0 only for unexplored hexes, so it tells whether this hex was
				// unexplored in the previous build.
				bool wasUnexplored = previousColor.r == 0;
				Color32 firstColor = default(Color32);
				// Red is 255 when the hex is visible, 127 when it is explored but not visible, and
				// 0 when it is unexplored.
				firstColor.r = (byte)((!notVisible) ? 255 : ((!unexplored) ? 127 : 0));
				firstColor.g = (byte)((!inBattleZone) ? 255 : 0);
				// Blue is 255 unless the hex has an anomaly and no winter protection.
				firstColor.b = (byte)((!hasAnomaly || winterProtected) ? 255 : 0);
				// The alpha channel holds the region index, clamped so that region 300, for
				// example, stores 255.
				firstColor.a = (byte)Math.Min((short)255, regionIndex);
				firstColorBuffer[pixelIndex] = firstColor;
				// Only changes to red or green flag a visibility change, so changes to blue or
				// alpha do not run any handlers.
				if (firstColor.r != previousColor.r || firstColor.g != previousColor.g)
				{
					patchVisibilityChanged[patchIndex] = true;
				}
				if (wasUnexplored != unexplored)
				{
					patchExplorationChanged[patchIndex] = true;
				}
				Color32 secondColor = default(Color32);
				// Red is 255 outside the empire's neighbourhood, and blue is 255 unless the hex is
				// fids-enhanced. Green and alpha start at 0 and are set by the two passes below.
				secondColor.r = (byte)((!inEmpireNeighbourhood) ? 255 : 0);
				secondColor.b = (byte)((!fidsEnhanced) ? 255 : 0);
				secondColorBuffer[pixelIndex] = secondColor;
			}
		}
		if (empireToDisplay != null)
		{
			// The empire's district hexes get green 255 after the grid pass, which overrides the 0
			// written above.
			DepartmentOfTheInterior agency = empireToDisplay.GetAgency<DepartmentOfTheInterior>();
			for (int k = 0; k < agency.Cities.Count; k++)
			{
				City city = agency.Cities[k];
				for (int l = 0; l < city.Districts.Count; l++)
				{
					District district = city.Districts[l];
					WorldPosition worldPosition = district.WorldPosition;
					int districtPixelIndex = GetPixelIndex(worldPosition.Column, worldPosition.Row, worldColumnCount, worldRowCount);
					Color32 districtColor = secondColorBuffer[districtPixelIndex];
					districtColor.g = byte.MaxValue;
					secondColorBuffer[districtPixelIndex] = districtColor;
				}
			}
		}
		for (int m = 0; m < worldRowCount; m++)
		{
			// Each row's world column 0 gets alpha 255 in the second texture. Its texel moves with
			// the row: with 100 columns, row 4 writes texel 498.
			int firstColumnPixelIndex = GetPixelIndex(0, m, worldColumnCount, worldRowCount);
			Color32 firstColumnColor = secondColorBuffer[firstColumnPixelIndex];
			firstColumnColor.a = byte.MaxValue;
			secondColorBuffer[firstColumnPixelIndex] = firstColumnColor;
		}
		// The upload is deferred to the handlers' Update call in PostDraw.
		firstLookupTextureHandler.MarkAsDirty();
		secondLookupTextureHandler.MarkAsDirty();
	}

	/// <summary>
	/// The dirty flag is cleared even when GenerateTextureFromMap returned early. Handlers are
	/// notified only after the buffers have been rebuilt.
	/// </summary>
	private void UpdateVisibilityRenderer()
	{
		BindTexturesAndKeyWords();
		GenerateTextureFromMap();
		textureLookupMapDirty = false;
		NotifyPatchVisibilityChanged();
	}

	private void UpdateHexaGridVisibilityStatus(bool applyImmediatly)
	{
		// The grid target is 1 when shown, but showing fids everywhere raises it to 1.3.
		float hexaGridTarget = (!GameManager.Preferences.GameplayGraphicOptions.DisplayHexaGrid) ? 0f : 1f;
		float fidsTarget = (!GameManager.Preferences.GameplayGraphicOptions.DisplayFidsEverywhere) ? 0f : 1.3f;
		float target = Math.Max(hexaGridTarget, fidsTarget);
		bool changed = false;
		if (applyImmediatly)
		{
			hexaGridVisibilityStatus = target;
			changed = true;
		}
		else
		{
			float current = hexaGridVisibilityStatus;
			// The status moves at most 0.1 per call and is not clamped to 0..1. For example, going
			// from 0 to 1.3 takes about 13 calls. The shader float is set only when the value
			// changed.
			float step = 0.1f;
			float maximum = current + step;
			float minimum = current - step;
			float newStatus = Math.Min(maximum, Math.Max(minimum, target));
			changed = (hexaGridVisibilityStatus != newStatus);
			hexaGridVisibilityStatus = newStatus;
		}
		if (changed)
		{
			Shader.SetGlobalFloat("_HexaGridStatus", hexaGridVisibilityStatus);
		}
	}

	private void UpdateFidsVisibilityStatus(bool applyImmediatly)
	{
		bool changed = false;
		float everywhereTarget = (!GameManager.Preferences.GameplayGraphicOptions.DisplayFidsEverywhere) ? 0f : 1f;
		// The y target is 1 while any hex holds a fids enhance count.
		float enhanceTarget = (fidsEnhanceVisibilityHexCount <= 0) ? 0f : 1f;
		if (applyImmediatly)
		{
			fidsVisibilityStatus.x = everywhereTarget;
			fidsVisibilityStatus.y = enhanceTarget;
			changed = true;
		}
		else
		{
			float everywhereStatus = fidsVisibilityStatus.x;
			float enhanceStatus = fidsVisibilityStatus.y;
			float step = 0.1f;
			// Each status moves at most 0.1 per call and is kept within 0..1.
			float everywhereMaximum = Math.Min(1f, everywhereStatus + step);
			float everywhereMinimum = Math.Max(0f, everywhereStatus - step);
			float enhanceMaximum = Math.Min(1f, enhanceStatus + step);
			float enhanceMinimum = Math.Max(0f, enhanceStatus - step);
			float newEverywhereStatus = Math.Min(everywhereMaximum, Math.Max(everywhereMinimum, everywhereTarget));
			float newEnhanceStatus = Math.Min(enhanceMaximum, Math.Max(enhanceMinimum, enhanceTarget));
			changed = (fidsVisibilityStatus.x != newEverywhereStatus || fidsVisibilityStatus.y != newEnhanceStatus);
			fidsVisibilityStatus.x = newEverywhereStatus;
			fidsVisibilityStatus.y = newEnhanceStatus;
		}
		if (changed)
		{
			Shader.SetGlobalVector("_FidsVisibilityStatus", fidsVisibilityStatus);
		}
	}

	/// <summary>
	/// Handlers run synchronously in the order they were registered. A patch's flag is cleared only
	/// after all of its handlers have run.
	/// </summary>
	private void NotifyPatchVisibilityChanged()
	{
		int numberOfHexagonsPerPatchAlongY = WorldView.NumberOfHexagonsPerPatchAlongY;
		int numberOfHexagonsPerPatchAlongX = WorldView.NumberOfHexagonsPerPatchAlongX;
		WorldParameters worldParameters = worldController.World.WorldParameters;
		int patchColumnCount = worldParameters.Columns / numberOfHexagonsPerPatchAlongX;
		int patchRowCount = worldParameters.Rows / numberOfHexagonsPerPatchAlongY;
		for (int i = 0; i < patchRowCount; i++)
		{
			for (int j = 0; j < patchColumnCount; j++)
			{
				int index = j + i * exploredPatchWidth;
				if (patchVisibilityChanged[index])
				{
					List<Action> handlers = patchVisibilityEventHandlers[index];
					for (int k = 0; k < handlers.Count; k++)
					{
						handlers[k]();
					}
					patchVisibilityChanged[index] = false;
				}
			}
		}
	}

	private void VisibilityService_VisibilityRefreshed(object sender, VisibilityRefreshedEventArgs args)
	{
		// Only a refresh for the displayed empire marks the textures dirty. The empires are
		// compared by reference.
		if (empireToDisplay == args.Empire)
		{
			textureLookupMapDirty = true;
		}
	}

	private void PlayerControllerRepository_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs eventArgs)
	{
		IGameService gameService = Services.GetService<IGameService>();
		IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
		// If the new controller is null, the previous empire is kept, but the textures are still
		// rebuilt.
		if (playerControllerRepositoryService.ActivePlayerController != null)
		{
			empireToDisplay = (playerControllerRepositoryService.ActivePlayerController.Empire as Empire);
		}
		textureLookupMapDirty = true;
	}
}
