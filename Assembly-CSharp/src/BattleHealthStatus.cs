/*
 * Renders a unit's health bar and floating health-change numbers by submitting meshes through
 * Graphics.DrawMesh to the game camera. Callers set max health, current health, faction color and
 * a world position, and ChangeHealth applies a delta and queues a HealthVariationAnimation that
 * builds its own number mesh. LateUpdate eases three values: a highlight raised by each hit, a
 * lagging displayed health, and the shown fraction. It writes them into a shared
 * MaterialPropertyBlock, draws the bar once per material, then advances each queued number and
 * drops finished ones. Awake creates the block, list, mesh and camera reference the other members
 * rely on.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Cyrotor.Unity.View;
using Cyrotor;
using Cyrotor.Unity.Framework;


[RequireComponent(typeof(MeshFilter))]
public class BattleHealthStatus : Cyrotor.Unity.Framework.Behaviour
{
    /// <summary>
    /// Each material draws the same bar mesh once per frame, in array order, using the shared
    /// property block.
    /// </summary>
    [SerializeField]
    private Material[] materials;
    /// <summary>
    /// Supplies glyph metrics and UVs for the number meshes; its material's main texture is copied
    /// into lifeAnimationMaterial in Awake.
    /// </summary>
    [SerializeField]
    private AgeFont ageFont;
    [SerializeField]
    private Material lifeAnimationMaterial;

    /// <summary>
    /// Scales glyph positions and advances in the number mesh, and therefore also the width used to
    /// space numbers apart.
    /// </summary>
    [SerializeField]
    private float textSize;
    /// <summary>
    /// Added to glyph y after scaling, so it is in mesh units rather than font units.
    /// </summary>
    [SerializeField]
    private float textVerticalOffset;
    /// <summary>
    /// Half-height of the background band above and below zero in the number mesh, not scaled by
    /// textSize.
    /// </summary>
    [SerializeField]
    private float lifeAnimationBackgroundSize = 1f;
    /// <summary>
    /// Multiplied by the displayed health fraction and passed to the shader as the third status
    /// component of each number.
    /// </summary>
    [SerializeField]
    private float fullLifeAnimationSize = 1f;
    /// <summary>
    /// Number color for positive deltas; lifeLossColor is used for zero and negative ones.
    /// </summary>
    [SerializeField]
    private Color lifeGainColor = Color.black;
    [SerializeField]
    private Color lifeLossColor = Color.black;
    /// <summary>
    /// Added to every number-mesh vertex after its second UV set is computed, so it moves the mesh
    /// without changing those UVs.
    /// </summary>
    [SerializeField]
    private Vector3 lifeAnimationPositionOffset = Vector3.zero;


    [SerializeField]
    bool verbose;

    private Mesh mesh;
    /// <summary>
    /// World translation applied after the transform's local position, rotation and scale in both
    /// draw matrices.
    /// </summary>
    private Vector3 position;

    private float maxHealth = 1f;
    /// <summary>
    /// currentHealth is the true value; currentDisplayedHealth trails it and eases toward it once
    /// the highlight has faded, leaving a lag segment the shader can show.
    /// </summary>
    private float currentDisplayedHealth = 1f;
    private float currentHealth = 1f;
    /// <summary>
    /// showStatus is the target (0 hidden, 1 shown); currentShowStatus moves toward it at a limited
    /// speed.
    /// </summary>
    private float currentShowStatus = 0f;
    private float showStatus = 0f;
    /// <summary>
    /// Rises by 1 per ChangeHealth and decays each frame; while above 0.1 it freezes the lag and
    /// blocks fading out.
    /// </summary>
    private float enhanceVisibilityStatus = 0f;

    private Color factionColor;
    private Camera gameCamera;


    /// <summary>
    /// Shared by the bar and every number; each writer overwrites _Status and _Color in it.
    /// </summary>
    MaterialPropertyBlock materialPropertyBlock;

    List<HealthVariationAnimation> healthVariationAnimations;

    /// <summary>
    /// Per second the lag gap shrinks by e^-2 (about 0.135) and the highlight by e^-3 (about 0.05);
    /// the shown fraction moves at most 0.5, so a full fade takes 2 seconds.
    /// </summary>
    private static float healthProportionAnimationSpeedFactor = 2.0f;
    private static float fadeOutInPerSecond = 0.5f;
    private static float enhanceVisibilityFadeOutSpeedFactor = 3.0f;
    private static float maxEnhanceVisibilityValueToStartHealthAnimation = 0.1f;

    private static string statusShaderParamName = "_Status";
    /// <summary>
    /// Property IDs are resolved once for all instances in Awake; -1 marks them as not yet looked
    /// up.
    /// </summary>
    private static int statusShaderParamId = -1;
    private static string colorShaderParamName = "_Color";
    private static int colorShaderParamId = -1;

    private static string mainTexShaderParamName = "_MainTex";
    private static int mainTexShaderParamId = -1;

    /// <summary>
    /// Changes only the denominator, so the bar's fractions shift at once while stored health
    /// values stay; numbers already queued keep their old maximum.
    /// </summary>
    public void SetMaxHealth(float maxHealth)
    {
		this.maxHealth = maxHealth;
        UpdateMaterialPropertyBlock();
    }

    /// <summary>
    /// Sets true and displayed health together, so the bar jumps without a lag segment.
    /// </summary>
    public void SetCurrentHealth(float currentHealth)
    {
		this.currentHealth = currentHealth;
        this.currentDisplayedHealth = currentHealth;
        UpdateMaterialPropertyBlock();
    }

    /// <summary>
    /// Queues a number running from the old health to the new one, then applies the delta without
    /// clamping. Displayed health is left behind and the highlight gains 1 per call, so hits stack:
    /// two quick hits give about 2, which stays above 0.1 for about ln(20)/3 ≈ 1 second instead of
    /// ln(10)/3 ≈ 0.77.
    /// </summary>
    public void ChangeHealth(float healthDelta, bool critical)
    {
        healthVariationAnimations.Add(new HealthVariationAnimation(ageFont, currentHealth, currentHealth + healthDelta, maxHealth, textSize, textVerticalOffset, lifeAnimationBackgroundSize, fullLifeAnimationSize,lifeAnimationPositionOffset, healthDelta>0?lifeGainColor:lifeLossColor));

        currentHealth += healthDelta;
        enhanceVisibilityStatus += 1.0f;
        
        UpdateMaterialPropertyBlock();
	}

    /// <summary>
    /// Only stored; it reaches the shader the next time the property block is rebuilt.
    /// </summary>
    public void SetFactionColor(Color factionColor)
    {
        this.factionColor = factionColor;
    }
    public void SetPosition(Vector3 position)
    {
        this.position = position;

    }

    /// <summary>
    /// Sets only the target; LateUpdate moves the shown fraction toward it at 0.5 per second.
    /// </summary>
    public void ShowWithAnimation()
    {
		this.showStatus = 1.0f;
    }

    public void HideWithAnimation()
    {
		this.showStatus = 0.0f;
    }

    public void LateUpdate()
    {
        float dt = UnityEngine.Time.deltaTime;

        // Easing runs only while something is still changing, so an idle bar does not rebuild the
        // block; drawing and number updates run every frame regardless.
        if ( (enhanceVisibilityStatus>0) || (currentDisplayedHealth != currentHealth) || (currentShowStatus != showStatus)   )
        {
            if (enhanceVisibilityStatus>0)
			    enhanceVisibilityStatus = Math.Max(0, enhanceVisibilityStatus * (float)Math.Exp(-enhanceVisibilityFadeOutSpeedFactor * dt)-0.005f*dt);
		    
            // The lag closes only once the highlight is below 0.1, so the hit segment shows first.
            // Example: displayed 80, true 60, dt 0.5: gap 20 × e^-1 ≈ 7.4, so displayed becomes
            // about 67.4.
            if (enhanceVisibilityStatus < BattleHealthStatus.maxEnhanceVisibilityValueToStartHealthAnimation)
            {
                float curDeltaValueRatio = (currentDisplayedHealth - currentHealth) / maxHealth;

                float curDeltaValueRatio2 = curDeltaValueRatio * (float)Math.Exp(-healthProportionAnimationSpeedFactor * dt);

                currentDisplayedHealth = currentHealth + curDeltaValueRatio2*maxHealth;
            }


            // The shown fraction moves toward its target by at most 0.5·dt; while the highlight is
            // above 0.1 the lower bound is the current value, so it can rise but not fall.
            // Example: shown 1, target 0, dt 0.1, no highlight: bounds 0.95 and 1.05, result 0.95.
            float fadeOutInCurrentFrame = fadeOutInPerSecond * dt;
            float shownRatio_Min = currentShowStatus - (enhanceVisibilityStatus > BattleHealthStatus.maxEnhanceVisibilityValueToStartHealthAnimation ? 0.0f : fadeOutInCurrentFrame);
            float shownRatio_Max = currentShowStatus + fadeOutInCurrentFrame;
            currentShowStatus = Math.Max(shownRatio_Min, Math.Min(shownRatio_Max, showStatus));

            UpdateMaterialPropertyBlock();
        }

        // A fully hidden bar is not drawn; its matrix applies the transform's local TRS first,
        // then translates by position.
        if (currentShowStatus>0)
        {
            Matrix4x4 SRMatrix = Matrix4x4.TRS(transform.localPosition, transform.localRotation, transform.localScale);
            Matrix4x4 baseMatrix = Matrix4x4.TRS(position, Quaternion.identity, Vector3.one)* SRMatrix;


            for (int i = 0; i < materials.Length; i++)
            {
                // Submesh 0, layer 0, only gameCamera, no shadow casting or receiving.
                Graphics.DrawMesh(mesh,
                         baseMatrix,
                         materials[i],
                         0,
                         gameCamera, 0, materialPropertyBlock, false, false);
            }
        }


        // Running sum of earlier numbers' widths, passed by reference so each number is drawn to
        // the right of those before it.
        float currentPositionOffset = 0;
        for (int i = 0; i < healthVariationAnimations.Count; )
        {
            Matrix4x4 SRMatrix = Matrix4x4.TRS(transform.localPosition, transform.localRotation, transform.localScale);
            Matrix4x4 baseMatrix = Matrix4x4.TRS(position, Quaternion.identity, Vector3.one) * SRMatrix;

            HealthVariationAnimation healthVariationAnimation = healthVariationAnimations[i];
            bool keepAlive = healthVariationAnimation.Update(lifeAnimationMaterial, baseMatrix, dt, materialPropertyBlock, gameCamera, currentShowStatus, ref currentPositionOffset);

            // i advances only when the entry is kept, because RemoveAt shifts the next entry into
            // slot i.
            if (!keepAlive)
            {
                healthVariationAnimations.RemoveAt(i);
            } 
            else
            {
                ++i;
			}
        }
    }

	protected override void Awake()
    {
        base.Awake();
        materialPropertyBlock = new MaterialPropertyBlock();
        if (statusShaderParamId == -1)
        {
            statusShaderParamId = Shader.PropertyToID(statusShaderParamName);
            colorShaderParamId = Shader.PropertyToID(colorShaderParamName);
            mainTexShaderParamId = Shader.PropertyToID(mainTexShaderParamName);
        }

        ICameraService cameraService = Cyrotor.Unity.Framework.Services.GetService<ICameraService>();
        gameCamera = cameraService.Camera;

        // Copying the font atlas into lifeAnimationMaterial makes the number meshes' glyph UVs
        // sample the right texture; this changes the material object itself, so every user of it
        // sees the change.
        Texture tex = ageFont.Material.GetTexture(mainTexShaderParamId);

        if (lifeAnimationMaterial.GetTexture(mainTexShaderParamId) != tex)
        {
            lifeAnimationMaterial.SetTexture(mainTexShaderParamId, tex);
        }

        // Initial status: both health fractions full, hidden, no highlight.
        materialPropertyBlock.AddVector(statusShaderParamId, new Vector4(1, 1, 0, 0));

        MeshFilter meshRenderer = GetComponent<MeshFilter>();

        // The shared mesh is used as is and drawn once per material.
        mesh = meshRenderer.sharedMesh;


        healthVariationAnimations = new List<HealthVariationAnimation>();
    }
    
    private void UpdateMaterialPropertyBlock()
    {
        // Example: max 100, displayed 80, true 60, shown 1, no highlight gives (0.8, 0.6, 1, 0).
        materialPropertyBlock.AddVector(statusShaderParamId, new Vector4(currentDisplayedHealth / maxHealth, currentHealth / maxHealth, currentShowStatus, enhanceVisibilityStatus));
        materialPropertyBlock.AddColor(colorShaderParamId, factionColor);
    }

    /// <summary>
    /// One floating number: owns a mesh built once from the delta, eases its own copy of health
    /// from the old to the new value with the bar's timing, and once faded and shrunk destroys its
    /// mesh and reports false from Update.
    /// </summary>
    class HealthVariationAnimation
    {
        Mesh mesh;

        float currentTime;
        float healthVariation;
        float maxHealth;

		float displayedValue;
        float nextValue;

        float enhanceVisibilityStatus;

        float fullHealthMove;

        public float HealthVariation { get{ return healthVariation; } }

        Color color;
        
        /// <summary>
        /// Width in mesh units; it shrinks after the number fades so later numbers slide left
        /// instead of jumping.
        /// </summary>
        float width = 0;

        public HealthVariationAnimation(AgeFont ageFont, float previousValue, float nextValue, float maxHealth, float textSize, float textPosition, float backgroundHalfSize, float fullHealthMove, Vector3 lifeAnimationPositionOffset ,Color color)
        {
            healthVariation = nextValue - previousValue;
            CreateMesh(ageFont, healthVariation, textSize, textPosition, backgroundHalfSize, lifeAnimationPositionOffset);

            currentTime = 0;
            this.maxHealth = maxHealth;
            enhanceVisibilityStatus = 0;
            this.fullHealthMove = fullHealthMove;

            displayedValue = previousValue;
            this.nextValue = nextValue;

            this.color = color;
        }

        /// <summary>
        /// globalAlphaMultiplier is the bar's shown fraction, so hiding the bar also fades and ends
        /// the numbers.
        /// </summary>
        public bool Update(Material material, Matrix4x4 basematrix, float dt, MaterialPropertyBlock materialPropertyBlock, Camera camera, float globalAlphaMultiplier, ref float currentTranslateX)
        {
			currentTime += dt;
			// Computed from time since creation rather than decayed per frame: e^-3t − 0.005t,
			// below 0.1 after about 0.77 s.
			enhanceVisibilityStatus = Math.Max(0, (float)Math.Exp(-enhanceVisibilityFadeOutSpeedFactor * currentTime)) - 0.005f * currentTime;

			if (enhanceVisibilityStatus < maxEnhanceVisibilityValueToStartHealthAnimation)
			{
				float curDeltaValueRatio = (displayedValue - nextValue) / maxHealth;

				float curDeltaValueRatio2 = curDeltaValueRatio * (float)Math.Exp(-healthProportionAnimationSpeedFactor * dt);

				
				displayedValue = nextValue + curDeltaValueRatio2 * maxHealth;
			}

			// Share of the change still to be shown, times the bar's alpha: starts at 1 and falls
			// toward 0. Example: change −20 with 5 still to cover gives (−5)/(−20) = 0.25. A zero
			// change gives 0 at once.
			float animationStatus = healthVariation != 0 ? globalAlphaMultiplier * (nextValue - displayedValue) / healthVariation : 0f;

			float health_Move  = fullHealthMove * displayedValue / maxHealth;

			// Below 0.15 the reserved width starts shrinking at the highlight's rate.
			if (animationStatus < 0.15f)
			{
				width = width * (float)Math.Exp(-enhanceVisibilityFadeOutSpeedFactor * dt);
			}

            // Below 0.01 nothing is drawn, and the entry ends only once its width is under 1;
            // until then it still reserves space.
            if (animationStatus < 0.01f)
            {
                if (width<1)
                {
                    ClearContent();
                    return false;
                }
            }
            else
            {
                // Status vector: (remaining share, highlight, health move, x offset from earlier
                // numbers).
                materialPropertyBlock.AddVector(BattleHealthStatus.statusShaderParamId, new Vector4(animationStatus, enhanceVisibilityStatus, health_Move, currentTranslateX));
                materialPropertyBlock.AddColor(colorShaderParamId, color);

                Graphics.DrawMesh(mesh,
                            basematrix,
                            material,
                            0,
                            camera, 0, materialPropertyBlock, false, false);
            }

            // Adds this number's width to the offset for the next ones, whether or not it was
            // drawn.
            currentTranslateX += width;

            return true;
        }

        /// <summary>
        /// Writes triangles (v, v+2, v+3) and (v, v+3, v+1) for four vertices ordered bottom-left,
        /// bottom-right, top-left, top-right.
        /// </summary>
        static private void AddQuad(int[] indices, int vertexIndex, int indexIndex)
        {
            indices[indexIndex] = vertexIndex;
            indices[indexIndex + 1] = vertexIndex + 2;
            indices[indexIndex + 2] = vertexIndex + 3;
            indices[indexIndex + 3] = vertexIndex;
            indices[indexIndex + 4] = vertexIndex + 3;
            indices[indexIndex + 5] = vertexIndex + 1;
        }

        private void ClearContent()
        {
            // A mesh created at runtime is not freed with the object holding it, so it is
            // destroyed here explicitly.
            MonoBehaviour.DestroyImmediate(mesh, true);
            mesh = null;
        }
        private void CreateMesh(AgeFont ageFont, float value, float textSize, float textPosition, float backgroundHalfSize, Vector3 lifeAnimationPositionOffset)
        {
            // Rounded up: −12.3 shows −12 and 12.3 shows 13; only positive values get a '+'. One
            // blank slot is added on each side.
            int iValue = ((int)Math.Ceiling(value));

            string valueText = string.Format( value>0 ? "+{0}" : "{0}", iValue);
            int charCount = valueText.Length+2;

            // Per slot 4 glyph vertices plus 8 for two background strips; per slot 3 quads, plus 3
            // bridging quads per neighbour pair. For '+13', 5 slots give 60 vertices and 90 + 72 =
            // 162 indices.
            Vector3[] vertices = new Vector3[charCount * 4*3];
            Vector2[] uv1 = new Vector2[vertices.Length];
            Vector2[] uv2 = new Vector2[vertices.Length];
            int[] indices = new int[charCount * 3 * 6 + (charCount-1)*3*6 ];

            // Background vertices never get glyph UVs, so this keeps their first UV set at zero.
            for (int i = 0; i < vertices.Length; i++)
            {
                uv1[i] = Vector2.zero;
            }
            float minHorizontalPosition = 0;
            int currentIndexIndex = 0;
            int currentVertexIndex = 0;

            float horizontalAnchorPoint = 0;
            for (int i=0; i<charCount; i++)
            {
                Vector2 glyphSize;
                Vector2 offset;
                Rect uv;
                float advance;
                // Padding slots use the space's advance as width and zero height, a flat quad that
                // only widens the background.
                if (i == 0 || i+1 == charCount)
                {
                    ageFont.GetCharInfo(' ', out glyphSize, out offset, out uv, out advance);
                    glyphSize = new Vector2(advance, 0);
				}
				else
                {
                    char current_value = valueText[i-1];
                    ageFont.GetCharInfo(current_value, out glyphSize, out offset, out uv, out advance);
                }

                // Offsets and sizes are font units scaled by textSize; textPosition is added
                // unscaled as the baseline height.
                Vector3 posInc = new Vector3(horizontalAnchorPoint, 0, 0) + new Vector3(offset.x, offset.y, 0);
                vertices[currentVertexIndex] =  new Vector3 (0, textPosition)  + textSize * posInc;
                vertices[currentVertexIndex+1] = new Vector3(0, textPosition) + textSize * (posInc + new Vector3(glyphSize.x, 0, 0));
                vertices[currentVertexIndex+2] = new Vector3(0, textPosition) + textSize * (posInc + new Vector3(0, glyphSize.y, 0));
                vertices[currentVertexIndex+3] = new Vector3(0, textPosition) + textSize * (posInc + new Vector3(glyphSize.x, glyphSize.y, 0));
                uv1[currentVertexIndex] = new Vector2(uv.xMin, uv.yMin);
                uv1[currentVertexIndex+1] = new Vector2(uv.xMax, uv.yMin);
                uv1[currentVertexIndex+2] = new Vector2(uv.xMin, uv.yMax);
                uv1[currentVertexIndex+3] = new Vector2(uv.xMax, uv.yMax);

                AddQuad(indices, currentVertexIndex, currentIndexIndex);
                currentIndexIndex += 6;

                currentVertexIndex += 4;

				horizontalAnchorPoint += advance;
            }

            // Total text width; the background spans −backgroundHalfSize to +backgroundHalfSize.
            float maxHorizontalPosition = horizontalAnchorPoint * textSize;
            float minVerticalPosition =  - backgroundHalfSize;
            float maxVerticalPosition = backgroundHalfSize;
            // Each slot gets a strip from the bottom edge to the glyph's bottom and one from the
            // glyph's top to the top edge, reading slot i's glyph vertices at i*4.
            for (int i = 0; i < charCount; i++)
            {
                int characterIndex = i * 4;

                vertices[currentVertexIndex] = new Vector3(vertices[characterIndex].x, minVerticalPosition);
                vertices[currentVertexIndex + 1] = new Vector3(vertices[characterIndex + 1].x, minVerticalPosition);
                vertices[currentVertexIndex + 2] = vertices[characterIndex];
                vertices[currentVertexIndex + 3] = vertices[characterIndex + 1];

                AddQuad(indices, currentVertexIndex, currentIndexIndex);
                currentIndexIndex += 6;
                currentVertexIndex += 4;

                vertices[currentVertexIndex] = vertices[characterIndex + 2];
                vertices[currentVertexIndex + 1] = vertices[characterIndex + 3];
                vertices[currentVertexIndex + 2] = new Vector3(vertices[characterIndex + 2].x, maxVerticalPosition);
                vertices[currentVertexIndex + 3] = new Vector3(vertices[characterIndex + 3].x, maxVerticalPosition);

                AddQuad(indices, currentVertexIndex, currentIndexIndex);
                currentIndexIndex += 6;
                currentVertexIndex += 4;

                // Slot i's background vertices start at charCount*4 + i*8. These three quads join
                // the previous slot's right edge to this slot's left edge across the bottom strip,
                // the glyph band and the top strip, closing the gaps between glyphs.
                if (i > 0 )
                {
                    int previousCharacterVertex = (i-1) * 8 + charCount * 4;
                    int currentCharacterVertex = (i) * 8 + charCount * 4;
                    indices[currentIndexIndex] = previousCharacterVertex + 1;
                    indices[currentIndexIndex + 1] = previousCharacterVertex + 3;
                    indices[currentIndexIndex + 2] = currentCharacterVertex + 2;
                    indices[currentIndexIndex + 3] = previousCharacterVertex + 1;
                    indices[currentIndexIndex + 4] = currentCharacterVertex + 2;
                    indices[currentIndexIndex + 5] = currentCharacterVertex + 0;
                    indices[currentIndexIndex + 6] = previousCharacterVertex + 3;
                    indices[currentIndexIndex + 7] = previousCharacterVertex + 5;
                    indices[currentIndexIndex + 8] = currentCharacterVertex + 4;
                    indices[currentIndexIndex + 9] = previousCharacterVertex + 3;
                    indices[currentIndexIndex + 10] = currentCharacterVertex + 4;
                    indices[currentIndexIndex + 11] = currentCharacterVertex + 2;
                    indices[currentIndexIndex + 12] = previousCharacterVertex + 5;
                    indices[currentIndexIndex + 13] = previousCharacterVertex + 7;
                    indices[currentIndexIndex + 14] = currentCharacterVertex + 6;
                    indices[currentIndexIndex + 15] = previousCharacterVertex + 5;
                    indices[currentIndexIndex + 16] = currentCharacterVertex + 6;
                    indices[currentIndexIndex + 17] = currentCharacterVertex + 4;

                    currentIndexIndex += 18;

                   
                }
            }

            // Maps the bounding box to 0..1: u across the text width, v from bottom to top of the
            // background, flipped for negative values. Example: width 3, half size 1, vertex (1.5,
            // 0) gets (0.5, 0.5).
            for (int i = 0; i < vertices.Length; i++)
            {
                Vector3 position = vertices[i];
                float u2 = (position.x - minHorizontalPosition) / (maxHorizontalPosition - minHorizontalPosition);
                float v2 = (position.y - minVerticalPosition) / (maxVerticalPosition-minVerticalPosition);
                if (value <0)
                {
                    v2 = 1 - v2;
                }

                uv2[i] = new Vector2(u2, v2);
                vertices[i] = vertices[i] + lifeAnimationPositionOffset;
            }



            mesh = new Mesh();
            mesh.vertices = vertices;
            mesh.uv = uv1;
            mesh.uv2 = uv2;
            mesh.SetIndices( indices, MeshTopology.Triangles, 0);

            // The space this number takes in the side-by-side layout.
            width = maxHorizontalPosition;
        }
    }
}
