// Stand-in for the Unity engine: vectors, colours, maths and random numbers.
namespace UnityEngine {

    public struct Vector2 {
        public float x;
        public float y;

        public Vector2(float x, float y) {
            this.x = x;
            this.y = y;
        }

        public static Vector2 operator -(Vector2 a, Vector2 b) {
            return new Vector2(a.x - b.x, a.y - b.y);
        }

        public static implicit operator Vector3(Vector2 v) {
            return new Vector3(v.x, v.y, 0);
        }

        public static implicit operator Vector2(Vector3 v) {
            return new Vector2(v.x, v.y);
        }
    }

    public struct Vector3 {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b) {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3 operator *(Vector3 v, float f) {
            return new Vector3(v.x * f, v.y * f, v.z * f);
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) {
            return a + (b - a) * Mathf.Clamp(t, 0, 1);
        }
    }

    public struct Quaternion {
        public static Quaternion identity {
            // Has no fields here; Unity's identity is the quaternion (0,0,0,1).
            get { return new Quaternion(); }
        }
    }

    public struct Color {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1) {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white {
            get { return new Color(1, 1, 1); }
        }

        public static Color red {
            get { return new Color(1, 0, 0); }
        }

        public static Color green {
            get { return new Color(0, 1, 0); }
        }

        public static Color grey {
            get { return new Color(0.5f, 0.5f, 0.5f); }
        }
    }

    public static class Mathf {
        public static float Clamp(float value, float min, float max) {
            return value < min ? min : value > max ? max : value;
        }

        public static int Max(int a, int b) {
            return a > b ? a : b;
        }
    }

    public static class Random {
        static System.Random generator = new System.Random();

        public static void InitState(int seed) {
            // This stub draws from System.Random, so a seed gives a different sequence from
            // Unity's generator.
            generator = new System.Random(seed);
        }

        // The upper bound is excluded.
        public static int Range(int minInclusive, int maxExclusive) {
            return generator.Next(minInclusive, maxExclusive);
        }
    }
}
