/*
 * Builds line-segment vertex lists for debug drawing: prop bounding boxes, the boundary points
 * around gWork.katamariPosition, scene mesh-collider wireframes, prop vault-point markers,
 * collision hits and wall-contact normals. Each Compute method clears and refills the lists inside
 * its own Color-keyed dictionary and returns that same dictionary instance, so the contents change
 * on every call. Consecutive vertex pairs are meant as segment endpoints. Positions come either
 * from Unity transforms or from raw bytes read through simulationMemory, which are divided by 100
 * to get Unity units. The public Toggle methods flip the flags that the Compute methods check on
 * their next call.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using PMod.Gameplay;

namespace PMod.Simulation
{
    /// <summary>
    /// Singleton viewer whose constructor registers four of its Compute methods as glRenderer
    /// sources; the remaining public Compute methods are not registered here and are left to other
    /// callers.
    /// </summary>
    public class GeometryViewer : SingletonMonoBehaviour<GeometryViewer>
    {
        /// <summary>
        /// These singleton references are read once, when the class is initialized, and are never
        /// reassigned in this class.
        /// </summary>
        static GlobalWork gWork = GlobalWork.Instance;
        static SimulationMemory simulationMemory = SimulationMemory.Instance;
        static EventBus eventBus = EventBus.Instance;
        static PModGameplay gameplay = PModGameplay.Instance;
        static GLRenderer glRenderer = GLRenderer.Instance;
        static TextRenderer textRenderer = TextRenderer.Instance;
        static MonoDataReader monoDataReader = MonoDataReader.Instance;

        private const int NUM_BOX_VERTICES = 8; // Number of vertices for box
        /// <summary>
        /// Compared against distance × 100 divided by gWork.katamariDiameter[0], so the draw radius
        /// grows with the diameter; see CanDrawPropGeometry.
        /// </summary>
        private const float PROP_GEOMETRY_DRAW_DISTANCE = 25.0f; // Distance to render prop bounding boxes

        private readonly Color UNATTACHED_OBJ_BBOX_COLOR = Color.cyan;
        private readonly Color ATTACHED_OBJ_BBOX_COLOR = Color.magenta;
        private readonly Color INTERNAL_KAT_BOUNDARY_COLOR = Color.red;
        private readonly Color INDUCED_KAT_BOUNDARY_COLOR = Color.blue;
        private readonly Color COLLISION_MESH_COLOR = Color.green;
        private readonly Color PROP_VAULT_POINT_COLOR = Color.green;

        /// <summary>
        /// ReadBoundingBox adds this offset to each corner coordinate, with the sign taken from the
        /// NUDGE_SIGNS row that has the same index as the corner.
        /// </summary>
        private const float NUDGE_MAG = 0.0001f;
        /// <summary>
        /// One row per bounding-box corner, in the order ReadBoundingBox reads them; the row length
        /// (8) must equal NUM_BOX_VERTICES.
        /// </summary>
        private readonly int[][] NUDGE_SIGNS = {
            new int[] {-1, -1, -1},
            new int[] {-1, 1, -1},
            new int[] {1, -1, -1},
            new int[] {1, 1, -1},
            new int[] {1, -1, 1},
            new int[] {1, 1, 1},
            new int[] {-1, -1, 1},
            new int[] {-1, 1, 1}
        };

        /// <summary>
        /// 72 indices into the eight box corners, read as 36 consecutive pairs in groups of three
        /// edges, e.g. 0-1, 1-2, 2-0.
        /// </summary>
        private readonly int[] TRIANGLE_BOX_VERTICES = {0, 1, 1, 2, 2, 0, 2, 1, 1, 3, 3, 2, 3, 2,
                                               2, 3, 4, 3, 4, 5, 5, 6, 6, 4, 6, 5, 5, 7, 7,
                                              6, 7, 6, 6, 0, 0, 7, 0, 7, 7, 1, 1, 0, 1, 7, 7,
                                              3, 3, 1, 3, 7, 7, 5, 5, 3, 5, 3, 3, 4, 4, 5, 4,
                                              2, 2, 6, 6, 4, 6, 0, 0, 2, 2, 6};

        /// <summary>
        /// 26 indices, read as 13 consecutive index pairs; GetBoundingBoxVertices returns one
        /// transformed corner per entry.
        /// </summary>
        private readonly int[] MINIMAL_BOX_VERTICES = {0, 1, 1, 3, 3, 2, 2, 0, 0, 6, 6, 4, 4, 2, 1, 7,
                                              7, 6, 6, 0, 3, 5, 5, 7, 4, 5};

        /// <summary>
        /// 87 indices read in triples, giving 29 triangles; the largest index is 17, so the
        /// boundary point array must hold at least 18 points.
        /// </summary>
        private int[] meshTriangulationIndices = {0, 1, 2, 1, 2, 3, 2, 3, 4, 0, 2, 4, 3, 4, 5, 4, 5,
                                         6, 5, 6, 7, 6, 7, 8, 4, 6, 8, 0, 4, 8, 7, 8, 9,
                                         8, 9, 10, 9, 10, 11, 0, 1, 11, 0, 10, 11, 1, 3, 12,
                                         3, 12, 13, 3, 5, 13, 12, 13, 14, 5, 13, 14, 7, 14,
                                         15, 7, 9, 15, 14, 15, 16, 12, 14, 16, 9, 15, 16,
                                         9, 11, 16, 11, 16, 17, 12, 16, 17, 1, 12, 17};

        // Properties
        private bool shouldDrawUnattachedBbox = false;
        private bool shouldDrawAttachedBbox = false;
        /// <summary>
        /// Each key must equal UNATTACHED_OBJ_BBOX_COLOR or ATTACHED_OBJ_BBOX_COLOR, because the
        /// Compute method looks the lists up by those fields; changing one side alone throws
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<Color, IEnumerable<Vector3>> propBboxVertexMap = new Dictionary<Color, IEnumerable<Vector3>>{
            { Color.cyan, new List<Vector3>() },
            { Color.magenta, new List<Vector3>() }
        };

        private bool shouldDrawKatBoundary = false;
        /// <summary>
        /// Shared by ComputeKatBoundaryVertexMap and ComputeKatBoundaryTriangulationVertexMap, so
        /// whichever runs last decides the contents.
        /// </summary>
        private Dictionary<Color, IEnumerable<Vector3>> katBoundaryVertexMap = new Dictionary<Color, IEnumerable<Vector3>>{
                { Color.red, new List<Vector3>() },
                { Color.blue, new List<Vector3>() }
            };

        private bool shouldDrawCollisionMesh = false;
        private Dictionary<Color, IEnumerable<Vector3>> collisionMeshVertexMap = new Dictionary<Color, IEnumerable<Vector3>>{
                { Color.green, new List<Vector3>() },
            };

        private bool shouldDrawPropVaultPoints = false;
        private Dictionary<Color, IEnumerable<Vector3>> propVaultPointVertexMap = new Dictionary<Color, IEnumerable<Vector3>>{
                { Color.green, new List<Vector3>() },
            };

        // Mesh Labels
        private List<SimulationText> meshLabels = new List<SimulationText>();

        // Hit Visualization
        private Dictionary<Color, IEnumerable<Vector3>> hitVertexMap = new Dictionary<Color, IEnumerable<Vector3>>{
                { Color.cyan, new List<Vector3>() }
            };

        // Contact visualization
        private Dictionary<Color, IEnumerable<Vector3>> contactWallNormalVertexMap = new Dictionary<Color, IEnumerable<Vector3>>{
                { Color.magenta, new List<Vector3>() }
        };

        /// <summary>
        /// Half the edge length of each vault-point marker cube per unit of katamariDiameter[0];
        /// with a diameter of 50 this gives 0.04, so the cube is 0.08 across.
        /// </summary>
        private float baseBoxSegmentLength = 0.0008f;
        /// <summary>
        /// 24 corner offsets in pairs make up the 12 edges of a cube around a point: first the four
        /// edges of the z = −1 face, then the four of the z = +1 face, then the four edges joining
        /// the two faces.
        /// </summary>
        private Vector3[] boxSegmentDeltas = {
            new Vector3(1, 1, -1),
            new Vector3(-1, 1, -1),
            new Vector3(-1, 1, -1),
            new Vector3(-1, -1, -1),
            new Vector3(-1, -1, -1),
            new Vector3(1, -1, -1),
            new Vector3(1, -1, -1),
            new Vector3(1, 1, -1),
            new Vector3(1, 1, 1),
            new Vector3(-1, 1, 1),
            new Vector3(-1, 1, 1),
            new Vector3(-1, -1, 1),
            new Vector3(-1, -1, 1),
            new Vector3(1, -1, 1),
            new Vector3(1, -1, 1),
            new Vector3(1, 1, 1),
            new Vector3(1, 1, -1),
            new Vector3(1, 1, 1),
            new Vector3(-1, 1, -1),
            new Vector3(-1, 1, 1),
            new Vector3(-1, -1, -1),
            new Vector3(-1, -1, 1),
            new Vector3(1, -1, -1),
            new Vector3(1, -1, 1)
        };

        // Constructor
        public GeometryViewer()
        {
            // Keep them up-to-date
            glRenderer.AddSource(this.ComputePropBboxVertexMap);

            // This triangulated form is the one registered; ComputeKatBoundaryVertexMap fills the
            // same dictionary with spokes only.
            glRenderer.AddSource(this.ComputeKatBoundaryTriangulationVertexMap);
            glRenderer.AddSource(this.ComputeCollisionMeshVertexMap);
            glRenderer.AddSource(this.ComputePropVaultPoints);
        }

        // Public
        public bool IsDqableGeometryDrawn()
        {
            // True when any of the five draw flags is set; the hit and wall-normal maps have no
            // flag and are not counted.
            return this.shouldDrawUnattachedBbox || this.shouldDrawAttachedBbox || this.shouldDrawCollisionMesh || this.shouldDrawKatBoundary || this.shouldDrawPropVaultPoints;
        }

        public void ToggleDrawUnattachedBbox()
        {
            this.shouldDrawUnattachedBbox = !this.shouldDrawUnattachedBbox;
        }

        public void ToggleDrawAttachedBbox()
        {
            this.shouldDrawAttachedBbox = !this.shouldDrawAttachedBbox;
        }

        public void ToggleDrawKatamariMesh()
        {
            this.shouldDrawKatBoundary = !this.shouldDrawKatBoundary;
            // Passes the new flag state on, so the gameplay-side mesh visibility follows this
            // toggle.
            gameplay.SetKatamariMeshVisibility(this.shouldDrawKatBoundary);
        }

        public void ToggleDrawCollisionMesh()
        {
            this.shouldDrawCollisionMesh = !this.shouldDrawCollisionMesh;
        }

        public void ToggleDrawPropVaultPoints()
        {
            this.shouldDrawPropVaultPoints = !this.shouldDrawPropVaultPoints;
        }

        // Private
        private Vector3[] ReadBoundingBox(int monoCtrlIndex)
        {
            // {Top(+), Left(+), Front(+)},
            // {Top(+), Right(+), Front(+)},
            // {Top(+), Left(+), Rear(-)},
            // {Top(+), Right(+), Rear(-)},
            // {Bottom(-), Left(+), Rear(-)},
            // {Bottom(-), Right(+), Rear(-)},
            // {Bottom(-), Left(+), Front(+)},
            // {Bottom(-), Right(+), Front(+)}
            long start = SimulationValues.CONTROL_PROPS_0XBD0.offset + 3024 * monoCtrlIndex;
            // The bytes are read from the fixed prop-block offset plus a stride of 3024 bytes per
            // monoCtrlIndex, plus the offset of the boundingBox field.
            SimulationValue boundingBoxField = SimulationValues.CONTROL_PROP_0xBD0_FIELDS["boundingBox"];
            byte[] bytes = simulationMemory.Read(boundingBoxField.AddOffset(start));
            Vector3[] boundingBox = new Vector3[NUM_BOX_VERTICES];
            // Each corner record is 16 bytes: three floats at +0, +4 and +8, with the fourth float
            // unused, so the read must return at least 124 bytes.
            for (int i = 0; i < NUM_BOX_VERTICES; i++)
            {
                int[] vertexSign = this.NUDGE_SIGNS[i];
                // Example: corner 2 reads bytes 32, 36 and 40; a raw x of 250.0 with sign +1
                // becomes 2.5001.
                boundingBox[i] = new Vector3(vertexSign[0]*NUDGE_MAG+BitConverter.ToSingle(bytes, i*16)/100, vertexSign[1]*NUDGE_MAG+BitConverter.ToSingle(bytes, i*16+4)/100, vertexSign[2]*NUDGE_MAG+BitConverter.ToSingle(bytes, i*16+8)/100);
            }
            return boundingBox;
        }

        private Matrix4x4 GetPropMatrix(int monoCtrlIndex)
        {
            // Indexed by monoCtrlIndex, so this relies on gWork.listProp being ordered by control
            // index.
            AttachableProp prop = gWork.listProp[monoCtrlIndex];
            Matrix4x4 propMatrix = prop.transform.localToWorldMatrix;
            if (prop.isMultiMesh)
            {
                // Multiplying on the right applies monoRotation[0] in the prop's local space,
                // before the localToWorld transform.
                propMatrix *= Matrix4x4.Rotate(prop.monoRotation[0]);
            }

            return propMatrix;
        }

        private Vector3[] GetBoundingBoxVertices(int[] vertexIndices, int monoCtrlIndex)
        {
            // The eight corners are transformed once here, and each index entry then picks one of
            // them; for MINIMAL_BOX_VERTICES the result has 26 points.
            Vector3[] boundingBox = this.ReadBoundingBox(monoCtrlIndex);
            Matrix4x4 propMatrix = this.GetPropMatrix(monoCtrlIndex);

            for (int i = 0; i < boundingBox.Length; i++)
            {
                boundingBox[i] = propMatrix.MultiplyPoint(boundingBox[i]);
            }

            Vector3[] vertices = new Vector3[vertexIndices.Length];

            for (int i = 0; i < vertices.Length; ++i)
            {
                vertices[i] = boundingBox[vertexIndices[i]];
            }

            return vertices;
        }

        private bool CanDrawPropGeometry(AttachableProp prop)
        {
            // Props with no control index (negative) are skipped, since ReadBoundingBox and
            // GetPropMatrix both use that index.
            if (prop == null || prop.monoControlIndex < 0)
                // NPE, Draw Distance
                return false;

            // Unity units are scaled by 100 to match katamariDiameter; e.g. diameter 40 gives a
            // limit of 1000, so a prop 8 units away (800) is drawn and one 12 units away is not.
            float distanceFrom = Vector3.Magnitude(gWork.katamariPosition - prop.transform.position) * 100.0f;
            return distanceFrom < PROP_GEOMETRY_DRAW_DISTANCE * gWork.katamariDiameter[0]
                && prop.isDisp;
        }

        private Dictionary<Color, IEnumerable<Vector3>> ComputePropBboxVertexMap()
        {
            // Always update, but display filtered
            var unattachedPropBoundingBoxVertexList = this.propBboxVertexMap[UNATTACHED_OBJ_BBOX_COLOR] as List<Vector3>;
            // Both lists are rebuilt on every call and the map is returned even when both flags
            // are off, in which case its lists are empty.
            var attachedPropBoundingBoxVertexList = this.propBboxVertexMap[ATTACHED_OBJ_BBOX_COLOR] as List<Vector3>;
            unattachedPropBoundingBoxVertexList.Clear();
            attachedPropBoundingBoxVertexList.Clear();
            foreach (AttachableProp prop in gWork.listProp)
            {
                if (!this.CanDrawPropGeometry(prop))
                    continue;
                // The attachment state picks both the flag that is checked and the list that is
                // filled, so attached props go to magenta and the rest to cyan.
                bool shouldDraw = prop.IsAttachedToKatamari ? this.shouldDrawAttachedBbox : this.shouldDrawUnattachedBbox;
                if (!shouldDraw)
                    continue;

                Vector3[] vertices = GetBoundingBoxVertices(MINIMAL_BOX_VERTICES, prop.monoControlIndex);

                var targetList = prop.IsAttachedToKatamari ? attachedPropBoundingBoxVertexList : unattachedPropBoundingBoxVertexList;
                targetList.AddRange(vertices);
            }
            return this.propBboxVertexMap;
        }

        private int GetNumInternalKatamariBoundaryPoints()
        {
            // Reads a 2-byte signed count from a fixed simulation address, giving the number of
            // leading boundary records that are always read as points.
            return BitConverter.ToInt16(simulationMemory.Read(new SimulationValue()
            {
                offset = 1511408L,
                bytes = 2
            }), 0);
        }

        public Vector3[] GetKatamariBoundaryPoints()
        {
            // Each boundary record is 96 bytes starting at a fixed base; only its first three
            // floats (the position) and the 8 bytes at 0x50 are used.
            SimulationValue kBase = new SimulationValue()
            {
                offset = 1499216L,
                bytes = 96
            };

            int internalMeshPointCount = this.GetNumInternalKatamariBoundaryPoints();
            var pointData = new List<Vector3>();

            // At most 63 records are read. Past the internal count, reading stops at the first
            // record whose 8 bytes at 0x50 are all zero; e.g. with a count of 18 and record 21
            // zero, 21 points are returned.
            for (int i = 0; i < 63; i++)
            {
                byte[] bytes = simulationMemory.Read(kBase.AddOffset(i * 96L));
                // Handle PS2 "Padding"
                if (i >= internalMeshPointCount && BitConverter.ToInt64(bytes, 0x50) == 0)
                    break;

                // Raw coordinates are divided by 100 to convert them to Unity units, as in
                // ReadBoundingBox.
                pointData.Add(new Vector3(BitConverter.ToSingle(bytes, 0x0) / 100, BitConverter.ToSingle(bytes, 0x4) / 100, BitConverter.ToSingle(bytes, 0x8) / 100));
            }

            return pointData.ToArray();
        }


        public Dictionary<Color, IEnumerable<Vector3>> ComputeKatBoundaryVertexMap()
        {
            // Returns null when disabled, leaving the lists as the last call left them.
            if (!this.shouldDrawKatBoundary)
                return null;
            var internalKatamariBoundaryVertices = this.katBoundaryVertexMap[INTERNAL_KAT_BOUNDARY_COLOR] as List<Vector3>;
            var inducedKatamariBoundaryVertices = this.katBoundaryVertexMap[INDUCED_KAT_BOUNDARY_COLOR] as List<Vector3>;
            internalKatamariBoundaryVertices.Clear();
            inducedKatamariBoundaryVertices.Clear();

            Vector3 kPos = gWork.katamariPosition;
            Vector3[] points = this.GetKatamariBoundaryPoints();
            int internalMeshPointCount = this.GetNumInternalKatamariBoundaryPoints();

            // Each point is drawn as a spoke from the katamari position: internal points in red,
            // the ones after them in blue.
            for (int i = 0; i < internalMeshPointCount; i++)
            {
                internalKatamariBoundaryVertices.Add(kPos);
                internalKatamariBoundaryVertices.Add(points[i]);
            }

            for (int i = internalMeshPointCount; i < points.Length; i++)
            {
                inducedKatamariBoundaryVertices.Add(kPos);
                inducedKatamariBoundaryVertices.Add(points[i]);
            }

            return this.katBoundaryVertexMap;
        }

        public Dictionary<Color, IEnumerable<Vector3>> ComputeKatBoundaryTriangulationVertexMap()
        {
            if (!this.shouldDrawKatBoundary)
                return null;
            var internalKatamariBoundaryVertices = this.katBoundaryVertexMap[INTERNAL_KAT_BOUNDARY_COLOR] as List<Vector3>;
            var inducedKatamariBoundaryVertices = this.katBoundaryVertexMap[INDUCED_KAT_BOUNDARY_COLOR] as List<Vector3>;
            internalKatamariBoundaryVertices.Clear();
            inducedKatamariBoundaryVertices.Clear();

            Vector3[] points = this.GetKatamariBoundaryPoints();
            Vector3 kPos = gWork.katamariPosition;
            int internalMeshPointCount = this.GetNumInternalKatamariBoundaryPoints();
            // The count is read again here, separately from the read inside
            // GetKatamariBoundaryPoints.
            int inducedMeshPointCount = points.Length - internalMeshPointCount;

            // Triangulate the internal boundary mesh
            for (int i = 0; i < this.meshTriangulationIndices.Length - 2; i += 3)
            {
                internalKatamariBoundaryVertices.Add(points[this.meshTriangulationIndices[i]]);
                internalKatamariBoundaryVertices.Add(points[this.meshTriangulationIndices[i + 1]]);
                internalKatamariBoundaryVertices.Add(points[this.meshTriangulationIndices[i + 1]]);
                internalKatamariBoundaryVertices.Add(points[this.meshTriangulationIndices[i + 2]]);
                internalKatamariBoundaryVertices.Add(points[this.meshTriangulationIndices[i + 2]]);
                internalKatamariBoundaryVertices.Add(points[this.meshTriangulationIndices[i]]);
            }

            // The points after the internal count have no triangulation and are drawn as spokes
            // from the katamari position, offset by internalMeshPointCount.
            for (int i = 0; i < inducedMeshPointCount; i++)
            {
                inducedKatamariBoundaryVertices.Add(kPos);
                inducedKatamariBoundaryVertices.Add(points[i + internalMeshPointCount]);
            }

            return this.katBoundaryVertexMap;
        }

        private List<SimulationText> LabelKatamariMeshBoundaryPoints()
        {
            // The same list instance is cleared and refilled, so earlier results become invalid
            // after each call; each label is the point's index in the boundary array.
            this.meshLabels.Clear();
            Vector3[] points = this.GetKatamariBoundaryPoints();
            for (int i = 0; i < points.Length; ++i)
            {
                this.meshLabels.Add(new SimulationText()
                {
                    text = i.ToString(),
                    worldPosition = points[i]
                });
            }
            return this.meshLabels;
        }

        public Dictionary<Color, IEnumerable<Vector3>> ComputeHitsVertexMap()
        {
            // Every kept hit adds one segment from point0 to point1 to the single cyan list.
            var hitList = this.hitVertexMap[Color.cyan] as List<Vector3>;
            hitList.Clear();

            var hitData = CollisionHelper.GetHitDataCache();
            foreach (CollisionHelper.HitData data in hitData)
            {
                List<Vector3> eligibleList = null;

                // A hit is kept when it excludes objects, or when it includes objects and its
                // callType is 0; all other hits are dropped.
                if (!data.includeObjects)
                    eligibleList = hitList;
                else
                {
                    if (data.callType == 0)
                        eligibleList = hitList;
                }

                if (eligibleList != null)
                {
                    eligibleList.Add(data.point0);
                    eligibleList.Add(data.point1);
                }
            }

            return this.hitVertexMap;
        }

        public Dictionary<Color, IEnumerable<Vector3>> ComputeCollisionMeshVertexMap()
        {
            // Like the other flag-gated methods, returns null when off, without clearing the list.
            if (!this.shouldDrawCollisionMesh)
                return null;
            var collisionMeshVertices = this.collisionMeshVertexMap[COLLISION_MESH_COLOR] as List<Vector3>;
            collisionMeshVertices.Clear();

            // Searches the whole scene on every call, and only MeshColliders that have a shared
            // mesh are drawn.
            var sceneColliders = UnityEngine.Object.FindObjectsOfType<Collider>();
            foreach (Collider sceneCollider in sceneColliders)
            {
                // Get mesh colliders
                if (sceneCollider is MeshCollider meshCollider)
                {
                    if (meshCollider.sharedMesh == null)
                        continue; // Can't do anything

                    // GetComponentInParent also checks the collider's own GameObject, so a
                    // collider on an attached prop itself is skipped too.
                    AttachableProp prop = meshCollider.transform.GetComponentInParent<AttachableProp>();
                    if (prop != null && prop.IsAttachedToKatamari)
                        continue; // Ignore props attached to Katamari

                    // Distance is measured from the collider transform's origin, not from its
                    // bounds, so a large mesh whose origin is far away is skipped even when part
                    // of it is close.
                    float distanceFrom = (meshCollider.transform.position - gWork.katamariPosition).magnitude * 100.0f;
                    if (distanceFrom > PROP_GEOMETRY_DRAW_DISTANCE * gWork.katamariDiameter[0])
                        continue;

                    int[] indices = meshCollider.sharedMesh.triangles;
                    Vector3[] vertices = meshCollider.sharedMesh.vertices;
                    Vector3[] transformedVertices = new Vector3[vertices.Length];

                    if (indices == null || vertices == null)
                        continue;

                    // We cache the positions since we compute the transformed positions of every vertex
                    for (int i = 0; i < vertices.Length; ++i)
                    {
                        // Each vertex is transformed once here, and the triangle loop below then
                        // reads these cached world positions by index.
                        transformedVertices[i] = meshCollider.transform.TransformPoint(vertices[i]);
                    }

                    // Each triangle adds six vertices (three edges), so shared edges appear once
                    // per triangle that uses them.
                    for (int i = 0; i < indices.Length; i+=3)
                    {
                        collisionMeshVertices.Add(transformedVertices[indices[i]]);
                        collisionMeshVertices.Add(transformedVertices[indices[i + 1]]);
                        collisionMeshVertices.Add(transformedVertices[indices[i + 1]]);
                        collisionMeshVertices.Add(transformedVertices[indices[i + 2]]);
                        collisionMeshVertices.Add(transformedVertices[indices[i + 2]]);
                        collisionMeshVertices.Add(transformedVertices[indices[i]]);
                    }
                }
            }

            return this.collisionMeshVertexMap;
        }

        public Dictionary<Color, IEnumerable<Vector3>> ComputeContactWallNormal()
        {
            var wallNormalList = this.contactWallNormalVertexMap[Color.magenta] as List<Vector3>;
            wallNormalList.Clear();

            // Both normals are read as unit vectors; the contact point is in simulation units and
            // needs the /100 conversion, while the normals do not.
            var normal = simulationMemory.ReadVector(SimulationValues.PLAYER_0x3BD0_FIELDS["wallNormal_unit"]);
            var otherNormal = simulationMemory.ReadVector(SimulationValues.PLAYER_0x3BD0_FIELDS["otherWallNormal_unit"]);
            var wallContact = simulationMemory.ReadVector(SimulationValues.PLAYER_0x3BD0_FIELDS["wallContactPoint"]) / 100.0f; // Need to convert to Unity Space

            wallNormalList.Add(wallContact);
            // Each normal is drawn as a segment from the contact point whose length is
            // diameter/100; e.g. a diameter of 40 gives 0.4 Unity units.
            wallNormalList.Add(wallContact + normal * gWork.katamariDiameter[0] / 100f);
            wallNormalList.Add(wallContact);
            wallNormalList.Add(wallContact + otherNormal * gWork.katamariDiameter[0] / 100f);

            return this.contactWallNormalVertexMap;
        }

        public int GetNumPropVaultPoints(int monoNameIndex)
        {
            // The count sits at a stride of 48 bytes per monoNameIndex from a fixed offset plus
            // the numVaultPoints field offset.
            SimulationValue ptr = SimulationValues.NAME_PROPS_0x30["numVaultPoints"]
                .AddOffset(567432 + 48 * monoNameIndex);
            // Only the first byte is used, so the count ranges from 0 to 255.
            return simulationMemory.Read(ptr)[0];
        }

        public Dictionary<Color, IEnumerable<Vector3>> ComputePropVaultPoints()
        {
            if (!this.shouldDrawPropVaultPoints)
                return null;

            var vaultPointList = this.propVaultPointVertexMap[PROP_VAULT_POINT_COLOR] as List<Vector3>;
            vaultPointList.Clear();

            // Scaling the marker size by the diameter keeps the markers visible at the same
            // relative size as the katamari grows.
            float boxSegmentLength = this.baseBoxSegmentLength * gWork.katamariDiameter[0];
            foreach (AttachableProp prop in gWork.listProp)
            {
                if (!this.CanDrawPropGeometry(prop))
                    continue;

                // Only props that pass the distance and display check and are not attached get
                // markers.
                if (prop.IsAttachedToKatamari)
                    continue;

                int numVaultPoints = this.GetNumPropVaultPoints(prop.u16MonoNameIdx);
                if (numVaultPoints == 0 || numVaultPoints == 8)
                    // No displacements; 8 midpoints - dynamic, but not point, calculation by player
                    continue;

                // The vault-point data is looked up per mission and name index and returns
                // numVaultPoints local displacements.
                Vector3[] displacements = monoDataReader.ReadVaultPoints(gWork.playMission,
                                                                               prop.u16MonoNameIdx,
                                                                               numVaultPoints);

                Matrix4x4 propMatrix = this.GetPropMatrix(prop.monoControlIndex);

                for (int i = 0; i < displacements.Length; ++i)
                {
                    // Each displacement is converted to Unity units before the prop transform is
                    // applied, like the bounding-box corners.
                    Vector3 vPoint = propMatrix.MultiplyPoint(displacements[i] / 100.0f);

                    for (int j = 0; j < boxSegmentDeltas.Length; ++j)
                    {
                        // Adds 24 vertices per vault point, forming the cube of boxSegmentDeltas
                        // centred on it with a half-size of boxSegmentLength.
                        vaultPointList.Add(vPoint + boxSegmentDeltas[j] * boxSegmentLength);
                    }
                }
            }
            return this.propVaultPointVertexMap;
        }
    }
}
