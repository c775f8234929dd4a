using System.Runtime.InteropServices;

namespace LorveRix.uapman
{
    /// <summary>
    /// The P Invoke for the SetUserTile function
    /// </summary>
    static class UserAccountPicture
    {
        /// <summary>
        /// SetUserTile is exported only by ordinal 262, not by name, hence the EntryPoint; the
        /// second argument is passed as zero.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "#262")]
        internal static extern int SetUserTile(string username, int reserved, string picpath);
    }
}
