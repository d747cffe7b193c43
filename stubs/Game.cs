// Stand-in for the game that loads the mod: a plain replacement with only the state the mod reads,
// set by whoever plays the game's part (the example, the tests).
using System;
using System.Collections.Generic;
using UnityEngine;

public class GlobalWork
{
    /// <summary>
    /// Created once and never replaced.
    /// </summary>
    public static readonly GlobalWork Instance = new GlobalWork();

    /// <summary>
    /// Position i holds the prop whose monoControlIndex is i.
    /// </summary>
    public List<AttachableProp> listProp = new List<AttachableProp>();
    public Vector3 katamariPosition;
    public float[] katamariDiameter = new float[1];
    public int playMission;

    /// <summary>
    /// The ball's mesh object, shown while active.
    /// </summary>
    public GameObject katamariMesh = new GameObject();
}

public class AttachableProp : MonoBehaviour
{
    public int monoControlIndex;
    public ushort u16MonoNameIdx;
    public bool isDisp;
    public bool isMultiMesh;
    public Quaternion[] monoRotation;
    public bool IsAttachedToKatamari { get; set; }
}

/// <summary>
/// The native simulation's memory, one flat block addressed by byte offset.
/// </summary>
public static class NativeSimulation
{
    public static readonly byte[] memory = new byte[0x200000];

    public static void WriteFloats(long offset, params float[] values)
    {
        Buffer.BlockCopy(values, 0, memory, (int)offset, values.Length * 4);
    }
}
