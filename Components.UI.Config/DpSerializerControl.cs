using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Reflection;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Globalization;

namespace Components.UI.Config
{
    /// <summary>
    /// Same save and restore scheme as DpSerializer, but for a UserControl.
    /// </summary>
    public class DpSerializerControl : UserControl
    {
        private static readonly CultureInfo m_USCulture = new CultureInfo("en-US", false);
        private string m_serializationName = null;


        public DpSerializerControl() { }

        /// <summary>
        /// Unlike DpSerializer, this does not wait for the session's Initialized event; it reads
        /// the session at once.
        /// </summary>
        public DpSerializerControl(string saveName)
        {
            Initialize(saveName);
        }

        public XElement GetSaveXml()
        {
            if (m_serializationName == null)
            {
                return null;
            }

            XElement save = new XElement(m_serializationName);

            foreach (DependencyProperty dp in GetDependencyProperties())
            {
                object value = GetValue(dp);
                // Change the name to lower case for the XML
                save.SetAttributeValue(dp.Name.ToLower(), value);
            }
            return save;
        }

        public void Initialize(string saveName)
        {
            // saveName must not be null, because ToLower is called on it.
            m_serializationName = saveName.ToLower();
            // Unsubscribed first, so calling Initialize again still saves once on exit.
            SessionHandler.GetSessionHandler().SaveForExit -= OnAppExit;
            SessionHandler.GetSessionHandler().SaveForExit += OnAppExit;
            foreach (DependencyProperty dp in GetDependencyProperties())
            {
                string value = SessionHandler.GetSessionHandler().GetAttribute(dp.Name.ToLower(), m_serializationName);
                if (!string.IsNullOrEmpty(value))
                {
                    if (dp.PropertyType == typeof(Color))
                    {
                        SetValue(dp, System.Windows.Media.ColorConverter.ConvertFromString(value));
                    }
                    else if (dp.PropertyType.BaseType == typeof(Enum))
                    {
                        // An enum text that no longer parses is skipped.
                        try
                        {
                            SetValue(dp, Enum.Parse(dp.PropertyType, value));
                        }
                        catch { }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(value))
                        {
                            try
                            {
                                // A failed conversion leaves the property at its current value.
                                SetValue(dp, Convert.ChangeType(value, dp.PropertyType, m_USCulture));
                            }
                            catch { }
                        }
                    }
                }
            }
        }

        public void SaveToSession()
        {
            if (m_serializationName == null)
            {
                throw new Exception("Tried to serialize uninitialized " + this.GetType().ToString() + " .  Use DpSerializerControl.Initialize(String saveName).");
            }

            foreach (DependencyProperty dp in GetDependencyProperties())
            {
                object value = GetValue(dp);
                // Null values are skipped, as DpSerializer does
                if (value != null)
                {
                    // Change the name to lower case for the XML; written in the culture it is
                    // read back with
                    SessionHandler.GetSessionHandler().SetAttribute(dp.Name.ToLower(), Convert.ToString(value, m_USCulture), m_serializationName, false);
                }
            }
        }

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

            foreach (FieldInfo fi in this.GetType().GetFields())
            {
                // Unlike DpSerializer, properties of generic types are included here.
                if (fi.GetValue(this) != null && fi.GetValue(this).GetType() == typeof(DependencyProperty))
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
    }
}
