using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PrisaDex.NdiGroupEditor
{
    /// <summary>
    /// The NDI settings that the editor changes, under the key names of ndi-config.v1.json, and
    /// mirrored into the registry keys that Constants opens.
    /// </summary>
    public class NdiConfig
    {
        public NdiSection ndi = new NdiSection();

        public class NdiSection
        {
            public GroupsSection groups = new GroupsSection();
            public NetworksSection networks = new NetworksSection();
            public MulticastSection multicast = new MulticastSection();
            public TransportSection unicast = new TransportSection();
            public TransportSection tcp = new TransportSection();
        }

        public class GroupsSection
        {
            [RegistryName("Send"), DefaultValue("")]
            public string send;
            [RegistryName("Receive"), DefaultValue("")]
            public string recv;
        }

        public class NetworksSection
        {
            [RegistryName("IPs"), DefaultValue("")]
            public string ips;
            [RegistryName("Discovery"), DefaultValue(null)]
            public string discovery;
        }

        public class MulticastSection
        {
            public MulticastSendSection send = new MulticastSendSection();
        }

        public class MulticastSendSection
        {
            [RegistryName("Enable"), DefaultValue(false)]
            public bool? enable;
            [RegistryName("TTL"), DefaultValue(1)]
            public int? ttl;
            [RegistryName("NetMask"), DefaultValue("255.255.0.0")]
            public string netmask;
            [RegistryName("NetPrefix"), DefaultValue("239.255.0.0")]
            public string netprefix;
        }

        public class TransportSection
        {
            public ReceiveSection recv = new ReceiveSection();
        }

        public class ReceiveSection
        {
            [RegistryName("Enable"), DefaultValue(true)]
            public bool? enable;
        }

        /// <summary>
        /// Reads Constants.NET_CONFIG_PATH (a missing or unreadable file leaves every value unset),
        /// then fills each unset value from the registry, or its default.
        /// </summary>
        public static NdiConfig Load()
        {
            var config = new NdiConfig();
            try
            {
                JsonConvert.PopulateObject(File.ReadAllText(Constants.NET_CONFIG_PATH), config);
            }
            catch (Exception)
            {
                config = new NdiConfig();
            }

            MethodInfo getValue = typeof(KeyPathPair).GetMethod("GetValue");
            foreach (var section in config.RegistrySections())
            {
                KeyPathPair pair = Constants.GetKeyPathPair(section.Key);
                foreach (FieldInfo field in RegistryFields(section.Value).Where(f => f.GetValue(section.Value) == null))
                {
                    object value = getValue.MakeGenericMethod(field.FieldType).Invoke(pair, new[] { RegistryName(field), DefaultOf(field) });
                    field.SetValue(section.Value, value);
                }
            }
            return config;
        }

        /// <summary>
        /// Writes the file, keeping the keys that are not modelled here, and mirrors the values into
        /// the registry: a value equal to its default is removed, and so are the multicast send
        /// values other than enable when multicast is off.
        /// </summary>
        public void Save(bool multicastEnabled)
        {
            JObject file;
            try
            {
                file = JObject.Parse(File.ReadAllText(Constants.NET_CONFIG_PATH));
            }
            catch (Exception)
            {
                file = new JObject();
            }
            WriteSection(file, this);
            File.WriteAllText(Constants.NET_CONFIG_PATH, file.ToString());

            foreach (var section in RegistrySections())
            {
                KeyPathPair pair = Constants.GetKeyPathPair(section.Key);
                foreach (FieldInfo field in RegistryFields(section.Value))
                {
                    object value = field.GetValue(section.Value);
                    if (Equals(value, DefaultOf(field)) ||
                        (!multicastEnabled && section.Value == ndi.multicast.send && field.Name != "enable"))
                    {
                        value = null;
                    }
                    pair.SetValue(RegistryName(field), value);
                }
            }
        }

        /// <summary>
        /// Each section that the registry mirrors, by the lower-case path of its key.
        /// </summary>
        private Dictionary<string, object> RegistrySections()
        {
            return new Dictionary<string, object>
            {
                { "groups", ndi.groups },
                { "networks", ndi.networks },
                { @"tcp\receive", ndi.tcp.recv },
                { @"unicast\receive", ndi.unicast.recv },
                { @"multicast\send", ndi.multicast.send }
            };
        }

        private static IEnumerable<FieldInfo> RegistryFields(object section)
        {
            return section.GetType().GetFields().Where(f => f.GetCustomAttribute<RegistryNameAttribute>() != null);
        }

        private static string RegistryName(FieldInfo field)
        {
            return field.GetCustomAttribute<RegistryNameAttribute>().Name;
        }

        private static object DefaultOf(FieldInfo field)
        {
            return field.GetCustomAttribute<DefaultValueAttribute>()?.Value;
        }

        /// <summary>
        /// Sets each value of the section in the JSON node, removing the unset ones, and goes down
        /// into the sections it holds.
        /// </summary>
        private static void WriteSection(JObject node, object section)
        {
            foreach (FieldInfo field in section.GetType().GetFields())
            {
                object value = field.GetValue(section);
                if (field.GetCustomAttribute<RegistryNameAttribute>() == null)
                {
                    if (!(node[field.Name] is JObject child))
                    {
                        child = new JObject();
                        node[field.Name] = child;
                    }
                    WriteSection(child, value);
                }
                else if (value == null)
                {
                    node.Remove(field.Name);
                }
                else
                {
                    node[field.Name] = JToken.FromObject(value);
                }
            }
        }
    }
}
