namespace Framework.UI.UnifiedDisplayManager.Structures
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Locally unique identifier of a display adapter.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LUID
    {
        public uint LowPart;
        public int HighPart;
    }
}
