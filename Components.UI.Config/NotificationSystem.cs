/*
 * Collects user-facing notifications in one shared queue, newest first, and exposes the unread
 * count and the highest unread priority as computed values that bindings learn about through
 * PropertyChanged. Every AddMessage overload and the startup checks go through ProcessMessage,
 * which posts the insert to the WPF dispatcher and writes a timestamped log line. Clearing and
 * removing run synchronously on the dispatcher, while marking read runs on the calling thread;
 * each compares the two computed values before and after and raises PropertyChanged only for those
 * that changed. One instance is shared through Instance, and creating it also creates the server
 * whose ProcessXml calls back into AddMessage.
 */
using Framework.UI;
using FrameWork.Win32Utilities;
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;

// This class only works in the primary ui
namespace Components.UI.Config
{
    public class NotificationSystem :  INotifyPropertyChanged
    {
        private static object m_NotificationLock = new object();
        private static NotificationSystem m_NotificationSystem = null;
        private string m_ProductName = "TriCaster";

        // Branding
        private string m_branding = "ZennoNia";

        /// <summary>
        /// Index 0 holds the newest message, because ProcessMessage inserts at the front.
        /// </summary>
        private ObservableCollection<NotificationMessage> m_MessageQueue = new ObservableCollection<NotificationMessage>();
        private  PriorityLevel m_LastPriorityLevel = PriorityLevel.None;

        // Boot signal message config
        private NotificationSystemConfig m_NotificationSystemConfig = new NotificationSystemConfig();
        
        private NotificationSystemServer m_NotificationSystemServer = new NotificationSystemServer();

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Posts the startup notices: an optional high-priority restore notice, then one
        /// low-priority message, either the group advisory or a welcome line. Empty product name or
        /// branding arguments keep the current values.
        /// </summary>
        public  void StartBootTimer(DateTime startupTime, string productName = null,  string buildNumber = null, string ndiVersion = null, string branding = null)
        {
            if (!string.IsNullOrEmpty(productName))
            {
                m_ProductName = productName;
            }

            if (!string.IsNullOrEmpty(branding))
            {
                m_branding = branding;
            }

            bool send_not_public = false;
            bool recv_not_public = false;
            try
            {
                string send_groups = Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\NDI\Groups", "Send", null) as string;
                string recv_groups = Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\NDI\Groups", "Receive", null) as string;

                // A list counts as not public when it is non-empty and none of its comma-separated
                // entries, lowercased but not trimmed, equals "public": "Studio,Public" passes,
                // while "studio, public" counts as not public because its entry is " public". A
                // missing value or a registry error leaves both flags false.
                send_not_public = !string.IsNullOrEmpty(send_groups) && send_groups.ToLower().Split(',').Contains("public") == false;
                recv_not_public = !string.IsNullOrEmpty(recv_groups) && recv_groups.ToLower().Split(',').Contains("public") == false;
            }
            catch (Exception)
            {
            }

            bool unapproved_software_detected = false;
            try
            {
                // Only an integer (DWORD) value above zero sets the flag; a missing value, any
                // other type or a read error leaves it false.
                object wl_unapproved = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\ZennoNia\Version", "whitelist_unapproved", null);
                if (wl_unapproved is int)
                {
                    unapproved_software_detected = (int)wl_unapproved > 0;
                }
                else
                {
                    unapproved_software_detected = false;
                }
            }
            catch (Exception)
            {
            }

            // ProcessMessage is called directly because it is the only way to mark a message as
            // unapproved.
            if (unapproved_software_detected)
            {
                // Pop "Restore" notice
                ProcessMessage("Unsanctioned software detected. Please consider a Restore operation.", PriorityLevel.High, "", null, false, false, true);
            }

            if (send_not_public || recv_not_public)
            {
                // Pop NDI Group advisory
                string  group_context = "Send and Receive";
                if (send_not_public && !recv_not_public)
                    group_context = "Send";
                if (!send_not_public && recv_not_public)
                    group_context = "Receive";

                AddMessage("NDI " + group_context + " not configured to Public Group.", PriorityLevel.Low);
            }

            else if (!string.IsNullOrEmpty(ndiVersion))
            {
                // Build and version appear only when a version string is given; a null buildNumber
                // then leaves the build text empty.
                AddMessage("Welcome to " + m_branding + " " + m_ProductName + "! Build: " + buildNumber
                    + " NDI Version: " + ndiVersion, PriorityLevel.Low);
            }
            else
            {
                AddMessage("Welcome to " + m_branding + " " + m_ProductName + "!", PriorityLevel.Low);
            }
        }

