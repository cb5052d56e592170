namespace Framework.UI
{
    /// <summary>The level of a notification, lowest first.</summary>
    public enum PriorityLevel
    {
        None,
        Custom,
        Low,
        Medium,
        High
    }
}
