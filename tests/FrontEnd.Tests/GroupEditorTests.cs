/*
 * Tests for the group editor's settings: typed registry values through KeyPathPair, NdiConfig
 * saving to a JSON file while mirroring values into the registry, and MulticastModel validation.
 * The two classes that touch the shared registry keys and config file join the "Group editor"
 * collection. xUnit builds its GroupEditorFolders fixture once for that collection and runs those
 * classes one after another, not in parallel. MulticastModelTests only checks in-memory values and
 * stays outside the collection.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using PrisaDex.NdiGroupEditor;
using Xunit;

namespace FrontEnd.Tests
{
    /// <summary>
    /// Points the folders that Constants uses at a temporary folder before Constants first runs.
    /// Under Mono the common application-data folder is /usr/share and can't be moved.
    /// </summary>
    public class GroupEditorFolders
    {
        /// <summary>
        /// A Guid in the folder name gives each test run a fresh, empty folder. Environment
        /// variables are process-wide, so the change reaches every later reader in the test
        /// process.
        /// </summary>
        public GroupEditorFolders()
        {
            string root = Path.Combine(Path.GetTempPath(), "group-editor-" + Guid.NewGuid());
            Directory.CreateDirectory(root);
            Environment.SetEnvironmentVariable("AllUsersProfile", root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", root);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", root);
        }
    }

    /// <summary>
    /// Links the fixture to the collection name that both test classes carry in their Collection
    /// attribute.
    /// </summary>
    [CollectionDefinition("Group editor")]
    public class GroupEditorCollection : ICollectionFixture<GroupEditorFolders> { }

    [Collection("Group editor")]
    public class KeyPathPairTests
    {
        /// <summary>
        /// xUnit makes a new test class instance per test, so this pair is fetched again for each
        /// test.
        /// </summary>
        private readonly KeyPathPair pair = Constants.GetKeyPathPair(@"tcp\send");

        [Fact]
        public void ValuesAreWrittenAndReadBackByType()
        {
            // A bool is stored in the registry as the number 1 and read back as a bool.
            pair.SetValue("TestBool", true);
            Assert.Equal(1, pair.Key.GetValue("TestBool"));
            Assert.True(pair.GetValue<bool?>("TestBool", null));

            // "42" parses to 42, but "12a" fails to parse, so the given default 7 is returned
            // instead.
            pair.SetValue("TestNumber", "42");
            Assert.Equal(42, pair.GetValue<int?>("TestNumber", 7));
            pair.SetValue("TestNumber", "12a");
            Assert.Equal(7, pair.GetValue<int?>("TestNumber", 7));

            // Setting null removes the value, so a later read returns the caller's default;
            // TestBool is removed the same way at the end.
            pair.SetValue("TestNumber", null);
            Assert.Null(pair.Key.GetValue("TestNumber"));
            Assert.Equal("fallback", pair.GetValue<string>("TestNumber", "fallback"));
            pair.SetValue("TestBool", null);
        }
    }

    [Collection("Group editor")]
    public class NdiConfigTests
    {
        [Fact]
        public void SaveThenLoadGivesTheSameValuesKeepsOtherKeysAndMirrorsTheRegistry()
        {
            // The seeded machinename is a key this test never sets. It is checked after Save to
            // show that unrelated keys in the file survive.
            File.WriteAllText(Constants.NET_CONFIG_PATH, "{\"ndi\":{\"machinename\":\"studio\",\"groups\":{\"send\":\"Old,\"}}}");
            NdiConfig config = NdiConfig.Load();
            Assert.Equal("Old,", config.ndi.groups.send);
            config.ndi.groups.send = "Studio,Public,";
            config.ndi.groups.recv = "Public,";
            config.ndi.networks.ips = "10.0.0.5,";
            config.ndi.networks.discovery = "10.0.0.2";
            config.ndi.multicast.send.enable = true;
            config.ndi.multicast.send.ttl = 4;
            config.ndi.multicast.send.netmask = "255.255.255.0";
            config.ndi.multicast.send.netprefix = "239.1.0.0";
            config.ndi.tcp.recv.enable = false;
            config.ndi.unicast.recv.enable = true;
            // This single Save is what writes both the file and the registry mirror checked below.
            config.Save(true);

            Assert.Equal("studio", (string)JObject.Parse(File.ReadAllText(Constants.NET_CONFIG_PATH))["ndi"]["machinename"]);
            NdiConfig loaded = NdiConfig.Load();
            Assert.Equal("Studio,Public,", loaded.ndi.groups.send);
            Assert.Equal("Public,", loaded.ndi.groups.recv);
            Assert.Equal("10.0.0.5,", loaded.ndi.networks.ips);
            Assert.Equal("10.0.0.2", loaded.ndi.networks.discovery);
            Assert.True(loaded.ndi.multicast.send.enable);
            Assert.Equal(4, loaded.ndi.multicast.send.ttl);
            Assert.Equal("255.255.255.0", loaded.ndi.multicast.send.netmask);
            Assert.Equal("239.1.0.0", loaded.ndi.multicast.send.netprefix);
            Assert.False(loaded.ndi.tcp.recv.enable);
            Assert.True(loaded.ndi.unicast.recv.enable);

            // The registry mirror: the group values, a value equal to its default removed, and the
            // multicast values removed while multicast is off.
            Assert.Equal("Studio,Public,", Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\NDI\Groups", "Send", null));
            Assert.Equal("Public,", Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\NDI\Groups", "Receive", null));
            // An integer stays a number (TTL 4), and a false flag is stored as 0 rather than
            // removed.
            Assert.Equal(4, Constants.MULTI_SEND.Key.GetValue("TTL"));
            Assert.Equal(0, Constants.TCP_REC.Key.GetValue("Enable"));
            Assert.Null(Constants.UNI_REC.Key.GetValue("Enable"));

            loaded.ndi.multicast.send.enable = false;
            // Once multicast send is off, TTL, NetMask and NetPrefix leave the registry. The file
            // still keeps ttl 4.
            loaded.Save(false);
            Assert.Null(Constants.MULTI_SEND.Key.GetValue("TTL"));
            Assert.Null(Constants.MULTI_SEND.Key.GetValue("NetMask"));
            Assert.Null(Constants.MULTI_SEND.Key.GetValue("NetPrefix"));
            Assert.Equal(4, JObject.Parse(File.ReadAllText(Constants.NET_CONFIG_PATH))["ndi"]["multicast"]["send"].Value<int>("ttl"));

            // Without the file, each value comes from the registry, else its default.
            File.Delete(Constants.NET_CONFIG_PATH);
            NdiConfig fromRegistry = NdiConfig.Load();
            Assert.Equal("Studio,Public,", fromRegistry.ndi.groups.send);
            // The registry TTL was removed above, so ttl falls to its default 1. Unicast receive
            // Enable was never in the registry, so true here also comes from the default.
            Assert.Equal(1, fromRegistry.ndi.multicast.send.ttl);
            Assert.True(fromRegistry.ndi.unicast.recv.enable);
        }
    }

    public class MulticastModelTests
    {
        /// <summary>
        /// Inputs stay strings as the user would type them, so IsValid handles both parsing and
        /// range checks.
        /// </summary>
        private static MulticastModel Model(string prefix, string mask, string ttl)
        {
            return new MulticastModel() { NetPrefix = prefix, NetMask = mask, TTL = ttl };
        }

        [Fact]
        public void IsValidChecksPrefixMaskAndTtl()
        {
            Assert.True(Model("239.255.0.0", "255.255.0.0", "1").IsValid);
            Assert.True(Model("224.0.0.0", "255.255.255.0", "255").IsValid);
            Assert.False(Model("240.0.0.0", "255.255.0.0", "1").IsValid);
            Assert.False(Model("223.255.0.0", "255.255.0.0", "1").IsValid);
            Assert.False(Model("239.255.0", "255.255.0.0", "1").IsValid);
            Assert.False(Model("239.255.0.0", "255.0.255.0", "1").IsValid);
            Assert.False(Model("239.255.0.0", "255.255.0.0", "0").IsValid);
            Assert.False(Model("239.255.0.0", "255.255.0.0", "256").IsValid);
        }
    }
}
