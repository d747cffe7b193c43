/*
 * Drives GeometryViewer through the stubs. Tests write props, boundary records, colliders, hits or
 * wall fields into the shared game state and simulation memory. They then check either the vertex
 * maps the viewer returns or, through Frame, the lines the stub GL prints for one GLRenderer
 * frame. Game-unit values in memory come out a hundredth as large in world points here, so 100
 * reads as 1.000. The constructor resets memory, props, hits and the ball before every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PMod;
using PMod.Simulation;
using UnityEngine;
using Xunit;

// The scene lives in shared singletons, so each test sets the state it needs and turns off the
// overlays it turned on.
public class GeometryViewerTests : IDisposable
{
    static readonly GlobalWork gWork = GlobalWork.Instance;
    readonly GeometryViewer viewer = GeometryViewer.Instance;
    /// <summary>
    /// Holds each toggle turned on through On, so that Dispose can flip it again; the toggles are
    /// flips, so a second call restores the overlay.
    /// </summary>
    readonly List<Action> toggled = new List<Action>();

    public GeometryViewerTests()
    {
        // Wipes every byte, including the boundary count, the vault counts and the wall fields, so
        // records written by an earlier test cannot leak in.
        Array.Clear(NativeSimulation.memory);
        gWork.listProp.Clear();
        CollisionHelper.GetHitDataCache().Clear();
        gWork.katamariPosition = new Vector3(0, 0, 0);
        gWork.katamariDiameter[0] = 100; // draw distance 25 units
    }

    public void Dispose()
    {
        foreach (Action toggle in this.toggled)
            toggle();
    }

    void On(Action toggle)
    {
        toggle();
        this.toggled.Add(toggle);
    }

    static string Join(IEnumerable<Vector3> points) => string.Join(" ", points);

    /// <summary>
    /// Runs one renderer frame with Console redirected, so the stub GL's printed segments come back
    /// one per line, such as "RGBA(0, 1, 1, 1) (4.500, -0.500, -0.500) -&gt; (4.500, 0.500,
    /// -0.500)".
    /// </summary>
    static string[] Frame()
    {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        GLRenderer.Instance.OnRenderObject();
        Console.SetOut(console);
        return output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// Counts lines by prefix, since each line begins with its colour's text.
    /// </summary>
    static int Segments(string[] frame, Color color) => frame.Count(line => line.StartsWith(color.ToString()));

    /// <summary>
    /// The box record sits at 0x1000 + 3024 * index + 0x100, so for index 1 it starts at 7376; list
    /// position and monoControlIndex agree because both come from the list's count.
    /// </summary>
    static AttachableProp AddProp(Vector3 position, bool attached = false, int nameIndex = 0, int numVaultPoints = 0)
    {
        AttachableProp prop = new GameObject().AddComponent<AttachableProp>();
        prop.transform.position = position;
        prop.monoControlIndex = gWork.listProp.Count;
        prop.u16MonoNameIdx = (ushort)nameIndex;
        prop.isDisp = true;
        prop.IsAttachedToKatamari = attached;
        gWork.listProp.Add(prop);
        // A 1-unit box; corner i has the signs of GeometryViewer's NUDGE_SIGNS row i.
        long box = SimulationValues.CONTROL_PROPS_0XBD0.offset + 3024 * prop.monoControlIndex + SimulationValues.CONTROL_PROP_0xBD0_FIELDS["boundingBox"].offset;
        // Corner 5 gets (50, 50, 50) and corner 0 gets (-50, -50, -50), which at a hundredth per
        // game unit is ±0.5 about the prop.
        for (int i = 0; i < 8; i++)
            NativeSimulation.WriteFloats(box + 16 * i, i >= 2 && i < 6 ? 50 : -50, i % 2 == 1 ? 50 : -50, i >= 4 ? 50 : -50);
        // Name records are 48 bytes apart from 567432, with the count byte at +0x2C, so name 2's
        // count is at 567572.
        NativeSimulation.memory[567432 + 48 * nameIndex + SimulationValues.NAME_PROPS_0x30["numVaultPoints"].offset] = (byte)numVaultPoints;
        return prop;
    }

    // Boundary point i is at (i, 0, 0); records past the internal ones are induced unless padded.
    static void WriteBoundary(int numInternal, int numInduced)
    {
        NativeSimulation.memory[1511408] = (byte)numInternal;
        for (int i = 0; i < numInternal + numInduced; i++)
        {
            // Only x is written, as 100 * i game units, which reads back as i; records are 96
            // bytes apart, so record 3 starts at 1499504.
            NativeSimulation.WriteFloats(1499216 + 96 * i, 100 * i);
            if (i >= numInternal)
                NativeSimulation.WriteFloats(1499216 + 96 * i + 0x50, 1);
        }
    }

    [Fact]
    public void PropBoundingBoxesAreDrawnForShownNearPropsInTheirToggleColour()
    {
        AddProp(new Vector3(5, 0, 0));
        AttachableProp stuck = AddProp(new Vector3(5, 0, 0), attached: true);
        stuck.isMultiMesh = true;
        stuck.monoRotation = new[] { new Quaternion(0, 0.70710677f, 0, 0.70710677f) }; // 90 degrees about y
        gWork.listProp.Add(null);
        // Each of the next three props fails one check: index -1, hidden, and 30 units from a ball
        // at the origin, past the 25-unit draw distance.
        AddProp(new Vector3(5, 0, 0)).monoControlIndex = -1;
        AddProp(new Vector3(5, 0, 0)).isDisp = false;
        AddProp(new Vector3(30, 0, 0));

        Assert.Empty(Frame());
        On(this.viewer.ToggleDrawUnattachedBbox);
        string[] frame = Frame();
        // 13 cyan segments make one box, so only the first, loose prop is drawn; the attached one
        // waits for its own toggle.
        Assert.Equal(13, Segments(frame, Color.cyan));
        Assert.Equal(0, Segments(frame, Color.magenta));
        // Corners 0 and 1 of the loose prop: local (-0.5, ±0.5, -0.5) moved by its position (5, 0,
        // 0).
        Assert.Contains($"{Color.cyan} (4.500, -0.500, -0.500) -> (4.500, 0.500, -0.500)", frame);

        On(this.viewer.ToggleDrawAttachedBbox);
        frame = Frame();
        Assert.Equal(13, Segments(frame, Color.cyan));
        Assert.Equal(13, Segments(frame, Color.magenta));
        // The same local edge on the attached prop, turned 90 degrees about y: (x, y, z) goes to
        // (z, y, -x), so (-0.5, y, -0.5) lands at (-0.5, y, 0.5) before the move.
        Assert.Contains($"{Color.magenta} (4.500, -0.500, 0.500) -> (4.500, 0.500, 0.500)", frame);
    }

    [Fact]
    public void KatamariMeshToggleDrawsTrianglesAndInducedSpokesAndShowsTheBallMesh()
    {
        WriteBoundary(18, 2);
        Assert.Null(this.viewer.ComputeKatBoundaryTriangulationVertexMap());

        this.viewer.ToggleDrawKatamariMesh();
        Assert.True(gWork.katamariMesh.activeSelf);
        var map = this.viewer.ComputeKatBoundaryTriangulationVertexMap();
        // 29 triangles, each three segments of two points, give 174 points; the first triangle
        // joins boundary points 0, 1 and 2.
        Assert.Equal(29 * 6, map[Color.red].Count());
        Assert.StartsWith(Join(new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 0, 0), new Vector3(2, 0, 0), new Vector3(2, 0, 0), new Vector3(0, 0, 0) }), Join(map[Color.red]));
        // Blue holds one segment from (0, 0, 0) to each induced point, 18 and 19.
        Assert.Equal("(0.000, 0.000, 0.000) (18.000, 0.000, 0.000) (0.000, 0.000, 0.000) (19.000, 0.000, 0.000)", Join(map[Color.blue]));

        // Called directly rather than through On, because the test turns the overlay back off
        // itself.
        this.viewer.ToggleDrawKatamariMesh();
        Assert.False(gWork.katamariMesh.activeSelf);
        Assert.Null(this.viewer.ComputeKatBoundaryTriangulationVertexMap());
    }

    [Fact]
    public void KatamariBoundaryVertexMapDrawsEveryPointAsASpoke()
    {
        WriteBoundary(2, 1);
        // Lifting the ball to y = 1 sets the spokes' common end apart from boundary point 0 at the
        // origin.
        gWork.katamariPosition = new Vector3(0, 1, 0);
        On(this.viewer.ToggleDrawKatamariMesh);

        var map = this.viewer.ComputeKatBoundaryVertexMap();

        // Internal points 0 and 1 give red spokes from the ball, and the induced point 2 gives a
        // blue one.
        Assert.Equal("(0.000, 1.000, 0.000) (0.000, 0.000, 0.000) (0.000, 1.000, 0.000) (1.000, 0.000, 0.000)", Join(map[Color.red]));
        Assert.Equal("(0.000, 1.000, 0.000) (2.000, 0.000, 0.000)", Join(map[Color.blue]));
    }

    [Fact]
    public void BoundaryPointsStopAtThePaddingPastTheInternalOnesOrAt63()
    {
        WriteBoundary(2, 1);
        // Record 3 is all zero, so reading stops after the one induced point.
        Assert.Equal("(0.000, 0.000, 0.000) (1.000, 0.000, 0.000) (2.000, 0.000, 0.000)", Join(this.viewer.GetKatamariBoundaryPoints()));

        // Sixty-four flagged records with no internal ones; the result is capped at 63 points.
        WriteBoundary(0, 64);
        Assert.Equal(63, this.viewer.GetKatamariBoundaryPoints().Length);
    }

    [Fact]
    public void CollisionMeshesAreDrawnForActiveNearCollidersOffTheBall()
    {
        MeshCollider Collider(Vector3 position, bool withMesh = true)
        {
            MeshCollider collider = new GameObject().AddComponent<MeshCollider>();
            collider.transform.position = position;
            if (withMesh)
                collider.sharedMesh = new Mesh() { vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0) }, triangles = new[] { 0, 1, 2 } };
            return collider;
        }
        Vector3 near = new Vector3(10, 0, 0);
        // All colliders are 10 units out except one at 30: a loose prop's own collider, one with
        // no mesh, an attached prop's own, one parented under that prop, a far one and an inactive
        // one.
        Collider(near).gameObject.AddComponent<AttachableProp>();
        Collider(near, withMesh: false);
        AttachableProp stuck = Collider(near).gameObject.AddComponent<AttachableProp>();
        stuck.IsAttachedToKatamari = true;
        Collider(near).transform.parent = stuck.transform;
        Collider(new Vector3(30, 0, 0));
        Collider(near).gameObject.SetActive(false);

        Assert.Null(this.viewer.ComputeCollisionMeshVertexMap());
        On(this.viewer.ToggleDrawCollisionMesh);

        // One triangle is expected, drawn as its three edges moved by (10, 0, 0); the other five
        // colliders lack a mesh, are on or under an attached prop, are out of range, or are
        // inactive.
        Assert.Equal("(10.000, 0.000, 0.000) (11.000, 0.000, 0.000) (11.000, 0.000, 0.000) (10.000, 1.000, 0.000) (10.000, 1.000, 0.000) (10.000, 0.000, 0.000)",
                     Join(this.viewer.ComputeCollisionMeshVertexMap()[Color.green]));
    }

    [Fact]
    public void VaultPointsAreCubesAtLoosePropsWithPointCounts()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        // Name 1 has two lines in the file and names 2 and 3 one each.
        File.WriteAllLines(Path.Combine(folder, "vaultpoints3.txt"), new[] { "1 100 0 0", "1 0 100 0", "2 0 0 100", "3 0 0 100" });
        MonoDataReader.Instance.dataFolder = folder;
        gWork.playMission = 3;
        AttachableProp loose = AddProp(new Vector3(5, 0, 0), nameIndex: 1, numVaultPoints: 2);
        loose.isMultiMesh = true;
        loose.monoRotation = new[] { new Quaternion(0, 0.70710677f, 0, 0.70710677f) }; // 90 degrees about y
        AddProp(new Vector3(5, 0, 0), attached: true, nameIndex: 1, numVaultPoints: 2);
        AddProp(new Vector3(5, 0, 0), nameIndex: 2, numVaultPoints: 8);
        AddProp(new Vector3(5, 0, 0), nameIndex: 3, numVaultPoints: 0);

        Assert.Equal(2, this.viewer.GetNumPropVaultPoints(1));
        Assert.Null(this.viewer.ComputePropVaultPoints());
        On(this.viewer.ToggleDrawPropVaultPoints);
        var points = this.viewer.ComputePropVaultPoints()[Color.green].ToList();

        // 48 points are two cubes of 12 edges each, from the loose name-1 prop's two points; the
        // attached prop and names 2 and 3 add none.
        Assert.Equal(48, points.Count);
        // (1, 0, 0) turned to (0, 0, -1) about the prop, corner (1, 1, -1) at half-size 0.0008 * 100.
        Assert.Equal("(5.080, 0.080, -1.080)", points[0].ToString());
        // The second point, (0, 100, 0), reads as (0, 1, 0), which the turn about y leaves in
        // place; adding (5, 0, 0) and corner (0.08, 0.08, -0.08) gives this.
        Assert.Equal("(5.080, 1.080, -0.080)", points[24].ToString());
    }

    [Fact]
    public void HitsWithObjectsAreDrawnOnlyForCallType0()
    {
        CollisionHelper.RecordHit(false, 1, new Vector3(1, 0, 0), new Vector3(2, 0, 0));
        CollisionHelper.RecordHit(true, 0, new Vector3(3, 0, 0), new Vector3(4, 0, 0));
        CollisionHelper.RecordHit(true, 2, new Vector3(5, 0, 0), new Vector3(6, 0, 0));

        // Each hit is drawn from point0 to point1 when includeObjects is false or callType is 0;
        // the third hit, with objects and call type 2, is left out.
        Assert.Equal("(1.000, 0.000, 0.000) (2.000, 0.000, 0.000) (3.000, 0.000, 0.000) (4.000, 0.000, 0.000)",
                     Join(this.viewer.ComputeHitsVertexMap()[Color.cyan]));
    }

    [Fact]
    public void ContactWallNormalsAreDrawnFromTheContactPoint()
    {
        NativeSimulation.WriteFloats(SimulationValues.PLAYER_0x3BD0_FIELDS["wallNormal_unit"].offset, 1, 0, 0);
        NativeSimulation.WriteFloats(SimulationValues.PLAYER_0x3BD0_FIELDS["otherWallNormal_unit"].offset, 0, 1, 0);
        NativeSimulation.WriteFloats(SimulationValues.PLAYER_0x3BD0_FIELDS["wallContactPoint"].offset, 100, 200, 300);

        // The contact (100, 200, 300) reads as (1, 2, 3), and each unit normal is drawn at full
        // length from it, to (2, 2, 3) and (1, 3, 3).
        Assert.Equal("(1.000, 2.000, 3.000) (2.000, 2.000, 3.000) (1.000, 2.000, 3.000) (1.000, 3.000, 3.000)",
                     Join(this.viewer.ComputeContactWallNormal()[Color.magenta]));
    }

    [Fact]
    public void DqableGeometryIsDrawnWhileAnyOverlayIsOn()
    {
        Assert.False(this.viewer.IsDqableGeometryDrawn());
        foreach (Action toggle in new Action[] { this.viewer.ToggleDrawUnattachedBbox, this.viewer.ToggleDrawAttachedBbox, this.viewer.ToggleDrawKatamariMesh, this.viewer.ToggleDrawCollisionMesh, this.viewer.ToggleDrawPropVaultPoints })
        {
            toggle();
            Assert.True(this.viewer.IsDqableGeometryDrawn());
            toggle();
            Assert.False(this.viewer.IsDqableGeometryDrawn());
        }
    }

    [Fact]
    public void RendererDrawsEachMapWhenItsSourceReturnsItAndSkipsNull()
    {
        bool drawing = true;
        var points = new List<Vector3>();
        var map = new Dictionary<Color, IEnumerable<Vector3>> { { Color.blue, points } };
        // Both drawing sources refill one shared list and return one shared map.
        Dictionary<Color, IEnumerable<Vector3>> Source(params Vector3[] vertices)
        {
            points.Clear();
            points.AddRange(vertices);
            return drawing ? map : null;
        }
        GLRenderer.Instance.AddSource(() => null);
        GLRenderer.Instance.AddSource(() => Source(new Vector3(1, 0, 0), new Vector3(2, 0, 0), new Vector3(3, 0, 0), new Vector3(4, 0, 0)));
        GLRenderer.Instance.AddSource(() => Source(new Vector3(5, 0, 0), new Vector3(6, 0, 0)));

        string[] frame = Frame();
        // The sources stay registered on the singleton, so frames in later tests get null from
        // them.
        drawing = false;

        // The second source's points survive the third's Clear only because each map is drawn
        // before the next source runs.
        Assert.Equal(new[] {
            $"{Color.blue} (1.000, 0.000, 0.000) -> (2.000, 0.000, 0.000)",
            $"{Color.blue} (3.000, 0.000, 0.000) -> (4.000, 0.000, 0.000)",
            $"{Color.blue} (5.000, 0.000, 0.000) -> (6.000, 0.000, 0.000)" }, frame);
    }
}