        public string ProductName
        {
            get { return m_ProductName; }
            set { m_ProductName = value; }
        }

        public string Branding
        {
            get { return m_branding; }
            set { m_branding = value; }
        }


        public NotificationSystemConfig NotificationSystemConfig
        {
            get { return m_NotificationSystemConfig; }
            set { m_NotificationSystemConfig = value; }
        }


        public void AddMessage(string msg)
        {
            ProcessMessage(msg, PriorityLevel.Low);
        }

        public void AddMessage(string msg, PriorityLevel el)
        {
            ProcessMessage(msg, el);
        }


        /// <summary>
        /// Custom priority carries the file path, thumbnail and clip/still flags;
        /// HighestPriorityLevel reports Custom as Low.
        /// </summary>
        public void AddMessage(string msg, string filePath, Thumbnail thumbnail, bool isClip, bool isStill)
        {
            ProcessMessage(msg, PriorityLevel.Custom, filePath, thumbnail, isClip, isStill, false); 
        }

        public ObservableCollection<NotificationMessage> MessageQueue
        {
            get { return m_MessageQueue; }
        }

        /// <summary>
        /// Both values are sampled on the calling thread, then the queue is emptied synchronously
        /// on the dispatcher. With nothing left, UnreadMessageCount is raised only if some message
        /// was unread, and HighestPriorityLevel only if it was not None.
        /// </summary>
        public void ClearMessageQueue()
        {
            int prevUnreadMessageCount = UnreadMessageCount;
            PriorityLevel prevPriorityLevel = HighestPriorityLevel;

            //   cut to chase: clear the message queue
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                for (int i = m_MessageQueue.Count - 1; i >= 0; --i)
                {
                    m_MessageQueue.RemoveAt(i);
                 }

                if (prevUnreadMessageCount != UnreadMessageCount)
                {
                    NotifyPropertyChanged("UnreadMessageCount");
                }

                if (prevPriorityLevel != HighestPriorityLevel)
                {
                    NotifyPropertyChanged("HighestPriorityLevel");
                }
            }));
        }

        /// <summary>
        /// An out-of-range index is ignored before any dispatcher call; otherwise the removal runs
        /// on the UI thread and this method waits for it.
        /// </summary>
        public void RemoveMessage(int index)
        {
            if (index < 0 || index >= m_MessageQueue.Count)
            {
                return;
            }

            int prevUnreadMessageCount = UnreadMessageCount;
            PriorityLevel prevPriorityLevel = HighestPriorityLevel;

            // remove index
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                m_MessageQueue.RemoveAt(index);

                if (prevUnreadMessageCount != UnreadMessageCount)
                {
                    NotifyPropertyChanged("UnreadMessageCount");
                }

                if (prevPriorityLevel != HighestPriorityLevel)
                {
                    NotifyPropertyChanged("HighestPriorityLevel");
                }
            }));
        }

        /// <summary>
        /// Runs on the calling thread without the dispatcher. Afterwards every message is read, so
        /// the count drops to 0 and the level to None, and each notification fires only if its
        /// value was different before.
        /// </summary>
        public void MarkAllRead()
        {
            int prevUnreadMessageCount = UnreadMessageCount;
            PriorityLevel prevPriorityLevel = HighestPriorityLevel;

            for (int i = 0; i < m_MessageQueue.Count(); ++i)
            {
                m_MessageQueue[i].Read = true;
            }

            if (prevUnreadMessageCount != UnreadMessageCount)
            {
                NotifyPropertyChanged("UnreadMessageCount");
            }

            if (prevPriorityLevel != HighestPriorityLevel)
            {
                NotifyPropertyChanged("HighestPriorityLevel");
            }
        }

        public int UnreadMessageCount
        {
            get
            {
                return m_MessageQueue.Where(x => x.Read == false).Count();
            }
        }

        /// <summary>
        /// Only unread messages count, compared by the enum's numeric order. When the highest
        /// unread level is Custom the result is Low, so a queue holding only unread Custom messages
        /// reports Low.
        /// </summary>
        public PriorityLevel HighestPriorityLevel
        {
            get
            {
                PriorityLevel highestPriorityLevel = PriorityLevel.None;
                for (int i = 0; i < m_MessageQueue.Count; ++i)
                {
                    if (!m_MessageQueue[i].Read && m_MessageQueue[i].Level > highestPriorityLevel)
                    {
                        highestPriorityLevel = m_MessageQueue[i].Level;
                    }
                }
                return  highestPriorityLevel == PriorityLevel.Custom? PriorityLevel.Low : highestPriorityLevel;
            }
        }

        /// <summary>
        /// Without a WPF Application the message is neither queued nor logged. Otherwise the insert
        /// is only posted with BeginInvoke, so it may not be in MessageQueue yet when this returns,
        /// while the log line is written at once on the calling thread.
        /// </summary>
        private void ProcessMessage(string msg, PriorityLevel el, string filePath = null, Thumbnail thumbnail = null, bool isClip = false, bool isStill = false, bool isUnapproved = false)
        {
            if (Application.Current == null) // Only Primary/Secondary runtimes has this message system
            {
                return;
            }

            m_LastPriorityLevel = el;

            Application.Current.Dispatcher.BeginInvoke(new Action(() => 
            {
                PriorityLevel prevHighestPriority = HighestPriorityLevel;
                m_MessageQueue.Insert(0, new NotificationMessage(msg, el, filePath, thumbnail, isClip, isStill, isUnapproved));
                NotifyPropertyChanged("UnreadMessageCount");
                // The unread count always grows by one here, so it is always raised;
                // HighestPriorityLevel is raised when the raw new level is above the previous
                // highest, before any Custom-to-Low mapping.
                if (prevHighestPriority < el)
                {
                    NotifyPropertyChanged("HighestPriorityLevel");
                }
            }));

            // Empty text is queued but not logged, and a null from GenerateLogMessage also skips
            // the log.
            string logMsg = string.IsNullOrEmpty(msg) ? null : GenerateLogMessage(msg, el);

            if (!string.IsNullOrEmpty(logMsg))
            {
                FrameWork.Win32Utilities.Utilities.FrameworkDebugOutput(logMsg, "EFLSH");
            }
         }

        /// <summary>
        /// Formats under the shared lock; an exception while formatting gives null, which
        /// ProcessMessage treats as nothing to log. Any level besides the four named ones is
        /// written as "None".
        /// </summary>
        private string GenerateLogMessage(string msg, PriorityLevel el)
        {
            lock (m_NotificationLock)
            {
                try
                {
                    string levelStr = "None";
                    switch (el)
                    {
                        case PriorityLevel.Custom:
                            levelStr = "Custom"; break;
                        case PriorityLevel.High:
                            levelStr = "High"; break;
                        case PriorityLevel.Medium:
                            levelStr = "Medium"; break;
                        case PriorityLevel.Low:
                            levelStr = "Low"; break;
                        default:
                            break;
                    }

                    StringBuilder outstring = new StringBuilder();
                    // Local time with a dot before the seconds, so a line reads like "[<date>
                    // 14:05.09 (High)] text" followed by a newline.
                    outstring.Append("[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm.ss"));
                    outstring.Append(" (" + levelStr + ")] ");
                    outstring.Append(msg + "\n");

                    return outstring.ToString();
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Creates the shared instance on first read; the second null check inside the lock stops
        /// two threads that both saw null from each creating an instance.
        /// </summary>
        public static NotificationSystem Instance
        {
            get
            {
                if (m_NotificationSystem == null)
                {
                    lock (m_NotificationLock)
                    {
                        if (m_NotificationSystem == null)
                        {
                            m_NotificationSystem = new NotificationSystem();
                        }
                    }
                }
                return m_NotificationSystem;
            }
        }
    }
}
