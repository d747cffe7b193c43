using UnityEngine;
using System;
using System.Collections.Generic;

namespace PMod
{
    public class GLRenderer : SingletonMonoBehaviour<GLRenderer>
    {
        private List<Func<Dictionary<Color, IEnumerable<Vector3>>>> sources = new List<Func<Dictionary<Color, IEnumerable<Vector3>>>>();

        /// <summary>
        /// The source is called every frame; its map gives each colour a list of points read in
        /// pairs, each pair one line segment. A null map draws nothing.
        /// </summary>
        public void AddSource(Func<Dictionary<Color, IEnumerable<Vector3>>> source)
        {
            this.sources.Add(source);
        }

        /// <summary>
        /// Called by the engine once a frame. Each map is drawn as soon as its source returns it,
        /// since sources may share one map.
        /// </summary>
        public void OnRenderObject()
        {
            GL.Begin(GL.LINES);
            foreach (var source in this.sources)
            {
                Dictionary<Color, IEnumerable<Vector3>> vertexMap = source();
                if (vertexMap == null)
                    continue;
                foreach (KeyValuePair<Color, IEnumerable<Vector3>> entry in vertexMap)
                {
                    GL.Color(entry.Key);
                    foreach (Vector3 vertex in entry.Value)
                        GL.Vertex(vertex);
                }
            }
            GL.End();
        }
    }
}
