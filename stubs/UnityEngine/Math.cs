// Stand-in for the Unity engine: vectors, rotations, colours, Mathf and AnimationCurve, with only
// the members that the game calls.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public float magnitude { get { return Mathf.Sqrt(x * x + y * y); } }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public static Vector2 operator *(Vector2 a, float f) { return new Vector2(a.x * f, a.y * f); }
        public static float Dot(Vector2 a, Vector2 b) { return a.x * b.x + a.y * b.y; }

        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 back { get { return new Vector3(0, 0, -1); } }

        public float magnitude { get { return Mathf.Sqrt(Dot(this, this)); } }
        public Vector3 normalized { get { float m = magnitude; return m > 0 ? this / m : new Vector3(); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
        public static Vector3 operator *(Vector3 a, float f) { return new Vector3(a.x * f, a.y * f, a.z * f); }
        public static Vector3 operator /(Vector3 a, float f) { return new Vector3(a.x / f, a.y / f, a.z / f); }

        public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }
    }

    /// <summary>A rotation, held here as the turned right, up and forward axes.</summary>
    public struct Quaternion
    {
        Vector3 m_Right, m_Up, m_Forward;

        Quaternion(Vector3 right, Vector3 up, Vector3 forward) { m_Right = right; m_Up = up; m_Forward = forward; }

        public static Quaternion identity { get { return new Quaternion(new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 1)); } }

        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 f = forward.normalized;
            Vector3 r = Vector3.Cross(upwards, f).normalized;
            return new Quaternion(r, Vector3.Cross(f, r), f);
        }

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            Vector3 k = axis.normalized;
            float c = Mathf.Cos(angle * Mathf.Deg2Rad), s = Mathf.Sin(angle * Mathf.Deg2Rad);
            // Rodrigues' formula applied to each axis.
            Func<Vector3, Vector3> turn = v => v * c + Vector3.Cross(k, v) * s + k * (Vector3.Dot(k, v) * (1 - c));
            return new Quaternion(turn(new Vector3(1, 0, 0)), turn(new Vector3(0, 1, 0)), turn(new Vector3(0, 0, 1)));
        }

        public static Quaternion Inverse(Quaternion q)
        {
            return new Quaternion(new Vector3(q.m_Right.x, q.m_Up.x, q.m_Forward.x),
                new Vector3(q.m_Right.y, q.m_Up.y, q.m_Forward.y),
                new Vector3(q.m_Right.z, q.m_Up.z, q.m_Forward.z));
        }

        public static Vector3 operator *(Quaternion q, Vector3 v) { return q.m_Right * v.x + q.m_Up * v.y + q.m_Forward * v.z; }
        public static Quaternion operator *(Quaternion a, Quaternion b) { return new Quaternion(a * b.m_Right, a * b.m_Up, a * b.m_Forward); }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; a = 1; }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180.0f;
        public const float Rad2Deg = 180.0f / PI;

        public static float Abs(float f) { return Math.Abs(f); }
        public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
        public static float Cos(float f) { return (float)Math.Cos(f); }
        public static float Sin(float f) { return (float)Math.Sin(f); }
        public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
        public static float Round(float f) { return (float)Math.Round(f); }
        public static float Floor(float f) { return (float)Math.Floor(f); }
        public static float Max(float a, float b) { return Math.Max(a, b); }
        public static float Clamp(float f, float min, float max) { return Math.Clamp(f, min, max); }
        public static int Clamp(int i, int min, int max) { return Math.Clamp(i, min, max); }
        public static float Clamp01(float f) { return Clamp(f, 0, 1); }
    }

    public struct Keyframe
    {
        public float time, value;

        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public class AnimationCurve
    {
        Keyframe[] m_Keys;

        public AnimationCurve(params Keyframe[] keys) { m_Keys = keys; }

        /// <summary>Linear between the keys; the end values hold outside them.</summary>
        public float Evaluate(float time)
        {
            if (time <= m_Keys[0].time)
                return m_Keys[0].value;
            for (int i = 1; i < m_Keys.Length; i++)
            {
                if (time < m_Keys[i].time)
                {
                    Keyframe a = m_Keys[i - 1], b = m_Keys[i];
                    return a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
                }
            }
            return m_Keys[m_Keys.Length - 1].value;
        }
    }
}
