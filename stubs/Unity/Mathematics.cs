// Stand-in for Unity.Mathematics (Unity package), written for this project's scripts.
using System;

namespace Unity.Mathematics
{
    public struct double3
    {
        public double x, y, z;
        public double3(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public static double3 operator +(double3 a, double3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static double3 operator -(double3 a, double3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static double3 operator *(double3 a, double d) => new(a.x * d, a.y * d, a.z * d);
        public static double3 operator *(double d, double3 a) => a * d;
        public static double3 operator /(double3 a, double d) => new(a.x / d, a.y / d, a.z / d);
        /// <summary>
        /// This gives one bool here, unlike Unity.Mathematics, where == on double3 compares
        /// component by component and gives a bool3.
        /// </summary>
        public static bool operator ==(double3 a, double3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(double3 a, double3 b) => !(a == b);
        public static implicit operator double3(float3 v) => new(v.x, v.y, v.z);
        public override bool Equals(object o) => o is double3 v && this == v;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"double3({x}, {y}, {z})";
    }

    public struct float3
    {
        public float x, y, z;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static float3 operator +(float3 a, float3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator /(float3 a, float d) => new(a.x / d, a.y / d, a.z / d);
        /// <summary>
        /// This likewise gives one bool here, where Unity.Mathematics gives a bool3 per component.
        /// </summary>
        public static bool operator ==(float3 a, float3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(float3 a, float3 b) => !(a == b);
        public static explicit operator float3(double3 v) => new((float)v.x, (float)v.y, (float)v.z);
        public static implicit operator UnityEngine.Vector3(float3 v) => new(v.x, v.y, v.z);
        public static implicit operator float3(UnityEngine.Vector3 v) => new(v.x, v.y, v.z);
        public override bool Equals(object o) => o is float3 v && this == v;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
    }

    public struct quaternion
    {
        public float x, y, z, w;
        public quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static readonly quaternion identity = new(0, 0, 0, 1);
        public static quaternion LookRotation(float3 forward, float3 up) => UnityEngine.Quaternion.LookRotation(forward, up);
        public static implicit operator UnityEngine.Quaternion(quaternion q) => new(q.x, q.y, q.z, q.w);
        public static implicit operator quaternion(UnityEngine.Quaternion q) => new(q.x, q.y, q.z, q.w);
    }

    public static class math
    {
        public static double length(double3 v) => Math.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
        public static float length(float3 v) => MathF.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
        public static double distance(double3 a, double3 b) => length(b - a);
        public static float distance(float3 a, float3 b) => length(b - a);
        public static double3 normalize(double3 v) => v / length(v);
        public static float3 normalize(float3 v) => v / length(v);
        public static double3 lerp(double3 x, double3 y, double s) => x + s * (y - x);
        public static double atan2(double y, double x) => Math.Atan2(y, x);
        public static double sin(double x) => Math.Sin(x);
        public static double cos(double x) => Math.Cos(x);
        public static double radians(double x) => x * Math.PI / 180;
    }
}
