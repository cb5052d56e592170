/*
 * Shows a Microsoft.Win32 file dialog owned by a hidden, borderless host window rather than
 * directly by the main window. The host is owned by the main window and kept out of the taskbar.
 * It starts off-screen, then its Loaded handler moves it onto the primary display using
 * DisplayManager's current mode scaled by Display.PrimaryDpi. The dialog's result is passed back
 * unchanged, and the host is closed whether ShowDialog returns or throws.
 */
using System;
using Microsoft.Win32;
using System.Windows;
using Framework.UI.ExtensionMethods;

namespace Framework.UI.Graphics
{
    public static class DialogManager
    {
        /// <summary>
        /// Returns whatever FileDialog.ShowDialog returns: true, false or null.
        /// </summary>
        public static Nullable<Boolean> ShowDialogEx<T>(this T FileDialog, Uri iconUri = null) where T : FileDialog
        {
            // These sizes cap the host window and are also the size subtracted when centring it in
            // the Loaded handler.
            var DialogHeight = 720f;
            var DialogWidth = 1280f;
            Window DialogHost = new Window();
            DialogHost.MaxHeight = DialogHeight;
            DialogHost.MaxWidth = DialogWidth;
            DialogHost.WindowStartupLocation = WindowStartupLocation.Manual;
            DialogHost.WindowStyle = WindowStyle.None;
            DialogHost.ResizeMode = ResizeMode.NoResize;
            DialogHost.Visibility = Visibility.Hidden;
            DialogHost.ShowInTaskbar = false;
            // Far off-screen so the host does not flash at a visible spot before Loaded
            // repositions it; with Manual startup, Left and Top are honoured.
            DialogHost.Left = -15000;
            DialogHost.Owner = Application.Current.MainWindow;
            if (iconUri != null)
            {
                DialogHost.Icon = new System.Windows.Media.Imaging.BitmapImage(iconUri);
            }

            DialogHost.Loaded += (sender, e) =>
            {
                if (DisplayManager.PrimaryDisplay != null)
                {
                    var monitorMode = DisplayManager.PrimaryDisplay.CurrentDisplayMode;
                    if (monitorMode != null)
                    {
                        // Converts device pixels to scaled units. For example, at PrimaryDpi 150 a
                        // 2560-wide mode at left 0 gives width 1706.7, so Left becomes 853.3 - 640
                        // = 213.3.
                        var displayScale = Display.PrimaryDpi / 100.0f;
                        float left = monitorMode.Left / displayScale;
                        float top = monitorMode.Top / displayScale;
                        float width = monitorMode.Width / displayScale;
                        float height = monitorMode.Height / displayScale;

                        DialogHost.Left = ((left + width) / 2.0f) - (DialogWidth / 2.0);
                        DialogHost.Top = ((top + height) / 2.0f) - (DialogHeight / 2.0);
                    }
                }
            };

            DialogHost.Show();
            // Must follow Show, so that the host has a window handle and its Loaded handler has
            // placed it. The host is closed once the dialog returns.
            try
            {
                return FileDialog.ShowDialog(DialogHost);
            }
            finally
            {
                DialogHost.Close();
            }
        }
    }
}
