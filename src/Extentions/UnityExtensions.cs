/*
 * Small Unity helpers: finding one uniquely named child component, replacing one coordinate of a
 * Vector3, projecting onto the XZ plane, squared distances without a square root, and fluent
 * wrappers for Vector3 and Quaternion Lerp.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Extentions
{
  public static class UnityExtensions
  {
    /// <summary>
    /// Single throws InvalidOperationException when zero or several components of type T have
    /// exactly this name. The search also covers the MonoBehaviour's own GameObject, and it checks
    /// inactive children only when includeInactive is true.
    /// </summary>
    public static T GetInChildren<T>(this MonoBehaviour mb, string name, bool includeInactive = false) where T : Component => mb.GetComponentsInChildren<T>(includeInactive).Single(x => x.name == name);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector3 WithY(this Vector3 vec, float y) => new Vector3(vec.x, y, vec.z);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector3 WithX(this Vector3 vec, float x) => new Vector3(x, vec.y, vec.z);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector3 WithZ(this Vector3 vec, float z) => new Vector3(vec.x, vec.y, z);
    
    /// <summary>
    /// Drops y, so (1, 2, 3) becomes (1, 3).
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector2 ToXZ(this Vector3 lhs) => new Vector2(lhs.x, lhs.z);

    /// <summary>
    /// Returns the distance squared: (0,0,0) to (3,4,0) gives 25, not 5, so compare it against a
    /// squared threshold.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float DistSqr(this Vector3 lhs, Vector3 rhs)
    {
      var difference = lhs - rhs;
      return difference.x * difference.x + difference.y * difference.y + difference.z * difference.z;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float DistSqr(this Vector2 lhs, Vector2 rhs)
    {
      var difference = lhs - rhs;
      return difference.x * difference.x + difference.y * difference.y;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector3 Lerp(this Vector3 from, Vector3 to, float t) => Vector3.Lerp(from, to, t);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Quaternion Lerp(this Quaternion from, Quaternion to, float t) => Quaternion.Lerp(from, to, t);
  }
}
