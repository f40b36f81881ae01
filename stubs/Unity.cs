// Stand-in for UnityEngine: not the game.
using System;

namespace UnityEngine;

/// <summary>
/// Minimal vector, yaw-rotation and maths types in place of UnityEngine's, enough for the tests'
/// geometry.
/// </summary>
public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

    public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
    public Vector3 normalized => magnitude > 1E-05f ? this * (1f / magnitude) : new Vector3();

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
}

// A turn about the y axis only.
public struct Quaternion
{
    private float yawDegrees;

    /// <summary>
    /// Keeps only y; Unity's Euler also turns about x and z.
    /// </summary>
    public static Quaternion Euler(float x, float y, float z) => new() { yawDegrees = y };

    public static Vector3 operator *(Quaternion rotation, Vector3 v)
    {
        float radians = rotation.yawDegrees * Mathf.Deg2Rad, cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);
        return new Vector3(v.x * cos + v.z * sin, v.y, v.z * cos - v.x * sin);
    }
}

public static class Mathf
{
    public const float Deg2Rad = (float)Math.PI / 180f;
    public const float Rad2Deg = 180f / (float)Math.PI;
}

// No renderer: a colour is only passed on.
public struct Color
{
    public static Color white => new();
}
