using System.Windows;

namespace Framework.UI.Localization
{
    public static class LocalizedString
    {
        /// <summary>
        /// The string resource of that key in the application's resources; the key itself when
        /// there is none.
        /// </summary>
        public static string GetStringResource(string key)
        {
            return Application.Current?.TryFindResource(key) as string ?? key;
        }
    }
}
