// Stand-in for the Unity engine: a plain replacement with only the members the project calls, so
// that the mod builds and runs outside the game. GL stands in for the renderer and prints each line
// segment it is given with its colour.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r; this.g = g; this.b = b; this.a = a;
        }

        public static Color cyan => new Color(0, 1, 1);
        public static Color magenta => new Color(1, 0, 1);
        public static Color red => new Color(1, 0, 0);
        public static Color blue => new Color(0, 0, 1);
        public static Color green => new Color(0, 1, 0);

        public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x; this.y = y; this.z = z;
        }

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public static float Magnitude(Vector3 v) => v.magnitude;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.x * f, v.y * f, v.z * f);
        public static Vector3 operator /(Vector3 v, float f) => new Vector3(v.x / f, v.y / f, v.z / f);

        /// <summary>
        /// Three decimals in this stub, which the tests' expected strings match; Unity prints
        /// fewer.
        /// </summary>
        public override string ToString() => $"({x:F3}, {y:F3}, {z:F3})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x; this.y = y; this.z = z; this.w = w;
        }
    }

    public struct Matrix4x4
    {
        private readonly float[] m; // row-major: m[4 * row + column]

        private Matrix4x4(float[] m)
        {
            this.m = m;
        }

        public static Matrix4x4 Translate(Vector3 t) => new Matrix4x4(new float[] {
            1, 0, 0, t.x,
            0, 1, 0, t.y,
            0, 0, 1, t.z,
            0, 0, 0, 1 });

        public static Matrix4x4 Rotate(Quaternion q)
        {
            float x = q.x, y = q.y, z = q.z, w = q.w;
            return new Matrix4x4(new float[] {
                1 - 2 * (y * y + z * z), 2 * (x * y - w * z), 2 * (x * z + w * y), 0,
                2 * (x * y + w * z), 1 - 2 * (x * x + z * z), 2 * (y * z - w * x), 0,
                2 * (x * z - w * y), 2 * (y * z + w * x), 1 - 2 * (x * x + y * y), 0,
                0, 0, 0, 1 });
        }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            float[] product = new float[16];
            for (int row = 0; row < 4; row++)
                for (int column = 0; column < 4; column++)
                    for (int k = 0; k < 4; k++)
                        product[4 * row + column] += a.m[4 * row + k] * b.m[4 * k + column];
            return new Matrix4x4(product);
        }

        /// <summary>
        /// No division by w here, unlike Unity's MultiplyPoint; the stub's translate and rotate
        /// matrices keep w at 1.
        /// </summary>
        public Vector3 MultiplyPoint(Vector3 p) => new Vector3(
            m[0] * p.x + m[1] * p.y + m[2] * p.z + m[3],
            m[4] * p.x + m[5] * p.y + m[6] * p.z + m[7],
            m[8] * p.x + m[9] * p.y + m[10] * p.z + m[11]);
    }

    public class Object
    {
        protected static readonly List<Component> allComponents = new List<Component>();

        /// <summary>
        /// Components of type T whose GameObject is active.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Component
        {
            // Only the object's own activeSelf is checked here, so a component under an inactive
            // parent is still found, unlike Unity, which skips objects inactive in the hierarchy.
            return allComponents.OfType<T>().Where(c => c.gameObject.activeSelf).ToArray();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public readonly Transform transform;
        public bool activeSelf { get; private set; } = true;

        public GameObject()
        {
            this.transform = this.AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component
        {
            T component = Activator.CreateInstance<T>();
            component.gameObject = this;
            this.components.Add(component);
            allComponents.Add(component);
            return component;
        }

        public void SetActive(bool value)
        {
            this.activeSelf = value;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => this.gameObject.transform;

        /// <summary>
        /// The first T on this object, else on its parents in turn.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = this.transform; t != null; t = t.parent)
                foreach (T found in t.gameObject.components.OfType<T>())
                    return found;
            return default;
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Transform parent;

        /// <summary>
        /// Translation only in this stub: parent, rotation and scale are ignored, unlike Unity,
        /// whose matrix composes all of them.
        /// </summary>
        public Matrix4x4 localToWorldMatrix => Matrix4x4.Translate(this.position);

        public Vector3 TransformPoint(Vector3 point) => this.localToWorldMatrix.MultiplyPoint(point);
    }

    public class MonoBehaviour : Component
    {
    }

    public class Collider : Component
    {
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
    }

    public class Mesh
    {
        public Vector3[] vertices;
        public int[] triangles;
    }

    /// <summary>
    /// The renderer's stand-in: prints each segment, one per two vertices, with its colour.
    /// </summary>
    public static class GL
    {
        public const int LINES = 1;
        private static Color color;
        private static Vector3? segmentStart;

        public static void Begin(int mode)
        {
            // The mode is ignored, so every Begin is drawn as lines, whatever mode Unity is given.
            segmentStart = null;
        }

        public static void Color(Color c)
        {
            color = c;
        }

        public static void Vertex(Vector3 v)
        {
            if (segmentStart == null)
            {
                segmentStart = v;
                return;
            }
            Console.WriteLine($"{color} {segmentStart} -> {v}");
            segmentStart = null;
        }

        public static void End()
        {
        }
    }
}
