/*
 * Opens or creates eight registry keys under HKEY_CURRENT_USER\SOFTWARE\NDI, pairs each with its
 * path in a KeyPathPair, and makes sure three config directories exist. All of this happens once,
 * in the static constructor, on first use of Constants. Callers find a pair with GetKeyPathPair
 * and then read and write values through its GetValue and SetValue. Those two methods convert
 * between registry DWORDs or strings and nullable bool or int values. The directory strings are
 * static field initializers, so they are already set when the constructor body calls
 * validateDirectories.
 */
using Microsoft.Win32;

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using static System.Windows.Forms.MessageBox;
using static System.Windows.Forms.MessageBoxIcon;

namespace PrisaDex.NdiGroupEditor
{
    public static class Constants
    {
        /// <summary>
        /// Path: SOFTWARE\NDI\Groups
        /// </summary>
        private const string GROUPS_REG_PATH = @"SOFTWARE\NDI\Groups";
        private const string NETWORKS_REG_PATH = @"SOFTWARE\NDI\Networks";
        private const string TCP_SEND_REG_PATH = @"SOFTWARE\NDI\TCP\Send";
        private const string TCP_REC_REG_PATH = @"SOFTWARE\NDI\TCP\Receive";
        private const string UNI_SEND_REG_PATH = @"SOFTWARE\NDI\Unicast\Send";
        private const string UNI_REC_REG_PATH = @"SOFTWARE\NDI\Unicast\Receive";
        private const string MULTI_SEND_REG_PATH = @"SOFTWARE\NDI\Multicast\Send";
        private const string MULTI_REC_REG_PATH = @"SOFTWARE\NDI\Multicast\Receive";

        /// <summary>
        /// Raw keys exist only to build the public pairs below. A key is null when
        /// OpenOrCreateSubKey failed, and KeyPathPair then tries once more to create it.
        /// </summary>
        private static readonly RegistryKey GROUPS_REG_KEY;
        private static readonly RegistryKey UNI_REC_REG_KEY;
        private static readonly RegistryKey TCP_REC_REG_KEY;
        private static readonly RegistryKey NETWORKS_REG_KEY;
        private static readonly RegistryKey UNI_SEND_REG_KEY;
        private static readonly RegistryKey TCP_SEND_REG_KEY;
        private static readonly RegistryKey MULTI_REC_REG_KEY;
        private static readonly RegistryKey MULTI_SEND_REG_KEY;


        public static readonly KeyPathPair GROUPS;
        public static readonly KeyPathPair TCP_REC;
        public static readonly KeyPathPair UNI_REC;
        public static readonly KeyPathPair UNI_SEND;
        public static readonly KeyPathPair NETWORKS;
        public static readonly KeyPathPair TCP_SEND;
        public static readonly KeyPathPair MULTI_REC;
        public static readonly KeyPathPair MULTI_SEND;


        /// <summary>
        /// If AllUsersProfile is unset, the null concatenates as empty and the path starts at
        /// "\ZennoNia\NDI\" on the current drive.
        /// </summary>
        private static readonly string NDI_CONFIG_DIR = Environment.GetEnvironmentVariable("AllUsersProfile") + @"\ZennoNia\NDI\";
        /// <summary>
        /// Memos go under the per-user ApplicationData folder, while plugin config goes under the
        /// machine-wide CommonApplicationData folder.
        /// </summary>
        private static readonly string MEMO_CONFIG_DIR = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\ZennoNia\";
        private static readonly string PLUGIN_CONFIG_DIR = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\ZennoNia\NDI\";

        public static readonly string MEMO_CONFIG_PATH = MEMO_CONFIG_DIR + @"ndiMemos.xml";
        public static readonly string NET_CONFIG_PATH = NDI_CONFIG_DIR + @"ndi-config.v1.json";
        public static readonly string PLUGIN_CONFIG_PATH = PLUGIN_CONFIG_DIR + @"ndi-plugins.v1.json";

