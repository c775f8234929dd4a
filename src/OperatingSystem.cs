using System;

namespace LorveRix.uapman
{
    /// <summary>
    /// Class to check and operate on the OperatingSystem we're running on.
    /// </summary>
    static class OperatingSystem
    {
        internal static bool CheckMinVersion()
        {
            // Only the major number is compared, so 6 admits Vista and later; minor versions are
            // ignored.
            if (Environment.OSVersion.Version.Major >= Settings.MinMajorVersion)
            {
                return true;
            }
            return false;
        }
    }
}
