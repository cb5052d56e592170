using System;
using System.Windows;
using System.Reflection;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Globalization;

// A container for the UI's Dependency Properties.  Ensures XML serialization is uniform.
namespace Components.UI.Config
{
    /// <summary>
    /// Base for settings objects: every public field holding a DependencyProperty is saved to the
    /// session and restored from it under one element name.
    /// </summary>
    public class DpSerializer : DependencyObject
    {
        /// <summary>
        /// A fixed culture means stored numbers are parsed the same way whatever the machine's
        /// regional settings are; "1.5" always reads as one and a half.
        /// </summary>
        private static readonly CultureInfo m_USCulture = new CultureInfo("en-US", false);
        protected string m_serializationName;
        private string m_initWithName = null;

        public DpSerializer() { }

        public DpSerializer(string saveName)
        {
            // Subscribed before Initialize is tried, so a session that becomes ready later still
            // triggers the deferred restore.
            SessionHandler.GetSessionHandler().Initialized += OnSessionInitialized;

            // Initialize returns false while the SessionHandler is not ready; the name is then
            // kept for OnSessionInitialized.
            if (!Initialize(saveName.ToLower()))
            {
                // wait until the SessionHandler is initialized
                m_initWithName = saveName.ToLower();
            }
        }

        // Get the XML node containing the serialized DepProps
        public XElement GetSaveXml()
        {
            if (m_serializationName == null)
            {
                return null;
            }

            XElement save = new XElement(m_serializationName);

            // Attribute names are the lower-cased property names, the same keys Initialize reads
            // back.
            foreach (DependencyProperty dp in GetDependencyProperties())
            {
                object value = GetValue(dp);
                // Change the name to lower case for the XML
                save.SetAttributeValue(dp.Name.ToLower(), value);
            }

            return save;
        }

        // Clear the values of all DPs
        public void ClearData()
        {
            if (m_serializationName == null)
            {
                return;
            }

            foreach (DependencyProperty dp in GetDependencyProperties())
            {
                ClearValue(dp);
            }
        }

        // Cleans up the system, not the currently active Dep Props
        public void Cleanup()
        {
            // Saves first and unsubscribes afterwards, so the final values are written before this
            // object stops saving on exit. One that never read the session has nothing to save.
            if (m_serializationName != null)
            {
                SaveToSession();
            }
            SessionHandler.GetSessionHandler().SaveForExit -= OnAppExit;
            SessionHandler.GetSessionHandler().Initialized -= OnSessionInitialized;
        }


        // Initialize the values and restore them from the session
        public virtual bool Initialize(string saveName)
        {
            if (saveName == null)
            {
                return false;
            }

            // Until the session is ready nothing is read or subscribed and m_serializationName
            // stays null, so GetSaveXml returns null and SaveToSession throws.
            if (SessionHandler.GetSessionHandler().IsInitialized())
            {
                m_serializationName = saveName.ToLower();
                SessionHandler.GetSessionHandler().SaveForExit += OnAppExit;

                foreach (DependencyProperty dp in GetDependencyProperties())
                {
                    string value = SessionHandler.GetSessionHandler().GetAttribute(dp.Name.ToLower(), m_serializationName);
                    if (!string.IsNullOrEmpty(value))
                    {
                        // Color goes through ColorConverter because Convert.ChangeType cannot
                        // build a Color from a string.
                        if (dp.PropertyType == typeof(System.Windows.Media.Color))
                        {
                            SetValue(dp, System.Windows.Media.ColorConverter.ConvertFromString(value));
                        }
                        else if (dp.PropertyType.BaseType == typeof(Enum))
                        {
                            // An enum text that no longer parses is skipped, and the property
                            // keeps its current value.
                            try
                            {
                                SetValue(dp, Enum.Parse(dp.PropertyType, value));
                            }
                            catch { continue; }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(value))
                            {
                                // Conversion failures are swallowed and leave the property
                                // unchanged.
                                try
                                {
                                    SetValue(dp, Convert.ChangeType(value, dp.PropertyType, m_USCulture));
                                }
                                catch { }
                            }
                        }
                    }
                }
                return true;
            }
            return false;
        }

        // Save the values to the session
        public void SaveToSession()
        {
            if (m_serializationName == null)
            {
                throw new Exception("Tried to serialize uninitialized " + this.GetType().ToString() + " .  Use DpSerializer.Initialize(String saveName).");
            }

            foreach (DependencyProperty dp in GetDependencyProperties())
            {
                object value = GetValue(dp);
                // Null values are skipped, so a property set back to null keeps whatever value the
                // session already holds.
                if (value != null)
                {
                    // Change the name to lower case for the XML; written in the culture it is
                    // read back with
                    SessionHandler.GetSessionHandler().SetAttribute(dp.Name.ToLower(), Convert.ToString(value, m_USCulture), m_serializationName, false);
                }
            }
        }

        // Revert back to default values
        public void RestoreDefaults()
        {
            foreach (DependencyProperty dp in GetDependencyProperties())
            {
                ClearValue(dp);
            }
        }


        // Get the relevant DP from the inherited class
        // Inherited Class is responsible for listing the DPs
        protected List<DependencyProperty> GetDependencyProperties()
        {
            List<DependencyProperty> propList = new List<DependencyProperty>();

            // GetFields returns public fields, static ones included, so the usual public static
            // readonly DependencyProperty declarations are found.
            foreach (FieldInfo fi in this.GetType().GetFields())
            {
                // Generic property types such as lists are left out; they are never written to or
                // read from a single attribute string.
                if (fi.GetValue(this) != null && fi.GetValue(this).GetType() == typeof(DependencyProperty) &&
                    !((DependencyProperty)fi.GetValue(this)).PropertyType.IsGenericType) // skip generic (list) variables
                {
                    propList.Add((DependencyProperty)fi.GetValue(this));
                }
            }
            return propList;
        }

        // Save when the application exits
        private void OnAppExit(object sender, EventArgs e)
        {
            SaveToSession();
        }

        // Initialize when the application starts
        private void OnSessionInitialized(object sender, EventArgs e)
        {
            if (m_initWithName != null)
            {
                // SetValue on a DependencyObject must run on the thread that owns it, so the
                // restore is marshalled to this object's dispatcher.
                this.Dispatcher.Invoke(() =>
                {
                    if (Initialize(m_initWithName))
                    {
                        // Cleared only on success, so a later Initialized event can retry.
                        m_initWithName = null;
                    }
                });
            }
        }
    }
}
