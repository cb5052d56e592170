/*
 * Holds eight independent flags, HasDdr1 to HasDdr4 and HasGfx1 to HasGfx4, which stay false
 * unless they are set through the full constructor or the properties. NotificationSystem keeps one
 * instance and exposes it through its NotificationSystemConfig property.
 */
namespace Components.UI.Config
{
    public class NotificationSystemConfig
    {
        public bool HasDdr1 { get; set; }
        public bool HasDdr2 { get; set; }
        public bool HasDdr3 { get; set; }
        public bool HasDdr4 { get; set; }

        public bool HasGfx1 { get; set; }
        public bool HasGfx2 { get; set; }
        public bool HasGfx3 { get; set; }
        public bool HasGfx4 { get; set; }

        public NotificationSystemConfig() { }

        public NotificationSystemConfig(bool hasDdr1, bool hasDdr2, bool hasDdr3, bool hasDdr4, 
                                        bool hasGfx1, bool hasGfx2, bool hasGfx3, bool hasGfx4)
        {
            HasDdr1 = hasDdr1;
            HasDdr2 = hasDdr2;
            HasDdr3 = hasDdr3;
            HasDdr4 = hasDdr4;
            HasGfx1 = hasGfx1;
            HasGfx2 = hasGfx2;
            HasGfx3 = hasGfx3;
            HasGfx4 = hasGfx4;
        }
    }
}
