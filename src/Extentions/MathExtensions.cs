/*
 * Extension methods that convert angles by multiplying by 180/π or π/180. The float overload
 * widens to double, so 90f gives about 1.5708 radians.
 */
using System.Runtime.CompilerServices;

namespace Extentions
{
  public static class MathExtensions
  {
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double ToDegs(this double radians) => radians * (180 / System.Math.PI);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double ToRads(this double degrees) => degrees * (System.Math.PI / 180);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double ToRads(this float degrees) => degrees * (System.Math.PI / 180);
  }
}
