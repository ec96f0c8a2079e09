/*
 * Draws a flat, textured arrow strip between StartPos and EndPos each frame with Graphics.DrawMesh
 * instead of through the MeshRenderer, which only supplies the materials and shadow flags.
 * Changing a shape or color property marks the mesh dirty, and the next Update moves the current
 * mesh to a fade-out list and builds a fresh one that fades in, so an edit crossfades instead of
 * popping. Visibility reaches the shader on each draw through a property block. Hide fades the
 * current mesh out without rebuilding it, and AutoDeactivateGameObjectAtEndOfAnimation turns the
 * GameObject off once nothing is left visible.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class BattleArrowRenderer : Cyrotor.Unity.Framework.Behaviour
{
	private static string arrowStatusShaderParamName = "_Status";
	/// <summary>
	/// Resolved once from arrowStatusShaderParamName in the first Awake and shared by every
	/// instance; -1 means it has not been looked up yet.
	/// </summary>
	private static int arrowStatusShaderParamId = -1;							
	/// <summary>
	/// Visibility rates per second: a fresh mesh goes from 0 to 1 in 0.2 s, and a fully visible
	/// mesh fades to 0 in 0.5 s at loosePerSecond.
	/// </summary>
	private static float gainPerSecond = 5.0f;
	private static float loosePerSecond = 2.0f;

	public bool Verbose;

	#region Private Members
	/// <summary>
	/// Pixel size of the arrow texture; textureFirstPart and textureSecondPart are pixel columns
	/// along its width that split it into three sections, each mapped onto its own run of vertex
	/// columns.
	/// </summary>
	[SerializeField]
	int textureWidth = 512;
	[SerializeField]
	int textureHeight = 256;
	[SerializeField]
	int textureFirstPart = 100;
	[SerializeField]
	int textureSecondPart = 200;
	/// <summary>
	/// Number of vertex columns along the arrow, each holding three vertices across the width;
	/// Awake raises it to at least 4.
	/// </summary>
	[SerializeField]
	int vertexCount = 10;
	[SerializeField]
	float width = 1f;
	[SerializeField]
	Color startColor = Color.white;
	[SerializeField]
	Color endColor = Color.white;
	[SerializeField]
	bool hide = false;
	[SerializeField]
	float startDistanceToRemove = 0.0f;
	[SerializeField]
	float endDistanceToRemove = 0.0f;
	[SerializeField]
	Vector3 startPos = Vector3.zero;
	[SerializeField]
	Vector3 endPos = Vector3.zero;
	[SerializeField]
	float heightProportion;
	/// <summary>
	/// Last vertex columns of the first and second texture sections. Each section divides by its
	/// own vertex span, so these are expected to satisfy 0 &lt; firstPartVertexIndex &lt;
	/// secondPartVertexIndex &lt; vertexCount - 1.
	/// </summary>
	[SerializeField]
	int firstPartVertexIndex;
	[SerializeField]
	int secondPartVertexIndex;
	/// <summary>
	/// When true, positions are drawn as world coordinates with an identity matrix; otherwise they
	/// are relative to this transform.
	/// </summary>
	[SerializeField]
	bool useWorldSpace = false;

	/// <summary>
	/// Starts true so the first Update builds a mesh.
	/// </summary>
	private bool dirty = true;
	

	private MeshRenderer meshRenderer;
	private Mesh currentMesh = null;
	/// <summary>
	/// Shader visibility of currentMesh, kept within 0..1.
	/// </summary>
	private float currentMeshVisibility = 0.0f;
	/// <summary>
	/// Retired meshes paired with their remaining visibility; Update lowers each value and destroys
	/// the mesh once it drops below zero.
	/// </summary>
	private List<KeyValuePair<Mesh ,float>> previousMeshes;	
	private MaterialPropertyBlock materialPropertyBlock;

	private bool autoDeactivateGameObjectAtEndOfAnimation = false;
	#endregion
	
	#region Public Properties

	public float Width
	{
		get { return width; }
		set
		{
			// Only an actual change marks the mesh dirty, so assigning the same value every frame
			// does not trigger a rebuild and crossfade.
			if (width != value) {
				width = value;
				dirty = true;
			}
		}
	}

	public Color StartColor
	{
		get { return startColor; }
		set
		{
			if (startColor != value) {
				startColor = value;
				dirty = true;
			}
		}
	}

	public Color EndColor
	{
		get { return endColor; }
		set
		{
			if (endColor != value) {
				endColor = value;
				dirty = true;
			}
		}
	}

	public Vector3 StartPos
	{
		get { return startPos ; }
		set	{
			if (startPos != value) {
				startPos = value;
				dirty = true;
			}
		}
	}

	public Vector3 EndPos
	{
		get { return endPos ; }
		set {
			if (endPos != value) {
				endPos = value;
				dirty = true;
			}
		}
	}

	public float HeightProportion
	{
		get { return heightProportion ; }
		set	{
			if (heightProportion != value) {
				heightProportion = value;
				dirty = true;
			}
		}
	}

	public bool Hide
	{
		get { return hide ; }
		set	{
			// Unlike the shape setters this does not set dirty: hiding fades the existing mesh out
			// instead of replacing it.
			if (hide != value) {
				hide = value;
			}
		}
	}

	public bool AutoDeactivateGameObjectAtEndOfAnimation {
		get { return autoDeactivateGameObjectAtEndOfAnimation; }
		set { 
			if (autoDeactivateGameObjectAtEndOfAnimation != value) {
				autoDeactivateGameObjectAtEndOfAnimation = value;
				// Checked at once, so turning the flag on while nothing is visible deactivates the
				// object without waiting for Update.
				AutoDeactivateGameObjectIFN();
			}
		}
	}
	#endregion

	#region Public Methods
	/// <summary>
	/// Destroys the current mesh and every mesh still fading out; a later Update builds a new mesh
	/// unless Hide is set.
	/// </summary>
	public void Dispose () {
		DestroyMesh();
	}
	#endregion

	protected void Update() {
		float deltaTime = Time.deltaTime;


		#region Add a new mesh for the arrow without transition if the construction parameters have been modified, 
		// A changed shape retires the current mesh with its present visibility, so it fades out
		// from where it was while its replacement fades in from zero.
		if (dirty) {
			if (dirty && currentMesh != null) {
				previousMeshes.Add( new KeyValuePair<Mesh, float>(currentMesh, currentMeshVisibility));
				// currentMesh will be reinitialized and potentially recreated  after the loop on meshes
				currentMesh = null;
			}
		}
		// Also runs on the first frame and after Dispose. While hidden no mesh is built; one is
		// built once Hide is cleared.
		if (currentMesh == null && !Hide) {
			currentMeshVisibility = 0.0f;
			currentMesh = CreateEmptyMesh();
			UpdateMesh(currentMesh);
		}
		// Cleared even when Hide skipped the build, because the next build reads the latest
		// property values anyway.
		dirty = false;

		#endregion
		#region Displays the meshes
		Matrix4x4 matrix = useWorldSpace ? Matrix4x4.identity: transform.localToWorldMatrix;
		
		// Fade out of previous meshes
		for ( int i = 0; i < previousMeshes.Count ; ) {
			KeyValuePair<Mesh, float> pair = previousMeshes[i];
			// Example: a retired mesh at 0.3 with deltaTime 0.1 drops to 0.1 and is still drawn;
			// the next such frame takes it below zero and it is destroyed.
			KeyValuePair<Mesh, float> newPair = new KeyValuePair<Mesh, float>(pair.Key, pair.Value - loosePerSecond * deltaTime);
			if (newPair.Value < 0f) {
				DestroyImmediate(pair.Key, true);
				// The index is not advanced after a removal because the next entry shifts into
				// slot i.
				previousMeshes.RemoveAt(i);
			}
			else {
				previousMeshes[i] = newPair;
				DrawOneMesh( newPair.Key, matrix, newPair.Value );
				i++;
			}
		}
		
		// Display of the current mesh
		if (currentMesh != null) {
			if (Hide) {
				// Fades at loosePerSecond while hidden and rises at gainPerSecond otherwise; Max
				// clamps to exactly 0, which AutoDeactivateGameObjectIFN tests for.
				currentMeshVisibility = System.Math.Max(0f, currentMeshVisibility - deltaTime * loosePerSecond);
			}
			else {
				currentMeshVisibility = System.Math.Min(1f, currentMeshVisibility + deltaTime * gainPerSecond);
			}
			// A fully faded mesh is kept rather than destroyed, so unhiding fades it back in
			// without a rebuild.
			if (currentMeshVisibility > 0f) {
				DrawOneMesh( currentMesh, matrix, currentMeshVisibility );
			}
		}
		#endregion Displays the meshes
		AutoDeactivateGameObjectIFN();
	}

	protected override void Awake()
	{
		base.Awake();
		
		// We need at least 2 more vertices in addition to the origin and the end
		if (vertexCount < 4) {
			vertexCount = 4;
		}

		meshRenderer = GetComponent<MeshRenderer>();
		previousMeshes = new List<KeyValuePair<Mesh, float>>();
		materialPropertyBlock = new MaterialPropertyBlock();

		if (arrowStatusShaderParamId == -1) {
			arrowStatusShaderParamId = Shader.PropertyToID(arrowStatusShaderParamName);
		}
	}

	protected override IEnumerator Start()
	{
		yield return base.Start();
	}

	#region Private Functions
	/// <summary>
	/// Submits the mesh once per shared material of the MeshRenderer, all on submesh 0 and layer 0,
	/// with a null camera so it renders in every camera; the visibility goes in the x component of
	/// the status vector.
	/// </summary>
	private void DrawOneMesh(Mesh mesh, Matrix4x4 matrix, float visibilityStatus ) {
		// One property block is reused for every draw, so it is cleared before this mesh's
		// visibility is set.
		materialPropertyBlock.Clear();
		materialPropertyBlock.AddVector(arrowStatusShaderParamId, new Vector4(visibilityStatus, 0.0f, 0.0f, 0.0f));

		for(int i = 0 ; i < meshRenderer.sharedMaterials.Length ; i++) {
			Graphics.DrawMesh(mesh, matrix, meshRenderer.sharedMaterials[i], 0, /*camera*/null , /*layer*/0, materialPropertyBlock, meshRenderer.castShadows, meshRenderer.receiveShadows);
		}
	}

	/// <summary>
	/// Builds the fixed topology and UV layout; positions, normals and colors are zero or white
	/// placeholders that UpdateMesh fills in.
	/// </summary>
	private Mesh CreateEmptyMesh() {
		Mesh mesh = new Mesh();

		// Three vertices per column: left edge, center and right edge, at offsets 0, 1 and 2
		// within the column.
		Vector3[] vertices = new Vector3[vertexCount * 3];
		Vector3[] normals = new Vector3[vertices.Length];
		Vector2[] mappingUV = new Vector2[vertices.Length];
		Color[] colors = new Color[vertices.Length];
		// Each of the vertexCount - 1 gaps between columns gets four triangles, which is 12
		// indices.
		int[] indices = new int[12 * (vertexCount - 1)];

		Vector3 initialNormal = new Vector3(0, 0, 0);

		for (int i = 0; i < vertices.Length; i++) {
			vertices[i] = Vector3.zero;
			normals[i] = initialNormal;
			colors[i] = Color.white;
		}

		// Section boundaries as U coordinates. Example: 100 and 200 over a 512-pixel width give
		// about 0.195 and 0.391.
		float firstPart = ((float)textureFirstPart) / ((float)textureWidth);
		float secondPart = ((float)textureSecondPart) / ((float)textureWidth);
		for (int i = 0; i < vertexCount; i++)
		{
			float u;

			// U rises linearly from 0 to firstPart over columns 0..firstPartVertexIndex, then to
			// secondPart, then to 1 at the last column.
			if (i <= firstPartVertexIndex) {
				float s = ((float)i / (float)firstPartVertexIndex);
				u = s * firstPart;
			}
			else if ( i <= secondPartVertexIndex) {
				float s = ((float)(i-firstPartVertexIndex)/(float)(secondPartVertexIndex-firstPartVertexIndex));
				u = firstPart * (1f-s) + secondPart * s;
			}
			else {
				float s = ((float)(i-secondPartVertexIndex) / (float)(vertexCount - 1 - secondPartVertexIndex));
				u = secondPart * (1f-s) + s;
			}
			mappingUV[i * 3] = new Vector2(u, 0f);
			// V runs 0, 0.5, 1 across the three vertices of a column.
			mappingUV[i * 3 + 1] = new Vector2(u, 0.5f);
			mappingUV[i * 3 + 2] = new Vector2(u, 1f);
		}

		for (int i = 0; i < vertexCount-1; i++)
		{
			int startIndices = i * 2 * 6;
			int startVertex = i * 3;
			// Left half of the gap: triangles (0,3,4) and (0,4,1), where column i+1 starts three
			// vertices later.
			indices[ startIndices + 0] = startVertex + 0;
			indices[ startIndices + 1] = startVertex + 3;
			indices[ startIndices + 2] = startVertex + 4;
			indices[ startIndices + 3] = startVertex + 0;
			indices[ startIndices + 4] = startVertex + 4;
			indices[ startIndices + 5] = startVertex + 1;

			// Right half of the gap: triangles (1,4,2) and (2,4,5).
			indices[ startIndices + 6] = startVertex + 1;
			indices[ startIndices + 7] = startVertex + 4;
			indices[ startIndices + 8] = startVertex + 2;
			indices[ startIndices + 9] = startVertex + 2;
			indices[ startIndices + 10] = startVertex + 4;			
			indices[ startIndices + 11] = startVertex + 5;
		}

		mesh.vertices = vertices;
		mesh.normals = normals;
		mesh.uv = mappingUV;
		mesh.colors = colors;
		mesh.SetIndices(indices, MeshTopology.Triangles, 0);
		return mesh;
	}

	/// <summary>
	/// Deactivates only when the flag is set, the current mesh is absent or hidden and fully faded,
	/// and no retired mesh is still fading.
	/// </summary>
	private void AutoDeactivateGameObjectIFN() {
		if (autoDeactivateGameObjectAtEndOfAnimation) {
			if (currentMesh == null || (Hide && currentMeshVisibility == 0)) {
				if (previousMeshes.Count == 0) {
					gameObject.SetActive(false);
				}
			}
		}
	}

	private void DestroyMesh() {
		if (currentMesh != null) {
			// Passing true to DestroyImmediate also allows asset meshes to be destroyed.
			DestroyImmediate(currentMesh, true);
			currentMesh = null;
		}
		for (int i = 0; i < previousMeshes.Count; i++) {
			DestroyImmediate(previousMeshes[i].Key, true);
		}
		previousMeshes.Clear();
	}

	/// <summary>
	/// Trims startDistanceToRemove and endDistanceToRemove off the segment along its direction and
	/// derives the arch height from the trimmed length. Example: from (0,0,0) to (10,0,0) with
	/// removals 1 and 2 and heightProportion 0.2 gives (1,0,0) to (8,0,0), length 7, height 1.4.
	/// </summary>
	private void UpdateMesh(Mesh mesh)
	{
		Vector3 _dir = (EndPos - StartPos);
		if (_dir.sqrMagnitude > 0f) {
			_dir = _dir.normalized;
		}

		Vector3 _srcPos = startPos;
		Vector3 _dstPos = endPos;

		_srcPos += _dir * startDistanceToRemove;
		_dstPos -= _dir * endDistanceToRemove;

		float _distance = (_dstPos - _srcPos).magnitude;

		// A zero length becomes 1 so the height still scales with heightProportion.
		if (_distance == 0f) {
			_distance = 1f;
		}
		float _height = _distance * heightProportion;

		UpdateMesh(mesh, _srcPos, _dstPos, StartColor, EndColor, width, _height);
	}

	/// <summary>
	/// Places each column at a fraction t of the way from start to end and blends the colors by the
	/// same t. The t is piecewise, so the first and last texture sections keep a fixed length set
	/// by the width instead of stretching with the distance.
	/// </summary>
	private void UpdateMesh(Mesh mesh, Vector3 startPosToUse, Vector3 endPosToUse, Color startColorToUse, Color endColorToUse, float widthToUse, float heightToUse)
	{
		Vector3[] vertices = mesh.vertices;
		Color[] colors = mesh.colors;
		Vector3[] normals = mesh.normals;

		Vector3 dir = endPosToUse - startPosToUse;
		if (dir.sqrMagnitude > 0f) {
			dir = dir.normalized;
		}

		float totalDistance = ( endPosToUse - startPosToUse).magnitude;

		if (totalDistance == 0f) {
			totalDistance = 1f;
		}

		// Physical lengths of the end sections, which keep the texture's pixel aspect. Example:
		// width 1, textureFirstPart 100 and textureHeight 256 give 0.39; with textureSecondPart
		// 200 and textureWidth 512 the other end is 312/256, about 1.22.
		float widthOneExtremity = widthToUse * textureFirstPart / textureHeight;
		float widthOtherExtremity = widthToUse * (textureWidth - textureSecondPart) / (textureHeight);

		// Horizontal perpendicular in the XZ plane; for a vertical or zero direction it normalizes
		// to zero, and the three vertices of each column then coincide.
		Vector3 perpDir = new Vector3(-dir.z, 0f, dir.x).normalized;

		for (int i = 0; i < vertexCount; i++) {

			float distanceRatioToExtremity;

			if (i <= firstPartVertexIndex) {
				float s = (float)i / firstPartVertexIndex;
				distanceRatioToExtremity = (widthOneExtremity * s) / totalDistance;
			}
			else if ( i <= secondPartVertexIndex) {
				float s = ((float)(i - firstPartVertexIndex) / (float)(secondPartVertexIndex  - firstPartVertexIndex));
				// The middle section spans from widthOneExtremity to totalDistance -
				// widthOtherExtremity, so only this section stretches as the distance changes.
				distanceRatioToExtremity = ((widthOneExtremity * (1f - s) + s * (totalDistance - widthOtherExtremity)))/totalDistance;
			}
			else {
				float s = ((float)(i - secondPartVertexIndex) / (float)(vertexCount - secondPartVertexIndex - 1));
				distanceRatioToExtremity = (((totalDistance - widthOtherExtremity) * (1f - s) + s * totalDistance))/totalDistance;
			}

			Color color =  startColorToUse * (1f - distanceRatioToExtremity) + endColorToUse * distanceRatioToExtremity;

			Vector3 vertexPos = startPosToUse * (1f - distanceRatioToExtremity) + distanceRatioToExtremity * endPosToUse;
			// Parabola 4h(t - t²): zero at both ends and h at t = 0.5. It is stored in the
			// normals, not added to the positions.
			Vector3 heightVector = new Vector3(0, 4 * heightToUse * (distanceRatioToExtremity - distanceRatioToExtremity*distanceRatioToExtremity), 0);

			vertices[i * 3 + 0] = vertexPos - 0.5f * width * perpDir;
			vertices[i * 3 + 1] = vertexPos;
			vertices[i * 3 + 2] = vertexPos + 0.5f * width * perpDir;

			normals[i * 3 + 0] = heightVector;
			normals[i * 3 + 1] = heightVector;
			normals[i * 3 + 2] = heightVector;

			colors[i * 3 + 0] = color;
			colors[i * 3 + 1] = color;
			colors[i * 3 + 2] = color;
		}


		// Calcul des min et max
		Vector3 posMin = vertices[0];
		Vector3 posMax = vertices[0];
		for (int i = 1; i < vertices.Length; i++) {
			posMin.x = Math.Min(posMin.x, vertices[i].x);
			posMin.y = Math.Min(posMin.y, vertices[i].y);
			posMin.z = Math.Min(posMin.z, vertices[i].z);

			posMax.x = Math.Max(posMax.x, vertices[i].x);
			posMax.y = Math.Max(posMax.y, vertices[i].y);
			posMax.z = Math.Max(posMax.z, vertices[i].z);
		}

		mesh.vertices = vertices;
		mesh.colors = colors;
		mesh.normals = normals;
		// Bounds are centered between the min and max corners of the vertex positions.
		mesh.bounds = new Bounds((posMin + posMax) * 0.5f, posMax - posMin);
	}


	#endregion
}
