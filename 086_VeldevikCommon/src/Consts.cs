/*
 * Facts about the platform the code runs on.
 */
using System;
using System.Runtime.InteropServices;

namespace Veldevik.Common
{
    public static class Consts
    {
        public static readonly bool IsWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

        public static readonly bool IsNetFramework =
            RuntimeInformation.FrameworkDescription.StartsWith(".NET Framework", StringComparison.OrdinalIgnoreCase);
    }
}
