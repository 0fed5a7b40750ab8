// Stand-in for Unity's math types (Vector3, Vector2, Quaternion, Mathf, Random), with only the members that
// src/ and example/ call. Quaternion holds only the angle about the up axis. Unity's coordinates are
// left-handed: Euler(0, 90, 0) faces +x, and SignedAngle is positive when `to` lies clockwise of `from`
// seen from above.
using System;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        /// <summary>The angle in degrees between from and to, negative when their cross product points against axis.</summary>
        public static float SignedAngle(Vector3 from, Vector3 to, Vector3 axis)
        {
            float lengths = from.magnitude * to.magnitude;
            if (lengths < 1e-15f) return 0f;
            float dot = (from.x * to.x + from.y * to.y + from.z * to.z) / lengths;
            float angle = MathF.Acos(Math.Clamp(dot, -1f, 1f)) * 180f / MathF.PI;
            var cross = new Vector3(from.y * to.z - from.z * to.y, from.z * to.x - from.x * to.z, from.x * to.y - from.y * to.x);
            return axis.x * cross.x + axis.y * cross.y + axis.z * cross.z < 0f ? -angle : angle;
        }

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float magnitude => MathF.Sqrt(x * x + y * y);
    }

    public struct Quaternion
    {
        internal float yaw;

        /// <summary>Keeps only y, the turn about the up axis in degrees.</summary>
        public static Quaternion Euler(float x, float y, float z) => new Quaternion { yaw = y };
    }

    public static class Mathf
    {
        public const float Deg2Rad = MathF.PI / 180f;
        public const float Rad2Deg = 1f / Deg2Rad;

        public static float Atan2(float y, float x) => MathF.Atan2(y, x);
        public static float Exp(float power) => MathF.Exp(power);
        public static float Abs(float f) => MathF.Abs(f);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;

        /// <summary>The shortest difference target - current, in -180..180 (degrees).</summary>
        public static float DeltaAngle(float current, float target)
        {
            float delta = target - current;
            delta -= MathF.Floor(delta / 360f) * 360f;
            return delta > 180f ? delta - 360f : delta;
        }
    }

    public static class Random
    {
        static readonly System.Random generator = new System.Random();

        /// <summary>A float between min and max, both included.</summary>
        public static float Range(float min, float max) => min + (max - min) * generator.Next(0, 16777217) / 16777216f;

        /// <summary>An int from min up to max, max excluded.</summary>
        public static int Range(int min, int max) => max <= min ? min : generator.Next(min, max);
    }
}
