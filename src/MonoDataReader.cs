using UnityEngine;
using System.Globalization;
using System.IO;
using System.Linq;

namespace PMod.Simulation
{
    /// <summary>
    /// Reads the missions' data files. Mission m's vault points are in "vaultpoints{m}.txt" in
    /// dataFolder, one line a point: the prop name index, then x, y and z in game units, separated
    /// by single spaces. A name's points are its lines in file order.
    /// </summary>
    public class MonoDataReader : SingletonMonoBehaviour<MonoDataReader>
    {
        public string dataFolder = "MonoData";

        public Vector3[] ReadVaultPoints(int mission, int nameIndex, int count)
        {
            return File.ReadLines(Path.Combine(this.dataFolder, "vaultpoints" + mission + ".txt"))
                .Select(line => line.Split(' '))
                .Where(fields => int.Parse(fields[0]) == nameIndex)
                .Take(count)
                .Select(fields => new Vector3(float.Parse(fields[1], CultureInfo.InvariantCulture),
                                              float.Parse(fields[2], CultureInfo.InvariantCulture),
                                              float.Parse(fields[3], CultureInfo.InvariantCulture)))
                .ToArray();
        }
    }
}
