namespace Framework.UI.UnifiedDisplayManager
{
    using Framework.UI.UnifiedDisplayManager.Structures;

    /// <summary>
    /// Contains Target Identifiers from the <see cref="DisplayDetails"/> target list at the matching index. Both "indexes" are always thread
    /// safe from changes to the display monitor list due to the fact that this class it immutable.
    /// </summary>
    public class TargetInfo
    {
        /// <summary>
        /// Specifies the Target ID from the <see cref="DisplayDetails"/> target list at the specified index.
        /// </summary>
        public readonly uint TargetID;
        /// <summary>
        /// Specifies the Target ALUID from the <see cref="DisplayDetails"/> target list at the specified index.
        /// </summary>
        public readonly LUID TargetAID;

        /// <summary>
        /// A new target info class instance containing the target ID and target ALUID.
        /// </summary>
        /// <param name="targetAId"></param>
        /// <param name="targetId"></param>
        public TargetInfo(LUID targetAId, uint targetId)
        {
            // Both fields are readonly and set only here, so an instance never changes after
            // construction.
            this.TargetID = targetId;
            this.TargetAID = targetAId;
        }
    }
}