        /// <summary>
        /// Static constructors are supposed to run once per app.
        /// </summary>
        static Constants()
        {
            // ReadWriteSubTree is requested so that DeleteValue on these keys has write access
            // later.
            GROUPS_REG_KEY = OpenOrCreateSubKey(GROUPS_REG_PATH, RegistryKeyPermissionCheck.ReadWriteSubTree);
            UNI_REC_REG_KEY = OpenOrCreateSubKey(UNI_REC_REG_PATH, RegistryKeyPermissionCheck.ReadWriteSubTree);
            TCP_REC_REG_KEY = OpenOrCreateSubKey(TCP_REC_REG_PATH, RegistryKeyPermissionCheck.ReadWriteSubTree);
            NETWORKS_REG_KEY = OpenOrCreateSubKey(NETWORKS_REG_PATH, RegistryKeyPermissionCheck.ReadWriteSubTree);
            UNI_SEND_REG_KEY = OpenOrCreateSubKey(UNI_SEND_REG_PATH, RegistryKeyPermissionCheck.ReadWriteSubTree);
            TCP_SEND_REG_KEY = OpenOrCreateSubKey(TCP_SEND_REG_PATH, RegistryKeyPermissionCheck.ReadWriteSubTree);
            MULTI_REC_REG_KEY = OpenOrCreateSubKey(MULTI_REC_REG_PATH, RegistryKeyPermissionCheck.ReadWriteSubTree);
            MULTI_SEND_REG_KEY = OpenOrCreateSubKey(MULTI_SEND_REG_PATH, RegistryKeyPermissionCheck.ReadWriteSubTree);

            GROUPS = new KeyPathPair(GROUPS_REG_PATH, GROUPS_REG_KEY);
            TCP_REC = new KeyPathPair(TCP_REC_REG_PATH, TCP_REC_REG_KEY);
            UNI_REC = new KeyPathPair(UNI_REC_REG_PATH, UNI_REC_REG_KEY);
            UNI_SEND = new KeyPathPair(UNI_SEND_REG_PATH, UNI_SEND_REG_KEY);
            NETWORKS = new KeyPathPair(NETWORKS_REG_PATH, NETWORKS_REG_KEY);
            TCP_SEND = new KeyPathPair(TCP_SEND_REG_PATH, TCP_SEND_REG_KEY);
            MULTI_REC = new KeyPathPair(MULTI_REC_REG_PATH, MULTI_REC_REG_KEY);
            MULTI_SEND = new KeyPathPair(MULTI_SEND_REG_PATH, MULTI_SEND_REG_KEY);

            // Directory.CreateDirectory does nothing for a directory that already exists. An
            // exception here escapes the static constructor and surfaces as a
            // TypeInitializationException wherever Constants is first touched.
            validateDirectories();
        }

        /// <summary>
        /// Gets the key path pair matching to its respective path.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static KeyPathPair GetKeyPathPair(string path)
        {
            // Reflection collects every public static KeyPathPair field, so a new pair field is
            // searched without changes here.
            var keyPathFields = typeof(Constants).GetFields().Where(x => x.FieldType == typeof(KeyPathPair) && x.IsStatic && x.IsPublic).ToArray();
            foreach (FieldInfo field in keyPathFields)
            {
                var keyPair = field.GetValue(null) as KeyPathPair;
                // The first pair whose path contains the argument is returned, in the order
                // GetFields yields the fields. For example, "groups" matches only GROUPS, while
                // "receive" matches TCP_REC, UNI_REC and MULTI_REC. The method returns null when
                // nothing matches.
                if (keyPair != null && keyPair.CheckPath(path))
                {
                    return keyPair;
                }
            }
            return null;
        }

        /// <summary>
        /// Used to make sure local environment is set up for NDI.
        /// </summary>
        private static void validateDirectories()
        {
            Directory.CreateDirectory(NDI_CONFIG_DIR);
            Directory.CreateDirectory(MEMO_CONFIG_DIR);
            Directory.CreateDirectory(PLUGIN_CONFIG_DIR);
        }

