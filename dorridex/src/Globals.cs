namespace dorridex
{
    /// <summary>
    /// State shared by the program's windows.
    /// </summary>
    public static class Globals
    {
        /// <summary>
        /// Set once the profiles have been changed by an import.
        /// </summary>
        public static bool bSettingsChanged = false;
    }
}
