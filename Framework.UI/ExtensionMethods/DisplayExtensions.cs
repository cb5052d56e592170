using Framework.UI.Graphics;

namespace Framework.UI.ExtensionMethods
{
    public static class DisplayExtensions
    {
        /// <summary>
        /// The result that the display's last DetectIsCaseDisplay stored.
        /// </summary>
        public static bool IsCaseDisplay(this Display display)
        {
            return display != null && display.IsCaseDisplayDetected;
        }
    }
}
