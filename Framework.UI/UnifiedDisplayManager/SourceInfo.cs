namespace Framework.UI.UnifiedDisplayManager
{
    using Framework.UI.UnifiedDisplayManager.Structures;

    /// <summary>
    /// Contains source Identifiers form the <see cref="DisplayDetails"/> source list at the matching index. Both "indexes" are always thread
    /// safe from changes to the display monitor list due to the fact that this class it immutable.
    /// </summary>
    public class SourceInfo
    {
        /// <summary>
        /// Specifies the Source ID from the <see cref="DisplayDetails"/> source list at the specified index.
        /// </summary>
        public readonly uint SourceID;
        /// <summary>
        /// Specifies the Source ALUID from the <see cref="DisplayDetails"/> source list at the specified index.
        /// </summary>
        public readonly LUID SourceAID;

        /// <summary>
        /// A new source info class instance containing the source ID and source ALUID.
        /// </summary>
        /// <param name="sourceAId"></param>
        /// <param name="sourceId"></param>
        public SourceInfo(LUID sourceAId, uint sourceId)
        {
            // Both fields are readonly and set only here, so an instance never changes after
            // construction.
            this.SourceID = sourceId;
            this.SourceAID = sourceAId;
        }
    }
}
