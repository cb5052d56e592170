/*
 * Tests for SessionHandler, a session store obtained through GetSessionHandler. It loads an XML
 * file and keeps attributes grouped by element name. Values are either held until Save or written
 * at once, and Load raises Initialized while Save raises SaveForExit. The last test runs a
 * DpSerializer subclass through SaveToSession and reads the result back from that same handler, so
 * the tests share its state.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using Components.UI.Config;
using Xunit;

namespace FrontEnd.Tests
{
    public class SessionHandlerTests
    {
        [Fact]
        public void ValuesSetAndSavedAreReadBackAfterLoadingAgain()
        {
            string path = Path.Combine(Path.GetTempPath(), "session-" + Guid.NewGuid() + ".xml");
            File.WriteAllText(path, "<session><bus_lindex_0 volume=\"0.5\" /></session>");
            // The handlers are removed in finally so later tests on the same handler don't bump
            // these counters or set muted.
            SessionHandler session = SessionHandler.GetSessionHandler();
            int initialized = 0, saving = 0;
            EventHandler onInitialized = (s, e) => initialized++;
            // The handler sets muted during Save, and the reload below still finds "True", which
            // shows Save raises SaveForExit before writing the file.
            EventHandler onSave = (s, e) => { saving++; session.SetAttribute("muted", "True", "bus_lindex_0", false); };
            session.Initialized += onInitialized;
            session.SaveForExit += onSave;
            try
            {
                session.Load(path);
                Assert.True(session.IsInitialized());
                Assert.Equal(1, initialized);
                Assert.Equal("0.5", session.GetAttribute("volume", "bus_lindex_0"));

                // With writeNow false the change stays in memory until Save.
                session.SetAttribute("volume", "0.75", "bus_lindex_0", false);
                session.SetAttribute("color", "#FF0000FF", "preview", false);
                session.Save();
                Assert.Equal(1, saving);

                // This unsaved change is dropped when Load reads the file again, so volume comes
                // back as the saved 0.75, not 0.1.
                session.SetAttribute("volume", "0.1", "bus_lindex_0", false);
                session.Load(path);
                Assert.Equal("0.75", session.GetAttribute("volume", "bus_lindex_0"));
                Assert.Equal("True", session.GetAttribute("muted", "bus_lindex_0"));
                Assert.Equal("#FF0000FF", session.GetAttribute("color", "preview"));
                // A missing attribute or a missing element both give null.
                Assert.Null(session.GetAttribute("gain", "bus_lindex_0"));
                Assert.Null(session.GetAttribute("volume", "bus_lindex_1"));
            }
            finally
            {
                session.Initialized -= onInitialized;
                session.SaveForExit -= onSave;
                File.Delete(path);
            }
        }

        [Fact]
        public void SetAttributeWithWriteNowWritesTheFileAtOnce()
        {
            string path = Path.Combine(Path.GetTempPath(), "session-" + Guid.NewGuid() + ".xml");
            SessionHandler session = SessionHandler.GetSessionHandler();
            try
            {
                // Loading a path that doesn't exist leaves no file behind.
                session.Load(path);
                Assert.False(File.Exists(path));
                // With writeNow true the file is written at once, with no Save call.
                session.SetAttribute("volume", "0.25", "bus_lindex_0", true);
                Assert.Contains("volume=\"0.25\"", File.ReadAllText(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// A minimal serializer with one double property whose default is 1.0. m_serializationName
        /// names the session element its values go under.
        /// </summary>
        private class ViewSettings : DpSerializer
        {
            public static readonly DependencyProperty ZoomProperty =
                DependencyProperty.Register("Zoom", typeof(double), typeof(ViewSettings), new PropertyMetadata(1.0));

            // Initialize reads Color, which PresentationCore holds; Mono has none.
            public ViewSettings(string saveName) { m_serializationName = saveName; }
        }

        [Fact]
        public void NumbersAreSavedInTheCultureTheyAreReadBackWith()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // German formatting would write 1.5 as "1,5", so reading back "1.5" shows
                // SaveToSession formats numbers without the current culture. The property
                // registered as "Zoom" is stored as the lowercase attribute "zoom", and the
                // original culture is restored in finally.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                ViewSettings settings = new ViewSettings("viewsettings");
                settings.SetValue(ViewSettings.ZoomProperty, 1.5);
                settings.SaveToSession();
                Assert.Equal("1.5", SessionHandler.GetSessionHandler().GetAttribute("zoom", "viewsettings"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