        /// <summary>
        /// Used for opening the current key with the requested permissions.
        /// If the key does not exist, we then attempt to create it.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="permissionCheck"></param>
        /// <returns></returns>
        private static RegistryKey OpenOrCreateSubKey(string name, RegistryKeyPermissionCheck permissionCheck)
        {
            try
            {
                // OpenSubKey returns null for a missing key, and only then is CreateSubKey called.
                var regKey = Registry.CurrentUser.OpenSubKey(name, permissionCheck);
                if (regKey == null)
                {
                    regKey = Registry.CurrentUser.CreateSubKey(name, permissionCheck);
                }
                return regKey;
            }
            catch
            {
                // Any exception shows a Windows Forms message box and yields null, and the static
                // constructor goes on with the remaining keys.
                Show("Unabled to edit registry. Please make sure {Current User}\\SOFTWARE\\NDI exists and has full permissions.");
                return null;
            }
        }
    }

    /// <summary>
    /// Path: The registry path of the key.
    /// Key: The registry key at Path location.
    /// </summary>
    public class KeyPathPair
    {
        public string Path { get; }
        public RegistryKey Key { get; private set; }
        public KeyPathPair(string path, RegistryKey key)
        {
            this.Key = key;
            this.Path = path;
            validate();
        }

        /// <summary>
        /// Creates the key from our path when it is missing.
        /// </summary>
        private void validate()
        {
            if (Key == null)
            {
                // This second attempt uses CreateSubKey's default permission check. If it throws,
                // the exception escapes the constructor and, for the pairs in Constants, the
                // static constructor.
                Key = Registry.CurrentUser.CreateSubKey(Path);
            }
        }

        /// <summary>
        /// Used to see if the passed in path is present in our path.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool CheckPath(string path)
        {
            // Only the stored path is lowercased, so the argument must already be lowercase. For
            // example, "software\ndi\tcp\send" contains "tcp\send", but "TCP" never matches.
            return Path.ToLower().Contains(path);
        }

        /// <summary>
        /// Used when setting values in the registry.
        /// </summary>
        /// <param name="registryName"></param>
        /// <param name="value"></param>
        public void SetValue(string registryName, object value)
        {
            if (value == null)
            {
                try
                {
                    // An exception from DeleteValue, as when the value does not exist, is
                    // swallowed, so clearing is idempotent.
                    Key.DeleteValue(registryName);
                }
                catch (Exception)
                {

                }

                return;
            }

            if (value.GetType() == typeof(bool) && ((bool?)value).HasValue)
            {
                // Registry.SetValue reopens the key by its full name, for example
                // "HKEY_CURRENT_USER\SOFTWARE\NDI\Groups", instead of writing through Key.
                Registry.SetValue(Key.ToString(), registryName, ((bool?)value).Value ? 1 : 0);
            }
            else
            {
                Registry.SetValue(Key.ToString(), registryName, value);
            }

        }

        /// <summary>
        /// Used when getting values from the registry.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="registryName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public T GetValue<T>(string registryName, object defaultValue)
        {
            // The fallback is default(T), replaced by defaultValue only when that value is a T. A
            // boxed bool passes the "is bool?" test.
            T result = default(T);

            if (defaultValue != null && defaultValue is T)
            {
                result = (T) defaultValue;
            }

            var value = Key.GetValue(registryName, null);
            // A missing value or a value whose text is empty returns the fallback.
            if (value == null || value.ToString() == string.Empty)
            {
                return result;
            }

            // A DWORD is read as bool? (nonzero means true) or as int?. For example, a stored 1
            // gives true for bool? and 1 for int?.
            if (value is int @int)
            {
                if (typeof(T) == typeof(bool?))
                {
                    return (T)(object)(@int != 0);
                }
                if (typeof(T) == typeof(int?))
                {
                    return (T)(object)@int;
                }
            }
            else if (value is string @string && typeof(T) == typeof(int?))
            {
                // A string is parsed for int?. For example, "42" gives 42, while "abc" gives the
                // fallback.
                if (!int.TryParse(@string, out int stringAsInt))
                {
                    return result;
                }
                else
                {
                    return (T)(object)stringAsInt;
                }
            }

            // Every other combination is a direct cast, which throws InvalidCastException when the
            // stored type differs from T, for example a DWORD read as string.
            return (T)value;
        }
    }
}
