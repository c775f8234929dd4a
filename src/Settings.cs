namespace LorveRix.uapman
{
    static class Settings
    {
        internal static bool ConsoleLogEnabled { get; set; }
        internal static bool SetDefaultPicture { get; set; }
        /// <summary>
        /// Defaults to 6; nothing in the program changes it.
        /// </summary>
        private static int _minMajorVersion = 6;
        internal static int MinMajorVersion
        {
            get { return _minMajorVersion; }
            set { _minMajorVersion = value; }
        }
    }
}
