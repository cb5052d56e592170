namespace Framework.UI.UnifiedDisplayManager
{
    /// <summary>
    /// Launch-time switches of the unified display manager.
    /// </summary>
    public static class LaunchConfig
    {
        /// <summary>
        /// Turns the unified display manager off; set by the application before first use, and by
        /// the manager itself when DisplayDetails faults.
        /// </summary>
        public static bool DisableUdm = false;
    }
}
