/*
 * Keeps two region maps for the world shaders: one colored by the empire that owns each region's
 * city, and one marking the region under the cursor. After each world draw, PostDraw rebuilds
 * small lookup textures with one texel per region. It then blits each lookup through an update
 * material into a render texture that is published as a global shader texture. BindServices must
 * run before Load, which needs the world controller. Unload unhooks the draw event and points the
 * globals at a plain white texture.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Game;
using UnityEngine;
public class RegionRenderer : WorldViewTechniqueAncillary, Cyrotor.Unity.Framework.IService
{
	private const string RegionColorAndNeutralTextureName = "_RegionColorAndNeutralMap";
	private const string RegionHighLightTextureName = "_RegionHighLightMap";
	private const string PreviousTextureName = "_PreviousTex";
	private const string RegionColorAndNeutralUpdateMaterialName = "Materials/Environment/RegionColorAndNeutralUpdateMat";
	private const string RegionHighLightUpdateMaterialName = "Materials/Environment/RegionHighlightUpdateMat";

	private Texture2D regionColorAndNeutralLookupTexture;
	private Texture2D regionHighLightLookupTexture;
	private RenderTexture regionColorAndNeutralTexture;
	private RenderTexture regionHighLightTexture;
	private RenderTexture previousRegionColorAndNeutralTexture;
	private RenderTexture previousRegionHighLightTexture;
	private WorldController worldController;
	/// <summary>
	/// Tracks whether the global textures point at this renderer's outputs; it is reset on every
	/// update to force a rebind after the swap.
	/// </summary>
	private bool globalShaderTextureBound = false;

	private Material regionColorAndNeutralUpdateMaterial;
	private Material regionHighLightUpdateMaterial;
	/// <summary>
	/// Set when the materials are private copies, so Unload destroys only those and never the
	/// loaded assets.
	/// </summary>
	private bool updateMaterialsCopied = false;

	public override IEnumerator BindServices(Cyrotor.Unity.Framework.IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		if (this.WorldViewTechnique == null)
		{
			throw new InvalidOperationException("Invalid null technique.");
		}

		this.worldController = this.WorldViewTechnique.WorldController;
		serviceContainer.AddService<RegionRenderer>(this);
		yield break;
	}

	/// <summary>
	/// Shared by all instances and created once; used as the neutral value for the global textures
	/// after unbinding.
	/// </summary>
	private static Texture2D whiteTexture = null;

	public override IEnumerator Load()
	{
		yield return base.Load();

		if (whiteTexture == null)
		{
			whiteTexture = new Texture2D(2, 2);
			for (int widthIndex = 0; widthIndex < whiteTexture.width; widthIndex++)
			{
				for (int heightIndex = 0; heightIndex < whiteTexture.height; heightIndex++)
				{
					whiteTexture.SetPixel(widthIndex, heightIndex, Color.white);
				}
			}
			whiteTexture.Apply();
		}
		
		// One texel per region, so 16 by 32 holds region indices 0 to 511; index 511 lands at x
		// 15, z 31.
		int regionsWidth = 16;
		int regionsHeight = 32;
		this.regionColorAndNeutralLookupTexture = this.CreateRegionTexture(regionsWidth, regionsHeight);
		this.regionHighLightLookupTexture = this.CreateRegionTexture(regionsWidth, regionsHeight);
		this.regionColorAndNeutralTexture = this.CreateRegionRenderTexture(regionsWidth, regionsHeight);
		this.regionHighLightTexture = this.CreateRegionRenderTexture(regionsWidth, regionsHeight);
		this.previousRegionColorAndNeutralTexture = this.CreateRegionRenderTexture(regionsWidth, regionsHeight);
		this.previousRegionHighLightTexture = this.CreateRegionRenderTexture(regionsWidth, regionsHeight);

		this.regionColorAndNeutralUpdateMaterial = Resources.Load(RegionColorAndNeutralUpdateMaterialName, typeof(Material)) as Material;
		this.regionHighLightUpdateMaterial = Resources.Load(RegionHighLightUpdateMaterialName, typeof(Material)) as Material;

		// With this setting the loaded materials are copied, so the SetTexture calls below change
		// only the copies and not the shared assets.
		if (GameManager.Preferences.GameGraphicSettings.UseCopyOfMaterialThatCouldBeChanged)
		{
			this.regionColorAndNeutralUpdateMaterial = new Material(this.regionColorAndNeutralUpdateMaterial);
			this.regionHighLightUpdateMaterial = new Material(this.regionHighLightUpdateMaterial);
			this.updateMaterialsCopied = true;
		}
		
		// _PreviousTex is the twin of the render texture that the material's blit writes to, holding
		// the last output, so the update shader reads the last output and never its own target.
		this.regionColorAndNeutralUpdateMaterial.SetTexture(PreviousTextureName, this.previousRegionColorAndNeutralTexture);
		this.regionHighLightUpdateMaterial.SetTexture(PreviousTextureName, this.previousRegionHighLightTexture);
		// Graphics.Blit also binds its source as _MainTex, which is this same lookup texture in
		// UpdateRegionRenderer.
		this.regionColorAndNeutralUpdateMaterial.SetTexture("_MainTex", this.regionColorAndNeutralLookupTexture);
		this.regionHighLightUpdateMaterial.SetTexture("_MainTex", this.regionHighLightLookupTexture);

		// Fills the lookups once before the first draw; it does nothing if the world isn't there
		// yet.
		this.UpdateRegionTexture();
		WorldRenderer worldRenderer = this.worldController.GetComponent<WorldRenderer>();
		// From here on, every world draw triggers a region update; Unload removes the handler.
		worldRenderer.PostDraw += this.PostDraw;
		yield break;
	}

	public override void Unload()
	{
		base.Unload();
		WorldRenderer worldRenderer = this.worldController.GetComponent<WorldRenderer>();
		worldRenderer.PostDraw -= this.PostDraw;
		// The globals are pointed at the white texture before the render textures they referenced
		// are destroyed.
		this.UnbindTexturesAndKeyWords();
		
		if (this.regionColorAndNeutralLookupTexture != null)
		{
			// The second argument allows destroying assets; all these textures were created at
			// runtime.
			UnityEngine.Object.DestroyImmediate(this.regionColorAndNeutralLookupTexture, true);
			this.regionColorAndNeutralLookupTexture = null;
		}

		if (this.regionHighLightLookupTexture != null)
		{
			UnityEngine.Object.DestroyImmediate(this.regionHighLightLookupTexture, true);
			this.regionHighLightLookupTexture = null;
		}

		if (this.regionColorAndNeutralTexture != null)
		{
			UnityEngine.Object.DestroyImmediate(this.regionColorAndNeutralTexture, true);
			this.regionColorAndNeutralTexture = null;
		}

		if (this.regionHighLightTexture != null)
		{
			UnityEngine.Object.DestroyImmediate(this.regionHighLightTexture, true);
			this.regionHighLightTexture = null;
		}

		if (this.previousRegionColorAndNeutralTexture != null)
		{
			UnityEngine.Object.DestroyImmediate(this.previousRegionColorAndNeutralTexture, true);
			this.previousRegionColorAndNeutralTexture = null;
		}

		if (this.previousRegionHighLightTexture != null)
		{
			UnityEngine.Object.DestroyImmediate(this.previousRegionHighLightTexture, true);
			this.previousRegionHighLightTexture = null;
		}

		if (this.updateMaterialsCopied)
		{
			UnityEngine.Object.DestroyImmediate(this.regionColorAndNeutralUpdateMaterial);
			UnityEngine.Object.DestroyImmediate(this.regionHighLightUpdateMaterial);
			this.updateMaterialsCopied = false;
		}

		this.regionColorAndNeutralUpdateMaterial = null;
		this.regionHighLightUpdateMaterial = null;
		this.worldController = null;
	}

	protected void BindTexturesAndKeyWords()
	{
		if (!this.globalShaderTextureBound)
		{
			Shader.SetGlobalTexture(RegionColorAndNeutralTextureName, this.regionColorAndNeutralTexture);
			Shader.SetGlobalTexture(RegionHighLightTextureName, this.regionHighLightTexture);

			this.globalShaderTextureBound = true;
		}
	}

	protected void UnbindTexturesAndKeyWords()
	{
		if (this.globalShaderTextureBound)
		{
			Shader.SetGlobalTexture(RegionColorAndNeutralTextureName, whiteTexture);
			Shader.SetGlobalTexture(RegionHighLightTextureName, whiteTexture);

			this.globalShaderTextureBound = false;
		}
	}

	protected void PostDraw(object sender, Camera camera)
	{
		// Runs on each PostDraw of the world renderer; the camera is not used.
		this.UpdateRegionRenderer();
	}

	private void UpdateRegionTexture()
	{
		if (this.worldController == null || this.worldController.World == null)
		{
			return;
		}

		int regionLookupTextureWidth = this.regionColorAndNeutralLookupTexture.width;
		int regionLookupTextureHeight = this.regionColorAndNeutralLookupTexture.height;
		foreach (Region region in this.worldController.World.Regions)
		{
			// Region index to texel: with width 16, index 37 goes to x 5, z 2.
			int x = region.Index % regionLookupTextureWidth;
			int z = region.Index / regionLookupTextureWidth;
			// Only the region the cursor highlights gets alpha 1 in the highlight map, and its
			// color stays black.
			bool isActive = object.ReferenceEquals(region, WorldCursor.HighlightedRegion);
			Color regionColor = Color.black;
			Color regionHighLightColor = Color.black;
			// Regions without an owning empire are black with alpha 0, while an owned region gets
			// its empire's color with alpha 1, so alpha separates owned from unowned regions.
			regionColor.a = 0f;
			regionHighLightColor.a = 0f;
			if (region.City != null && region.City.Empire != null)
			{
				Empire empire = region.City.Empire;
				regionColor = empire.Color;
				regionColor.a = 1f;
			}

			if (isActive)
			{
				regionHighLightColor.a = 1f;
			}

			this.regionColorAndNeutralLookupTexture.SetPixel(x, z, regionColor);
			this.regionHighLightLookupTexture.SetPixel(x, z, regionHighLightColor);
		}

		// Apply uploads the pixels so the next blit reads them.
		this.regionColorAndNeutralLookupTexture.Apply();
		this.regionHighLightLookupTexture.Apply();
	}

	private void UpdateRegionRenderer()
	{
		// The twins swap every update: the last output becomes _PreviousTex and the older texture
		// is written, so the globals are bound again to the new output.
		RenderTexture previousTexture = this.regionColorAndNeutralTexture;
		this.regionColorAndNeutralTexture = this.previousRegionColorAndNeutralTexture;
		this.previousRegionColorAndNeutralTexture = previousTexture;
		previousTexture = this.regionHighLightTexture;
		this.regionHighLightTexture = this.previousRegionHighLightTexture;
		this.previousRegionHighLightTexture = previousTexture;
		this.regionColorAndNeutralUpdateMaterial.SetTexture(PreviousTextureName, this.previousRegionColorAndNeutralTexture);
		this.regionHighLightUpdateMaterial.SetTexture(PreviousTextureName, this.previousRegionHighLightTexture);
		this.globalShaderTextureBound = false;
		this.BindTexturesAndKeyWords();
		// The lookups are rebuilt after the swap and read by the blits right after, so each output
		// reflects current ownership and the cursor.
		this.UpdateRegionTexture();
		// Each blit writes the older twin through the update material, which reads the last output
		// as _PreviousTex.
		Graphics.Blit(this.regionColorAndNeutralLookupTexture, this.regionColorAndNeutralTexture, this.regionColorAndNeutralUpdateMaterial);
		Graphics.Blit(this.regionHighLightLookupTexture, this.regionHighLightTexture, this.regionHighLightUpdateMaterial);
	}

	private Texture2D CreateRegionTexture(int width, int height)
	{
		Texture2D result = new Texture2D(width, height, TextureFormat.RGBA32, false);
		for (int i = 0; i < result.width; i++)
		{
			for (int j = 0; j < result.height; j++)
			{
				result.SetPixel(i, j, Color.black);
			}
		}

		// Point filtering keeps one region's color from blending into its neighbors.
		result.filterMode = FilterMode.Point;
		result.wrapMode = TextureWrapMode.Repeat;
		result.Apply();
		return result;
	}

	private RenderTexture CreateRegionRenderTexture(int width, int height)
	{
		RenderTextureFormat format = RenderTextureFormat.ARGB32;
		RenderTexture result = new RenderTexture(width, height, 0, format);
		// Same size and filter as the lookups, so output texels line up one to one with regions.
		result.filterMode = FilterMode.Point;
		result.wrapMode = TextureWrapMode.Repeat;
		result.generateMips = false;
		return result;
	}
}
