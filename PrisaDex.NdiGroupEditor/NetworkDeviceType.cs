namespace PrisaDex.NdiGroupEditor
{
    /// <summary>
    /// The kind of a remote source. Other values arrive as numbers from the plugin file's
    /// Device_Type.
    /// </summary>
    public enum NetworkDeviceType
    {
        Standard = 0,
        VaddioSource
    }
}
