using System;
using System.IO;
using System.Xml.Linq;

namespace Components.UI.Config
{
    /// <summary>
    /// The process's session store: an XML file with one element per serialization name and one
    /// attribute per property. The serializers read it once it is loaded, and write their values
    /// into it when it is saved.
    /// </summary>
    public class SessionHandler
    {
        private const string ROOT_NAME = "session";
        private static readonly object m_Lock = new object();
        private static SessionHandler m_SessionHandler = null;

        private XDocument m_Session = new XDocument(new XElement(ROOT_NAME));
        private string m_Path = null;
        private bool m_Initialized = false;

        /// <summary>Raised when a session file has been loaded.</summary>
        public event EventHandler Initialized;
        /// <summary>Raised by Save before the file is written, so each serializer stores its values.</summary>
        public event EventHandler SaveForExit;

        private SessionHandler() { }

        public static SessionHandler GetSessionHandler()
        {
            lock (m_Lock)
            {
                if (m_SessionHandler == null)
                {
                    m_SessionHandler = new SessionHandler();
                }
                return m_SessionHandler;
            }
        }

        public bool IsInitialized()
        {
            return m_Initialized;
        }

        /// <summary>
        /// Reads the session file (a missing file starts an empty session), marks the session
        /// initialized and raises Initialized.
        /// </summary>
        public void Load(string path)
        {
            lock (m_Lock)
            {
                m_Session = File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement(ROOT_NAME));
                m_Path = path;
                m_Initialized = true;
            }
            Initialized?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises SaveForExit, so that each serializer writes its values, then writes the file.
        /// </summary>
        public void Save()
        {
            SaveForExit?.Invoke(this, EventArgs.Empty);
            Write();
        }

        /// <summary>The attribute's value in that element; null when either is absent.</summary>
        public string GetAttribute(string attribute, string element)
        {
            lock (m_Lock)
            {
                return m_Session.Root.Element(element)?.Attribute(attribute)?.Value;
            }
        }

        /// <summary>Stores the value; with writeNow the file is written at once.</summary>
        public void SetAttribute(string attribute, string value, string element, bool writeNow)
        {
            lock (m_Lock)
            {
                XElement node = m_Session.Root.Element(element);
                if (node == null)
                {
                    node = new XElement(element);
                    m_Session.Root.Add(node);
                }
                node.SetAttributeValue(attribute, value);
            }
            if (writeNow)
            {
                Write();
            }
        }

        private void Write()
        {
            lock (m_Lock)
            {
                if (m_Path != null)
                {
                    m_Session.Save(m_Path);
                }
            }
        }
    }
}
