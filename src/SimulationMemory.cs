using UnityEngine;
using System;
using System.Collections.Generic;

namespace PMod.Simulation
{
    /// <summary>
    /// A field of the simulation memory: where it starts and how many bytes it holds.
    /// </summary>
    public class SimulationValue
    {
        public long offset;
        public int bytes;

        /// <summary>
        /// A new value moved by delta bytes; this one is left as it is.
        /// </summary>
        public SimulationValue AddOffset(long delta)
        {
            return new SimulationValue()
            {
                offset = this.offset + delta,
                bytes = this.bytes
            };
        }
    }

    /// <summary>
    /// The layout of the simulation memory. Table fields are offsets inside one record; player
    /// fields are the first player's addresses. Kept clear of the fixed addresses that
    /// GeometryViewer reads (567432 on, 1499216 to 1505264, 1511408).
    /// </summary>
    public static class SimulationValues
    {
        // Records 0xBD0 bytes apart.
        public static readonly SimulationValue CONTROL_PROPS_0XBD0 = new SimulationValue() { offset = 0x1000, bytes = 0xBD0 };

        public static readonly Dictionary<string, SimulationValue> CONTROL_PROP_0xBD0_FIELDS = new Dictionary<string, SimulationValue>{
            // 8 corners of 16 bytes, each x, y, z floats then padding
            { "boundingBox", new SimulationValue() { offset = 0x100, bytes = 128 } }
        };

        // Records 0x30 bytes apart from 567432.
        public static readonly Dictionary<string, SimulationValue> NAME_PROPS_0x30 = new Dictionary<string, SimulationValue>{
            { "numVaultPoints", new SimulationValue() { offset = 0x2C, bytes = 1 } }
        };

        // The first player's record starts at 0x50000 and holds 0x3BD0 bytes; x, y, z floats.
        public static readonly Dictionary<string, SimulationValue> PLAYER_0x3BD0_FIELDS = new Dictionary<string, SimulationValue>{
            { "wallNormal_unit", new SimulationValue() { offset = 0x50200, bytes = 12 } },
            { "otherWallNormal_unit", new SimulationValue() { offset = 0x50210, bytes = 12 } },
            { "wallContactPoint", new SimulationValue() { offset = 0x50220, bytes = 12 } }
        };
    }

    public class SimulationMemory : SingletonMonoBehaviour<SimulationMemory>
    {
        public byte[] Read(SimulationValue value)
        {
            byte[] bytes = new byte[value.bytes];
            Array.Copy(NativeSimulation.memory, value.offset, bytes, 0, value.bytes);
            return bytes;
        }

        public Vector3 ReadVector(SimulationValue value)
        {
            byte[] bytes = this.Read(value);
            return new Vector3(BitConverter.ToSingle(bytes, 0), BitConverter.ToSingle(bytes, 4), BitConverter.ToSingle(bytes, 8));
        }
    }

    public class SimulationText
    {
        public string text;
        public Vector3 worldPosition;
    }
}
