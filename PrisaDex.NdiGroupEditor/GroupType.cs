namespace PrisaDex.NdiGroupEditor
{
    /// <summary>
    /// Whether a group is one that sources send to or one that receivers see.
    /// </summary>
    public enum GroupType
    {
        Output,
        Receive
    }
}
