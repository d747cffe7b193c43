// Plays the engine's and the game's part: sets up a small scene, turns every overlay on and runs
// one frame, in which GL's stand-in prints each segment drawn.
using System;
using System.IO;
using PMod;
using PMod.Simulation;
using UnityEngine;

GlobalWork gWork = GlobalWork.Instance;
gWork.katamariPosition = new Vector3(2, 0, 3);
gWork.katamariDiameter[0] = 50; // props closer than 25 * 50 / 100 = 12.5 units are drawn
gWork.playMission = 1;

AttachableProp AddProp(Vector3 position, ushort nameIndex, bool attached)
{
    AttachableProp prop = new GameObject().AddComponent<AttachableProp>();
    prop.transform.position = position;
    prop.monoControlIndex = gWork.listProp.Count;
    prop.u16MonoNameIdx = nameIndex;
    prop.isDisp = true;
    prop.IsAttachedToKatamari = attached;
    gWork.listProp.Add(prop);
    // A 1-unit box: corner i's signs are GeometryViewer's NUDGE_SIGNS row i.
    long box = SimulationValues.CONTROL_PROPS_0XBD0.offset + 3024 * prop.monoControlIndex + SimulationValues.CONTROL_PROP_0xBD0_FIELDS["boundingBox"].offset;
    for (int i = 0; i < 8; i++)
        NativeSimulation.WriteFloats(box + 16 * i, i >= 2 && i < 6 ? 50 : -50, i % 2 == 1 ? 50 : -50, i >= 4 ? 50 : -50);
    NativeSimulation.memory[567432 + 48 * nameIndex + SimulationValues.NAME_PROPS_0x30["numVaultPoints"].offset] = 2;
    return prop;
}

AddProp(new Vector3(4, 0, 3), 5, false); // loose, near the ball
AttachableProp stuck = AddProp(new Vector3(2, 0.5f, 3), 6, true);
stuck.isMultiMesh = true;
stuck.monoRotation = new[] { new Quaternion(0, 0.3826834f, 0, 0.9238795f) }; // 45 degrees about y
AddProp(new Vector3(30, 0, 3), 7, false); // beyond the draw distance

string dataFolder = Path.Combine(Path.GetTempPath(), "pmod-example");
Directory.CreateDirectory(dataFolder);
File.WriteAllLines(Path.Combine(dataFolder, "vaultpoints1.txt"), new[] { "5 0 50 0", "5 50 0 0" });
MonoDataReader.Instance.dataFolder = dataFolder;

MeshCollider collider = new GameObject().AddComponent<MeshCollider>();
collider.transform.position = new Vector3(2, -1, 3);
collider.sharedMesh = new Mesh()
{
    vertices = new[] { new Vector3(-1, 0, -1), new Vector3(1, 0, -1), new Vector3(0, 0, 1) },
    triangles = new[] { 0, 1, 2 }
};

// Ball boundary: 18 internal points, 3 induced ones (non-zero at +0x50), then padding.
for (int i = 0; i < 21; i++)
{
    double angle = i * 2 * Math.PI / 21;
    NativeSimulation.WriteFloats(1499216 + 96 * i, 200 + 25 * (float)Math.Cos(angle), 25 * (float)Math.Sin(angle), 300 + (i % 3 - 1) * 10);
    if (i >= 18)
        NativeSimulation.WriteFloats(1499216 + 96 * i + 0x50, 1);
}
NativeSimulation.memory[1511408] = 18;

NativeSimulation.WriteFloats(SimulationValues.PLAYER_0x3BD0_FIELDS["wallNormal_unit"].offset, 1, 0, 0);
NativeSimulation.WriteFloats(SimulationValues.PLAYER_0x3BD0_FIELDS["otherWallNormal_unit"].offset, 0, 1, 0);
NativeSimulation.WriteFloats(SimulationValues.PLAYER_0x3BD0_FIELDS["wallContactPoint"].offset, 175, 0, 300);

CollisionHelper.RecordHit(false, 0, new Vector3(2, 0, 3), new Vector3(2, -1, 3));
CollisionHelper.RecordHit(true, 1, new Vector3(2, 0, 3), new Vector3(4, 0, 3)); // dropped

GeometryViewer viewer = GeometryViewer.Instance;
// Registered as another part of the mod would.
GLRenderer.Instance.AddSource(viewer.ComputeKatBoundaryVertexMap);
GLRenderer.Instance.AddSource(viewer.ComputeHitsVertexMap);
GLRenderer.Instance.AddSource(viewer.ComputeContactWallNormal);

Console.WriteLine($"IsDqableGeometryDrawn: {viewer.IsDqableGeometryDrawn()}");
viewer.ToggleDrawUnattachedBbox();
viewer.ToggleDrawAttachedBbox();
viewer.ToggleDrawKatamariMesh();
viewer.ToggleDrawCollisionMesh();
viewer.ToggleDrawPropVaultPoints();
Console.WriteLine($"IsDqableGeometryDrawn: {viewer.IsDqableGeometryDrawn()}");
Console.WriteLine($"Ball mesh shown: {gWork.katamariMesh.activeSelf}");
Console.WriteLine($"Boundary points: {string.Join(" ", viewer.GetKatamariBoundaryPoints())}");
Console.WriteLine($"Vault points of name 5: {viewer.GetNumPropVaultPoints(5)}");

Console.WriteLine("Frame:");
GLRenderer.Instance.OnRenderObject();
