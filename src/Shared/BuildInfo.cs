/*
 * Reports the app version and the platform family. Windows and macOS map the same in the editor
 * and in the player. On macOS, the running process's architecture chooses ARM64 or Intel, so an
 * x64 build run under translation on Apple silicon reports macOS_Intel. Every other platform gives
 * Other.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace Shared
{
    public static class BuildInfo
    {
        public enum Architecture
        {
            Windows,
            macOS_Intel,
            macOS_ARM64,
            Other
        }

        /// <summary>
        /// This is a property despite its name; it reads Application.version on each access.
        /// </summary>
        public static string GetVersion => Application.version;

        public static Architecture GetBuildArchitecture => Application.platform switch
        {
            RuntimePlatform.WindowsPlayer or RuntimePlatform.WindowsEditor => Architecture.Windows,
            RuntimePlatform.OSXPlayer or RuntimePlatform.OSXEditor =>
                RuntimeInformation.ProcessArchitecture == System.Runtime.InteropServices.Architecture.Arm64
                    ? Architecture.macOS_ARM64
                    : Architecture.macOS_Intel,
            _ => Architecture.Other
        };
    }
}
