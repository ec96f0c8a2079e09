/*
 * Builds a decal mesh from terrain geometry. It turns the projector's position, axes and scale
 * into six clipping planes and an XZ bounding box in the mesh transform's local space. It then
 * gathers ground triangles that pass a slope test, clips each against the planes, and appends the
 * survivors as fan-triangulated vertices to shared list caches. InternalDecal sets up the planes
 * and matrices first, runs DecalSingle for every mesh, then copies the caches into one
 * UnityEngine.Mesh and empties them. Polygons come from a reusable pool that is reset after each
 * mesh, so clipped data must be copied before that reset.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Holds all working state between calls, so one instance serves one decal build at a time; every
/// list cache is emptied at the end of InternalDecal.
/// </summary>
public class HxDecalManager
{

    public enum DecalMode { MeshCollider, MeshFilter }
    public DecalMode Mode;

    /// <summary>
    /// Each plane stores its normal in xyz and an offset in w; a point p counts as inside when
    /// Dot(p, xyz) + w is zero or more.
    /// </summary>
    private Vector4[] planes; // must to initialize with 6 Vector4, for the frustrum planes.
    private Vector3 decalNormal; // normalized vector, not in localspace.
    private Vector3 decalBinormal; // normalized vector, not in localspace.
    private Vector3 decalCenter; // position in localspace.
    private Vector3 decalTangent; // normalized vector, not in localspace.
    private Vector3 decalSize; // = scale in localspace (scale.x == 1 means x could be from -0.5 to 0.5).


    // polygon Object Pool.
    private PolygonPool polygonPool;


    // pre-created List/Array caches for speed.
    private List<Polygon> polygonListCache;
    /// <summary>
    /// Holds polygons that came through all six planes; it may hold pool polygons created during
    /// clipping rather than the originals.
    /// </summary>
    private List<Polygon> clippedPolygonListCache;
    /// <summary>
    /// Filled anew by each plane clip with one inside/outside flag per polygon vertex.
    /// </summary>
    private bool[] negativesCache;

    /// <summary>
    /// These caches gather output from every DecalSingle call in one InternalDecal run; indices are
    /// absolute offsets into verticesCache.
    /// </summary>
    private List<int> indicesCache;
    private List<Vector3> verticesCache;
    private List<Vector3> normalsCache;
    private List<Vector2> uvsCache;
    private List<Vector4> tangentsCache;
    private List<Color> colorCache;

    /// <summary>
    /// In degrees; DecalSingle compares against its cosine, so 50 gives about 0.643.
    /// </summary>
    public float MaximumAngle = 50.0f;
    // Tiling/Offset for the UVs.
    [HideInInspector]
    public Vector2 UVTiling = Vector2.one;
    [HideInInspector]
    public Vector2 UVOffset = Vector2.zero;

    /// <summary>
    /// Axis-aligned corners of the projector box in the mesh transform's local space; only their X
    /// and Z parts are used for overlap tests.
    /// </summary>
    private Mivetro.Geometry.Vector3 bboxMin = Mivetro.Geometry.Vector3.Zero;
    private Mivetro.Geometry.Vector3 bboxMax = Mivetro.Geometry.Vector3.Zero;


    public HxDecalManager()
    {
        planes = new Vector4[6];

        polygonPool = new PolygonPool();

        polygonListCache = new List<Polygon>();
        clippedPolygonListCache = new List<Polygon>();
        negativesCache = new bool[10]; // for 9 sided polygon (Triangle + so much as 6 planes can slice it)

        indicesCache = new List<int>();
        verticesCache = new List<Vector3>();
        normalsCache = new List<Vector3>();
        uvsCache = new List<Vector2>();
        tangentsCache = new List<Vector4>();
        colorCache = new List<Color>();
    }

    /// <summary>
    /// Same as the coloured overload with addColor false, so no colour array is written.
    /// </summary>
    public Mesh Decal(List<Mivetro.Geometry.Mesh> meshes, Mivetro.Geometry.Vector3 meshOffset, Transform meshTransform, Transform projectorTransform)
    {
        return (InternalDecal(meshes, meshOffset, meshTransform, projectorTransform, false, Color.black));
    }

    /// <summary>
    /// When addColor is true, every output vertex gets the same colour.
    /// </summary>
    public Mesh Decal(List<Mivetro.Geometry.Mesh> meshes, Mivetro.Geometry.Vector3 meshOffset, Transform meshTransform, Transform projectorTransform, bool addColor, Color color)
    {
        return (InternalDecal(meshes, meshOffset, meshTransform, projectorTransform, addColor, color));
    }

    /// <summary>
    /// Returns null when either transform is null, when the list is null or empty, or when no
    /// triangle survives selection and clipping.
    /// </summary>
    private Mesh InternalDecal(List<Mivetro.Geometry.Mesh> meshes, Mivetro.Geometry.Vector3 meshOffset, Transform meshTransform, Transform projectorTransform, bool addColor, Color color)
    {
        if (projectorTransform == null)
        {
            return null;
        }
        if (meshTransform == null)
        {
            return null;
        }
        if (meshes == null || meshes.Count == 0)
        {
            return null;
        }
        // Must run before DecalSingle, which reads the planes, bbox and decal axes it writes.
        CalculatePlanes(meshTransform, projectorTransform);


        // Maps mesh-local positions through world space into the projector's local space, so the
        // result mesh lines up when placed under the projector transform.
        Matrix4x4 positionTransformMatrix = projectorTransform.worldToLocalMatrix * meshTransform.localToWorldMatrix; // for post projection.
        // Rotation only, with no translation or scale, so normals and tangents keep their length
        // while turning into projector space.
        Matrix4x4 normalAndTangentTransformMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(projectorTransform.rotation) * meshTransform.rotation, Vector3.one);


        // Every mesh appends to the same caches, so the output is one combined mesh.
        for (int i = 0; i < meshes.Count; i++)
        {
            DecalSingle(meshes[i], meshOffset, positionTransformMatrix, normalAndTangentTransformMatrix);
        }

        Mesh finalmesh = null;
        // An empty index list means nothing was clipped in, and finalmesh stays null.
        if (indicesCache.Count > 0)
        {
            finalmesh = new Mesh();
            finalmesh.vertices = verticesCache.ToArray();
            finalmesh.normals = normalsCache.ToArray();
            finalmesh.uv = uvsCache.ToArray();
            finalmesh.tangents = tangentsCache.ToArray();
            finalmesh.triangles = indicesCache.ToArray();
            if (addColor)
            {
                // One colour per vertex, so the colour array matches the vertex array in length.
                for (int i = 0; i < verticesCache.Count; i++)
                {
                    colorCache.Add(color);
                }
                finalmesh.colors = colorCache.ToArray();
            }
        }

        // clear list caches for decal single.
        indicesCache.Clear();
        // Cleared after copying, because ToArray has already produced the mesh's own arrays and
        // the next call must start empty.
        verticesCache.Clear();
        normalsCache.Clear();
        uvsCache.Clear();
        tangentsCache.Clear();
        colorCache.Clear();

        return finalmesh;
    }

    /// <summary>
    /// transform is the mesh transform; all values it writes are in that transform's local space.
    /// InverseTransformDirection ignores scale, so the three axes stay unit length.
    /// </summary>
    private void CalculatePlanes(Transform transform, Transform projectorTransform)
    {
        // calculate local projector values.
        decalNormal = transform.InverseTransformDirection(projectorTransform.forward);
        decalCenter = transform.InverseTransformPoint(projectorTransform.position);
        decalTangent = transform.InverseTransformDirection(projectorTransform.right);
        decalBinormal = transform.InverseTransformDirection(projectorTransform.up);
        // Per-axis ratio of the two lossy scales; a projector scale of (4,1,2) over a mesh scale
        // of (2,1,1) gives (2,1,2).
        decalSize = new Vector3((projectorTransform.lossyScale.x / transform.lossyScale.x), (projectorTransform.lossyScale.y / transform.lossyScale.y), (projectorTransform.lossyScale.z / transform.lossyScale.z));

        // Keeps points with Dot(p - center, binormal) at most half the Y size; with center at
        // origin and size 2, a point at 1.5 gives -1.5 + 1 = -0.5 and is outside. The next plane
        // keeps at least minus half the size.
        Vector4 positiveSizeY = new Vector4(-decalBinormal.x, -decalBinormal.y, -decalBinormal.z, decalSize.y * 0.5f + Vector3.Dot(decalCenter, decalBinormal));
        Vector4 negativeSizeY = new Vector4(decalBinormal.x, decalBinormal.y, decalBinormal.z, decalSize.y * 0.5f - Vector3.Dot(decalCenter, decalBinormal));

        Vector4 positiveSizeX = new Vector4(-decalTangent.x, -decalTangent.y, -decalTangent.z, decalSize.x * 0.5f + Vector3.Dot(decalCenter, decalTangent));
        Vector4 negativeSizeX = new Vector4(decalTangent.x, decalTangent.y, decalTangent.z, decalSize.x * 0.5f - Vector3.Dot(decalCenter, decalTangent));

        // planes[4] keeps points no further than half the Z size behind the center along
        // decalNormal; planes[5] keeps points no further than half of it in front.
        Vector4 positiveSizeZ = new Vector4(decalNormal.x, decalNormal.y, decalNormal.z, decalSize.z * 0.5f - Vector3.Dot(decalCenter, decalNormal));
        Vector4 negativeSizeZ = new Vector4(-decalNormal.x, -decalNormal.y, -decalNormal.z, decalSize.z * 0.5f + Vector3.Dot(decalCenter, decalNormal));

        // calculate bbox min max for grid searches.
        Vector3 staticBottomLeft = (-0.5f) * (decalTangent * decalSize.x + decalBinormal * decalSize.y + decalNormal * decalSize.z);
        Vector3 bottomLeftMin = staticBottomLeft;
        Vector3 bottomLeftMax = bottomLeftMin;
        // With positive sizes each loop visits only 0 and the full size, so the eight corners of
        // the rotated box are folded into the min/max.
        for (float x = 0.0f; x <= decalSize.x; x += decalSize.x)
        {
            for (float y = 0.0f; y <= decalSize.y; y += decalSize.y)
            {
                for (float z = 0.0f; z <= decalSize.z; z += decalSize.z)
                {
                    Vector3 point = staticBottomLeft + x * decalTangent + y * decalBinormal + z * decalNormal;
                    bottomLeftMin = Vector3.Min(bottomLeftMin, point);
                    bottomLeftMax = Vector3.Max(bottomLeftMax, point);
                }
            }
        }
        // Corners were built around the origin and are moved to the decal center here.
        bottomLeftMin += decalCenter;
        bottomLeftMax += decalCenter;

        bboxMin = new Mivetro.Geometry.Vector3(bottomLeftMin.x, bottomLeftMin.y, bottomLeftMin.z);
        bboxMax = new Mivetro.Geometry.Vector3(bottomLeftMax.x, bottomLeftMax.y, bottomLeftMax.z);

        // 6 frustum planes.
        planes[0] = positiveSizeY;
        planes[1] = negativeSizeY;
        planes[2] = positiveSizeX;
        planes[3] = negativeSizeX;
        planes[4] = positiveSizeZ;
        planes[5] = negativeSizeZ;
    }

    /// <summary>
    /// Runs every polygon through all six planes in order and stops at the first plane that removes
    /// it entirely; returns the vertex total of the survivors.
    /// </summary>
    private int ClipMesh(List<Polygon> polygons, List<Polygon> clippedPolygons)
    {
        int clippedVertexCount = 0;
        // Start Polygon check/clamp
        bool[] negatives = negativesCache;

        for (int i = 0; i < polygons.Count; i++)
        {
            Polygon polygon = polygons[i];

            for (int j = 0; j < planes.Length; j++)
            {
                // May swap polygon for a new pool polygon or set it to null; the earlier polygon
                // stays in the pool until it is cleared.
                Polygon.ClipPolygonAgainstPlane(ref polygon, planes[j], negatives, polygonPool);
                if (polygon == null)
                {
                    break;
                }
            }
            if (polygon != null)
            {
                clippedPolygons.Add(polygon);
                clippedVertexCount += polygon.NumberOfVertices;
            }
        }
        return clippedVertexCount;
    }

    /// <summary>
    /// Converts clipped polygons into mesh data. UVs are measured from the untransformed local
    /// positions, while positions, normals and tangents go into projector space.
    /// </summary>
    private void FillMeshCache(List<Polygon> clippedPolygons, Matrix4x4 positionTransformMatrix, Matrix4x4 normalAndTangentTransformMatrix)
    {
        float inverseScaleX = 1.0f / decalSize.x;
        float inverseScaleY = 1.0f / decalSize.z;

        float angle = 0.0f;
        // With angle at 0, cos is 1 and sin is 0, so the rotation below leaves u and v unchanged
        // apart from the 0.5 shift.
        float angleCos = Mathf.Cos(angle * Mathf.Deg2Rad);
        float angleSin = Mathf.Sin(angle * Mathf.Deg2Rad);
        // Copy polygons to mesh with indices.
        int count = verticesCache.Count;
        for (int i = 0; i < clippedPolygons.Count; i++)
        {
            Polygon tempPoly = clippedPolygons[i];
            int startCount = count;
            for (int j = 0; j < tempPoly.NumberOfVertices; j++)
            {
                // Tangent w passes through untouched; only its xyz direction is rotated.
                verticesCache.Add(positionTransformMatrix.MultiplyPoint(tempPoly.Vertices[j]));
                normalsCache.Add(normalAndTangentTransformMatrix.MultiplyVector(tempPoly.Normals[j]));
                Vector4 tangent = tempPoly.Tangents[j];

                Vector3 tangentXyz = new Vector3(tangent.x, tangent.y, tangent.z);
                Vector3 transformTangetn = normalAndTangentTransformMatrix.MultiplyVector(tangentXyz);
                tangentsCache.Add(new Vector4(transformTangetn.x, transformTangetn.y, transformTangetn.z, tangent.w));

                Vector3 pointDelta = (tempPoly.Vertices[j] - decalCenter);
                // u is the distance along decalTangent over the X size, and v is the distance
                // along decalNormal over the Z size. For example, 0.25 with a size of 1 gives 0.75
                // after the shift, then 1.6 after a tiling of 2 and an offset of 0.1.
                float u = Vector3.Dot(pointDelta, decalTangent) * inverseScaleX;
                float v = Vector3.Dot(pointDelta, decalNormal) * inverseScaleY;
                float uTemp = u * angleCos - v * angleSin + 0.5f;
                float vTemp = u * angleSin + v * angleCos + 0.5f;
                uTemp *= UVTiling.x;
                vTemp *= UVTiling.y;
                uTemp += UVOffset.x;
                vTemp += UVOffset.y;
                uvsCache.Add(new Vector2(uTemp, vTemp));

                // Fan triangulation around the first vertex: a five-vertex polygon starting at 10
                // yields (10,11,12), (10,12,13) and (10,13,14), so n vertices give n - 2
                // triangles.
                if (j < tempPoly.NumberOfVertices - 2)
                {
                    indicesCache.Add(startCount);
                    indicesCache.Add(count + 1);
                    indicesCache.Add(count + 2);
                }
                count++;
            }
        }
    }

    /// <summary>
    /// Adds one mesh's decal geometry to the caches. Meshes that are not terrain, or whose XZ box
    /// misses the decal box, add nothing.
    /// </summary>
    private void DecalSingle(Mivetro.Geometry.Mesh mesh, Mivetro.Geometry.Vector3 meshOffset, Matrix4x4 matrixTransform, Matrix4x4 normalTangeantTransform)
    {
        if (mesh.MeshType != Mivetro.Geometry.WorldMeshes.EncodingValues.MeshTypeTerrain)
        {
            return;
        }

        Mivetro.Geometry.Vector3 decalBinormal = new Mivetro.Geometry.Vector3(this.decalBinormal.x, this.decalBinormal.y, this.decalBinormal.z);
        Mivetro.Geometry.Vector3 decalTangent = new Mivetro.Geometry.Vector3(this.decalTangent.x, this.decalTangent.y, this.decalTangent.z);
        Mivetro.Geometry.Vector3 decalTangentNormalized = Mivetro.Geometry.Vector3.Normalize(decalTangent);

        // meshOffset is added to every raw vertex, so the coarse box tests shift mesh and subpart
        // boxes by its XZ part too.
        Mivetro.Geometry.Vector2 meshHelperOffset = meshOffset.XZ();
        Mivetro.Geometry.Vector2 decalMin = this.bboxMin.XZ();
        Mivetro.Geometry.Vector2 decalMax = this.bboxMax.XZ();

        Mivetro.Geometry.Vector2 meshMin = mesh.BBoxMin.XZ() + meshHelperOffset;
        Mivetro.Geometry.Vector2 meshMax = mesh.BBoxMax.XZ() + meshHelperOffset;

        // Coarse rejection on the whole mesh's XZ box before any submesh or triangle is visited.
        if (!Mivetro.Geometry.Vector2.BBoxTouch(meshMin, meshMax, decalMin, decalMax))
        {
            return;
        }

        List<Polygon> polygonList = this.polygonListCache;

        float maximalAngleCos = Mathf.Cos(this.MaximumAngle * Mathf.Deg2Rad);

        Mivetro.Geometry.Vector3[] rawVertices = mesh.Vertices;
        Mivetro.Geometry.Vector3[] rawNormals = mesh.Normals;


        for (int subMeshIdx = 0; subMeshIdx < mesh.SubMeshes.Length; subMeshIdx++)
        {
            Mivetro.Geometry.Mesh.SubMesh subMesh = mesh.SubMeshes[subMeshIdx];

            // Only submeshes whose PickMask shares a bit with PickMaskGround are searched.
            if ((subMesh.PickMask & Mivetro.Geometry.WorldMeshes.EncodingValues.PickMaskGround) == 0)
            {
                continue; // 0 = submesh without collision mask, so we ignore it!
            }

            // SubPartTriangleIndices holds boundaries, so subpart k covers triangles from entry k
            // up to entry k + 1; SubPartBBox keeps its min at 2k and its max at 2k + 1.
            for (int subPartIndex = 0; subPartIndex + 1 < subMesh.SubPartTriangleIndices.Length; subPartIndex++)
            {
                Mivetro.Geometry.Vector2 subMeshMin = subMesh.SubPartBBox[subPartIndex * 2].XZ() + meshHelperOffset;
                Mivetro.Geometry.Vector2 subMeshMax = subMesh.SubPartBBox[subPartIndex * 2 + 1].XZ() + meshHelperOffset;

                bool overlap = Mivetro.Geometry.Vector2.BBoxTouch(subMeshMin, subMeshMax, decalMin, decalMax);

                if (!overlap)
                {
                    continue;
                }

                int startIndex = subMesh.SubPartTriangleIndices[subPartIndex];
                int endIndex = subMesh.SubPartTriangleIndices[subPartIndex + 1];

                // Triangle numbers are scaled by three to read each triangle's three entries in
                // Indices.
                for (var triangleIndex = startIndex; triangleIndex < endIndex; triangleIndex++)
                {
                    int baseIndex = triangleIndex * 3;
                    int rawIndex0 = subMesh.Indices[baseIndex + 0];
                    int rawIndex1 = subMesh.Indices[baseIndex + 1];
                    int rawIndex2 = subMesh.Indices[baseIndex + 2];

                    // Offset positions are in the same space as the planes and bbox. Normals are
                    // read without the offset, since they are directions.
                    Mivetro.Geometry.Vector3 point0 = rawVertices[rawIndex0] + meshOffset;
                    Mivetro.Geometry.Vector3 point1 = rawVertices[rawIndex1] + meshOffset;
                    Mivetro.Geometry.Vector3 point2 = rawVertices[rawIndex2] + meshOffset;
                    
                    Mivetro.Geometry.Vector3 pointsMin = Mivetro.Geometry.Vector3.Min(point0, Mivetro.Geometry.Vector3.Min(point1, point2));
                    Mivetro.Geometry.Vector3 pointsMax = Mivetro.Geometry.Vector3.Max(point0, Mivetro.Geometry.Vector3.Max(point1, point2));
                    // Finest XZ test before the slope test and the polygon copy.
                    bool triangleBboxOverlap = Mivetro.Geometry.Vector2.BBoxTouch(pointsMin.XZ(), pointsMax.XZ(), decalMin, decalMax);

                    if (!triangleBboxOverlap)
                    {
                        continue;
                    }

                    Mivetro.Geometry.Vector3 normal0 = rawNormals[rawIndex0];
                    Mivetro.Geometry.Vector3 normal1 = rawNormals[rawIndex1];
                    Mivetro.Geometry.Vector3 normal2 = rawNormals[rawIndex2];


                    // Speed optimization: Get dotproduct <= factor then discard face.
                    float dotProduct = Mivetro.Geometry.Vector3.Dot(normal0, decalBinormal);
                    bool triangleFarawayParallel = dotProduct <= maximalAngleCos;
                    if (triangleFarawayParallel)
                    {
                        continue;
                    }

                    // Get tangent -> check that we don't create new structure/objects!
                    Mivetro.Geometry.Vector3 tangent0 = decalTangentNormalized;
                    Mivetro.Geometry.Vector3 tangent1 = decalTangentNormalized;
                    Mivetro.Geometry.Vector3 tangent2 = decalTangentNormalized;

                    // Add triangle to polygons. // CAUTION!! MOST EXPENSIVE PART!!!
                    Polygon tempPoly = polygonPool.GetOrCreatePolygon();
                    tempPoly.NumberOfVertices = 3;

                    // new hx vectors -> unity vectors because of cast and assignment overload is just shitty and
                    // not good for readability!
                    tempPoly.Vertices[0] = new Vector3(point0.X, point0.Y, point0.Z);
                    tempPoly.Vertices[1] = new Vector3(point1.X, point1.Y, point1.Z);
                    tempPoly.Vertices[2] = new Vector3(point2.X, point2.Y, point2.Z);

                    tempPoly.Normals[0] = new Vector3(normal0.X, normal0.Y, normal0.Z);
                    tempPoly.Normals[1] = new Vector3(normal1.X, normal1.Y, normal1.Z);
                    tempPoly.Normals[2] = new Vector3(normal2.X, normal2.Y, normal2.Z);

                    tempPoly.Tangents[0] = new Vector4(tangent0.X, tangent0.Y, tangent0.Z, -1.0f);
                    tempPoly.Tangents[1] = new Vector4(tangent1.X, tangent1.Y, tangent1.Z, -1.0f);
                    tempPoly.Tangents[2] = new Vector4(tangent2.X, tangent2.Y, tangent2.Z, -1.0f);

                    polygonList.Add(tempPoly);
                    
                }
            }
        }

        // Start Polygon check/clamp
        List<Polygon> clippedPolygons = clippedPolygonListCache;
        // Clipping must finish and FillMeshCache must copy the data before the pool is cleared
        // below, since clipped polygons live in the pool.
        ClipMesh(polygonList, clippedPolygons);
        // Fill mesh cache but also send our transfrom informations to the vertices.
        FillMeshCache(clippedPolygons, matrixTransform, normalTangeantTransform);

        // clear cache for futur start.
        polygonListCache.Clear();
        clippedPolygonListCache.Clear();
        // Resets the pool counter so the next mesh reuses the same Polygon objects.
        polygonPool.Clear();
    }

    // Polygon Object pool.
    private class PolygonPool
    {
        /// <summary>
        /// Polygons before polygonUsedCount are in use; later ones are idle and can be handed out
        /// again.
        /// </summary>
        List<Polygon> polygons;
        int polygonUsedCount;

        public PolygonPool()
        {
            polygons = new List<Polygon>();
            polygonUsedCount = 0;
        }

        public int Count { get { return polygons.Count; } }
        public int PolygonUsedCount { get { return polygonUsedCount; } }
        /// <summary>
        /// Grows the list only when every existing polygon is in use; otherwise it returns the next
        /// idle one after resetting its count.
        /// </summary>
        public Polygon GetOrCreatePolygon()
        {
            if (polygonUsedCount >= polygons.Count)
            {
                polygons.Add(new Polygon());
            }
            Polygon tempPoly = polygons[polygonUsedCount];
            tempPoly.Reset();
            polygonUsedCount++;
            return tempPoly;
        }
        // Clear->Fully clears cache!
        public void Clear()
        {
            // Keeps every Polygon object and only resets the counter, so later requests overwrite
            // earlier polygons.
            polygonUsedCount = 0;
        }
    }


    // Single helper class for polygon to have multiple points.
    private class Polygon
    {
        /// <summary>
        /// Counts every Polygon ever constructed across all pools; PolygonCount returns that total.
        /// </summary>
        static int polygonCount = 0;
        public static int PolygonCount()
        {
            return (polygonCount);
        }

        public int NumberOfVertices;
        public Vector3[] Normals;
        public Vector3[] Vertices;
        public Vector4[] Tangents;

        /// <summary>
        /// Nine slots fit a triangle after six plane clips, since each clip adds at most one
        /// vertex: 3 + 6.
        /// </summary>
        public Polygon()
        {
            NumberOfVertices = 0;
            Vertices = new Vector3[9];
            Normals = new Vector3[9];
            Tangents = new Vector4[9];
            polygonCount++;
        }

        /// <summary>
        /// Returns false and sets polygon to null when every vertex is outside. Returns true with
        /// polygon unchanged when none is outside. Otherwise it replaces polygon with a new pool
        /// polygon holding the inside part.
        /// </summary>
        public static bool ClipPolygonAgainstPlane(ref Polygon polygon, Vector4 plane, bool[] negatives, PolygonPool pool)
        {
            Vector3 normal = new Vector3(plane.x, plane.y, plane.z);

            int negativeCount = 0;
            // negatives must have at least NumberOfVertices slots; the shared cache has 10.
            for (int i = 0; i < polygon.NumberOfVertices; i++)
            {
                // is vertex in slicable section?
                negatives[i] = Vector3.Dot(polygon.Vertices[i], normal) + plane.w < 0.0f;
                if (negatives[i])
                {
                    negativeCount++;
                }
            }

            // A polygon with no vertices also lands here, because 0 equals 0.
            if (negativeCount == polygon.NumberOfVertices)
            { // killall -> poly
                polygon = null;
                return (false);
            }
            if (negativeCount == 0)
            { // Everything intact, nothing to slice.
                return (true);
            }

            // New polygon.
            Polygon newPolygon = pool.GetOrCreatePolygon();
            // Walks each edge from previous to current vertex. An edge that crosses the plane adds
            // its crossing point, and every inside vertex is copied after any crossing on its
            // incoming edge.
            newPolygon.NumberOfVertices = 0;

            for (int i = 0; i < polygon.NumberOfVertices; i++)
            {
                // Wraps so the first vertex pairs with the last, closing the polygon.
                int previa = i == 0 ? polygon.NumberOfVertices - 1 : i - 1; // previous since current

                if (negatives[i])
                {
                    // current is negative but previous is in plane..
                    if (!negatives[previa])
                    {
                        Vector3 point0 = polygon.Vertices[i];
                        Vector3 point1 = polygon.Vertices[previa];
                        Vector3 tempNormal = (point1 - point0).normalized;
                        // Distance along the unit edge from the outside vertex to the plane. An
                        // outside point at signed distance -0.5 on an edge whose direction dots
                        // the normal at 0.5 gives 1.
                        float tempLenght = -(Vector3.Dot(normal, point0) + plane.w) / Vector3.Dot(normal, tempNormal);
                        // Tangent and normal move from the outside vertex's value toward the
                        // inside one's by the same fraction of the edge.
                        float tempFraction = tempLenght / (point1 - point0).magnitude;
                        newPolygon.Tangents[newPolygon.NumberOfVertices] = Vector4.Lerp(polygon.Tangents[i], polygon.Tangents[previa], tempFraction);
                        newPolygon.Vertices[newPolygon.NumberOfVertices] = point0 + tempNormal * tempLenght;
                        newPolygon.Normals[newPolygon.NumberOfVertices] = Vector3.Lerp(polygon.Normals[i], polygon.Normals[previa], tempFraction);
                        newPolygon.NumberOfVertices++;
                    }
                }
                else
                {
                    // An outside-to-inside edge inserts the crossing before the current vertex,
                    // which keeps the winding order.
                    if (negatives[previa])
                    {
                        // previa is negative, current isn't
                        Vector3 point0 = polygon.Vertices[previa];
                        Vector3 point1 = polygon.Vertices[i];
                        Vector3 tempNormal = (point1 - point0).normalized;
                        float tempLenght = -(Vector3.Dot(normal, point0) + plane.w) / Vector3.Dot(normal, tempNormal);
                        float tempFraction = tempLenght / (point1 - point0).magnitude;
                        newPolygon.Tangents[newPolygon.NumberOfVertices] = Vector4.Lerp(polygon.Tangents[previa], polygon.Tangents[i], tempFraction);
                        newPolygon.Vertices[newPolygon.NumberOfVertices] = point0 + (point1 - point0).normalized * tempLenght;
                        newPolygon.Normals[newPolygon.NumberOfVertices] = Vector3.Lerp(polygon.Normals[previa], polygon.Normals[i], tempFraction);
                        newPolygon.NumberOfVertices++;
                    }

                    // Just copy everything to the next polygone. // Dont waste it!
                    newPolygon.Tangents[newPolygon.NumberOfVertices] = polygon.Tangents[i];
                    newPolygon.Vertices[newPolygon.NumberOfVertices] = polygon.Vertices[i];
                    newPolygon.Normals[newPolygon.NumberOfVertices] = polygon.Normals[i];
                    newPolygon.NumberOfVertices++;
                }
            }

            // The caller now holds the clipped copy.
            polygon = newPolygon;
            return (true);
        }

        /// <summary>
        /// Only the count is reset; the array contents stay until they are overwritten.
        /// </summary>
        public void Reset()
        {
            NumberOfVertices = 0;
        }
    }
}
