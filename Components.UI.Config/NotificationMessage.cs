/*
 * Holds one notification's text, priority and read flag, plus optional media details: a file path,
 * clip, still and unapproved flags, and a thumbnail. Each field has a plain getter and setter, so
 * callers can change any of them after construction. The three constructors differ only in how the
 * media fields are filled: left at their defaults, taken as given, or with a thumbnail built from
 * the file path.
 */
using Framework.UI;

namespace Components.UI.Config
{
    /// <summary>
    /// One entry in the notification list; Read starts false, so every new message counts as
    /// unread.
    /// </summary>
    public class NotificationMessage
    {
        private string m_message;
        private PriorityLevel m_level;
        /// <summary>
        /// Each constructor sets this to false explicitly; within this class only the Read setter
        /// changes it afterwards.
        /// </summary>
        private bool m_read;

        // Media
        private string m_filePath;
        private bool m_isClip;
        private bool m_isStill;
        private bool m_isUnapproved;
        /// <summary>
        /// Stays null after the two-argument constructor, and after the makeThumbnail constructor
        /// when makeThumbnail is false.
        /// </summary>
        private Thumbnail m_thumbnail;

        public string Message
        {
            get { return m_message; }
            set { m_message = value; }
        }

        public PriorityLevel Level
        {
            get { return m_level; }
            set { m_level = value; }
        }

        public bool Read
        {
            get { return m_read; }
            set { m_read = value; }
        }

        public string FilePath
        {
            get { return m_filePath; }
            set { m_filePath = value; }
        }

        public bool IsClip
        {
            get { return m_isClip; }
            set { m_isClip = value; }
        }

        public bool IsStill
        {
            get { return m_isStill; }
            set { m_isStill = value; }
        }

        public bool IsUnapproved
        {
            get { return m_isUnapproved; }
            set { m_isUnapproved = value; }
        }

        public Thumbnail Thumbnail
        {
            get { return m_thumbnail; }
            set { m_thumbnail = value; }
        }

        /// <summary>
        /// Leaves the media fields at their defaults: no file path, no thumbnail, and all flags
        /// false.
        /// </summary>
        public NotificationMessage(string message, PriorityLevel level)
        {
            m_message = message;
            m_level = level;
            m_read = false;
        }

        /// <summary>
        /// Stores the thumbnail exactly as passed, null included, and does not queue it with
        /// BinThumbnailGenerator.
        /// </summary>
        public NotificationMessage(string message, PriorityLevel level, string filePath, Thumbnail thumbnail, bool isClip, bool isStill, bool isUnapproved)
        {
            m_message = message;
            m_level = level;
            m_read = false;
            m_filePath = filePath;
            m_isClip = isClip;
            m_isStill = isStill;
            m_thumbnail = thumbnail;
            m_isUnapproved = isUnapproved;
        }

        /// <summary>
        /// With makeThumbnail, this overload builds a Thumbnail from filePath and queues it with
        /// BinThumbnailGenerator.
        /// </summary>
        public NotificationMessage(string message, PriorityLevel level, string filePath, bool makeThumbnail, bool isClip, bool isStill, bool isUnapproved)
        {
            m_message = message;
            m_level = level;
            m_read = false;
            m_filePath = filePath;
            m_isClip = isClip;
            m_isStill = isStill;
            m_isUnapproved = isUnapproved;
            // With makeThumbnail false, m_thumbnail stays null even though m_filePath is set.
            if (makeThumbnail)
            {
                // The thumbnail is assigned to the field before it is queued, so
                // BinThumbnailGenerator receives the same object that the Thumbnail property
                // returns.
                m_thumbnail = new Thumbnail(filePath, true);
                BinThumbnailGenerator.Instance.Add(m_thumbnail);
            }
        }
    }
}
