/*
 * Drives a WPF editor for NDI group, network and multicast settings. On construction it ensures
 * the per-user NDI registry key exists, then fills the bound NdiGroupManager lists from three
 * sources: an XML memo file, an optional plugin JSON file of remote devices, and the loaded
 * NdiConfig. The new, edit and delete handlers then change those lists in memory. SaveChanges
 * writes the lists back to the memo XML, the plugin JSON and NdiConfig, in that order, before
 * closing the window. Saving must run after loading, since it rewrites sections of a memo file
 * that loading creates when it is missing.
 */
#region Using Directives

using Components.UI.WindowedControls;

using Framework.UI;

using Microsoft.Win32;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Xml.Linq;

#endregion

namespace PrisaDex.NdiGroupEditor
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow:Window
	{
		/// <summary>
		/// Field initializers run before this body, so NdiConfig.Load has already run by the time
		/// the registry check happens.
		/// </summary>
		public MainWindow()
		{
			// check if the ndi runtime keys are present in the current user's registry
			try {
				// Opening the key for writing fails with an exception when the user lacks write
				// access, which sends control to the administrator message below.
				var testRegistryKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\NDI", writable:true);

				if (testRegistryKey == null) {
					// A missing key is created so later writes to the NDI settings have a key to
					// write into.
					Registry.CurrentUser.CreateSubKey("SOFTWARE\\NDI", RegistryKeyPermissionCheck.ReadWriteSubTree);
				} else {
					testRegistryKey.Close();
				}
			} catch {
				// message box stating launch as administrator
				MessageBox.Show(
					"Please launch as Administrator.\nNDI Access Manager failed to access NDI registry.", "Requires Permissions",
					MessageBoxButton.OK, MessageBoxImage.Exclamation);
					
				// close down the application and get back to work
				Application.Current.Shutdown();
				// The return stops InitializeComponent and data loading from running once shutdown
				// has been requested.
				return;
			}
			
			// InitializeComponent must come first, because initializeData sets controls such as
			// ReceiveModeComboBox and the discovery server fields.
			InitializeComponent();
			try {
				// A file that can't be read is named to the user and the application closes, as
				// the lists would be partly filled and saving them would drop the rest.
				initializeData();	
			} catch(Exception ex) {
				// The exception text is appended so the user can see which file or value could not
				// be read.
				MessageBox.Show(
					"NDI Access Manager failed to read its configuration.\n" + ex.Message, "Configuration Error",
					MessageBoxButton.OK, MessageBoxImage.Exclamation);
				Application.Current.Shutdown();
			}

			
		}
		
		/// <summary>
		/// Holds the NDI settings that are read during loading and written back by SaveChanges; it
		/// is created when the window is constructed.
		/// </summary>
		private readonly NdiConfig NdiConfig = NdiConfig.Load();
		/// <summary>
		/// Becomes the window's DataContext, so the list views and multicast fields bind to its
		/// collections and MulticastData.
		/// </summary>
		private readonly NdiGroupManager ndiGroupManager = new NdiGroupManager();
		/// <summary>
		/// Maps a receive group name to its memo text; filled only by initializeMemoData and read
		/// through memoLookup.
		/// </summary>
		private readonly Dictionary<string, string> memoRecDictionary = new Dictionary<string, string>();
		/// <summary>
		/// Maps an output group name to its memo text, filled the same way as the receive
		/// dictionary.
		/// </summary>
		private readonly Dictionary<string, string> memoSendDictionary = new Dictionary<string, string>();
		
		private void initializeMemoData()
		{
			// Both dictionaries are seeded with the Public memo first, so a file entry for Public
			// replaces it rather than being added twice.
			memoRecDictionary.Add("Public", "All ungrouped NDI sources");
			memoSendDictionary.Add("Public", "All ungrouped NDI sources");
			// When there is no memo file, one is created with empty output, receive and network
			// sections. This lets SaveChanges load it and find all three elements later.
			if(!File.Exists(Constants.MEMO_CONFIG_PATH)) {
				var root = new XElement("ndi_group_memos");
				root.Add(new XElement("output"));
				root.Add(new XElement("receive"));
				root.Add(new XElement("network"));
				new XDocument(root).Save(Constants.MEMO_CONFIG_PATH);
				return;
			}
			
			// Each memo element carries a group attribute and a text attribute; a missing
			// attribute is read as an empty string.
			var xDocument = XDocument.Load(Constants.MEMO_CONFIG_PATH);

			var outputCollection =
				xDocument.Element("ndi_group_memos")?.Element("output")?.Descendants("memo");

			for (var index = 0; index < outputCollection.Count(); ++index) {
				var memo = outputCollection.ElementAt(index);

				var group = memo.Attribute("group")?.Value ?? string.Empty;
				var text = memo.Attribute("text")?.Value ?? string.Empty;
				// Duplicate group names are not an error; the last memo in the file for a name
				// wins.
				if (memoSendDictionary.ContainsKey(group))
					memoSendDictionary[group] = text;
				else
					memoSendDictionary.Add(group, text);
			}
			
			var receiveCollection =
				xDocument.Element("ndi_group_memos")?.Element("receive")?.Descendants("memo");

			for (var index = 0; index < receiveCollection.Count(); ++index) {
				var memo = receiveCollection.ElementAt(index);

				var group = memo.Attribute("group")?.Value ?? string.Empty;
				var text = memo.Attribute("text")?.Value ?? string.Empty;
				if (memoRecDictionary.ContainsKey(group))
					memoRecDictionary[group] = text;
				else
					memoRecDictionary.Add(group, text);
			}

			// A missing network section makes the sequence null and Count throw; the catch adds an
			// empty network element and saves the file, so the next save finds it.
			try {
				var networkCollection = xDocument.Element("ndi_group_memos")?.Element("network")?.Descendants("memo");
				for (var index = 0; index < networkCollection.Count(); ++index) {
					var networkMemo = networkCollection.ElementAt(index);

					var useSecureConnection = false;
					var ip = networkMemo.Attribute("ip")?.Value ?? string.Empty;
					var deviceName = networkMemo.Attribute("device_name")?.Value ?? string.Empty;
					var deviceChannel = networkMemo.Attribute("device_channel")?.Value ?? string.Empty;
					// A missing or non-numeric device_type leaves deviceType at 0, and a missing
					// use_security leaves the connection marked not secure.
					int.TryParse(networkMemo.Attribute("device_type")?.Value, out var deviceType);
					bool.TryParse(networkMemo.Attribute("use_security")?.Value, out useSecureConnection);

					// The stored IP is kept as the encoded IP only when the entry is marked
					// secure.
					var encodedIp = useSecureConnection ? ip : null;
					ndiGroupManager.NetworkList.Add(
						new NetworkModel(ip, deviceName, deviceChannel, (NetworkDeviceType) deviceType, useSecureConnection, encodedIp));
				}
			} catch {
				xDocument.Element("ndi_group_memos").Add(new XElement("network"));
				xDocument.Save(Constants.MEMO_CONFIG_PATH);
			}
		}

		/// <summary>
		/// Reads remote devices from the Sources object of the plugin JSON and appends them to
		/// NetworkList, after any devices already added from the memo file.
		/// </summary>
		private void initializeRemoteDeviceConfig()
		{
			// Without the plugin file, no remote devices are loaded and the method does nothing.
			if (File.Exists(Constants.PLUGIN_CONFIG_PATH)) {
				var json = File.ReadAllText(Constants.PLUGIN_CONFIG_PATH);
				var jsonDataProfiles = JObject.Parse(json);

				if (jsonDataProfiles["Sources"] is JObject source)
					foreach (var remoteDevice in source) {
						var remoteDeviceData = remoteDevice.Value as JObject;
						var deviceType = 0;
						try {
							// A missing Device_Type makes the cast throw, and the empty catch
							// keeps the default of 0.
							deviceType = (int) remoteDeviceData.GetValue("Device_Type");
						} catch {
						}

						// SaveChanges writes Use_Security as a JSON boolean, and its string form
						// is "True". The case-insensitive comparison accepts that value as well as
						// a quoted "true".
						var useSecureConnection = string.Equals((string) remoteDeviceData.GetValue("Use_Security"), "true",
							StringComparison.OrdinalIgnoreCase);
						var ip = (string) remoteDeviceData.GetValue("IP");
						var displayIp = (string) remoteDeviceData.GetValue("Display_IP");
						var deviceName = (string) remoteDeviceData.GetValue("Device_Name");
						var deviceChannel = (string) remoteDeviceData.GetValue("Device_Channel");

						// For secure devices the IP field holds the encoded address, so the
						// readable Display_IP is shown. The encoded value is kept separately, so
						// saving can write it back unchanged.
						var parsedIp = useSecureConnection ? displayIp : ip;
						var encodedIp = useSecureConnection ? ip : null;

						var remoteDeviceModel =
							new NetworkModel(parsedIp, deviceName, deviceChannel, (NetworkDeviceType) deviceType, useSecureConnection, encodedIp);
						ndiGroupManager.NetworkList.Add(remoteDeviceModel);
					}
			}
		}
		
		/// <summary>
		/// Returns the memo for a group name in the output or receive dictionary, or an empty
		/// string when none is recorded.
		/// </summary>
		string memoLookup(string key, GroupType type)
		{
			if (type == GroupType.Output && memoSendDictionary.ContainsKey(key))
				return memoSendDictionary[key];
			if (type == GroupType.Receive && memoRecDictionary.ContainsKey(key))
				return memoRecDictionary[key];
			return string.Empty;
		}

		private void initializeData()
		{
			// Memos are loaded before the group lists are built, because each group takes its memo
			// through memoLookup.
			initializeMemoData();
			initializeRemoteDeviceConfig();

			// An empty or missing group string yields a single Public group, matching the Public
			// memo SaveChanges writes when a list is empty.
			if (string.IsNullOrEmpty(NdiConfig.ndi.groups.recv))
				ndiGroupManager.ReceiveList.Add(new GroupModel("Public", "All ungrouped NDI sources", GroupType.Receive));
			else {

				// Saved strings end with a comma, so "Public,Studio," splits into "Public",
				// "Studio" and an empty entry; the filter drops the empty one before trimming.
				foreach (var item in NdiConfig.ndi.groups.recv.Split(',').Where(x => !string.IsNullOrEmpty(x))) {
					var t = item.Trim(',').Trim();
					ndiGroupManager.ReceiveList.Add(new GroupModel(t, memoLookup(t, GroupType.Receive), GroupType.Receive));
				}

			}

			if (string.IsNullOrEmpty(NdiConfig.ndi.groups.send))
			    ndiGroupManager.OutputList.Add(new GroupModel("Public", "All ungrouped NDI sources", GroupType.Output));
			else {
				
				foreach (var item in NdiConfig.ndi.groups.send.Split(',').Where(x => !string.IsNullOrEmpty(x))) {
					var t = item.Trim(',').Trim();
					ndiGroupManager.OutputList.Add(new GroupModel(t, memoLookup(t, GroupType.Output), GroupType.Output));
				}

			}

			// A missing TTL is shown as "1", the same fallback SaveChanges uses when the TTL text
			// cannot be parsed.
			ndiGroupManager.MulticastData.TTL = (NdiConfig.ndi.multicast.send.ttl ?? 1).ToString();

			ndiGroupManager.MulticastData.NetMask = NdiConfig.ndi.multicast.send.netmask;
			ndiGroupManager.MulticastData.NetPrefix = NdiConfig.ndi.multicast.send.netprefix;
			ndiGroupManager.MulticastData.IsEnabled = NdiConfig.ndi.multicast.send.enable ?? false;
			
			// The four combo indexes are: 0 for TCP and unicast both on, or both unset; 1 for
			// unicast only; 2 for TCP only; 3 for neither. For example, unicast true with TCP
			// unset selects 1. SaveChanges maps index 1 back to unicast true and TCP false.
			if (NdiConfig.ndi.unicast.recv.enable == true && NdiConfig.ndi.tcp.recv.enable == true ||
			    NdiConfig.ndi.unicast.recv.enable == null && NdiConfig.ndi.tcp.recv.enable == null) {
				ReceiveModeComboBox.SelectedIndex = 0;
			} else if (NdiConfig.ndi.unicast.recv.enable == true) {
				ReceiveModeComboBox.SelectedIndex = 1;
			} else if (NdiConfig.ndi.tcp.recv.enable == true) {
				ReceiveModeComboBox.SelectedIndex = 2;
			} else {
				ReceiveModeComboBox.SelectedIndex = 3;
			}

			// The discovery value is an object; only a string is shown in the text box, and any
			// other non-null value leaves both controls as they are.
			var discoveryServer = NdiConfig.ndi.networks.discovery;
			if (discoveryServer == null) {
				UseDiscoveryServerCheckBox.IsChecked = false;
			} else if (discoveryServer is string discoveryServerIP) {
				DiscoveryServerIPTextBox.Text = discoveryServerIP;
				UseDiscoveryServerCheckBox.IsChecked = true;
			}
			
			// DataContext is set last, so bindings see the fully filled lists.
			DataContext = ndiGroupManager;
		}

		/// <summary>
		/// Returns false and shows an error when the name already exists in the chosen list. The
		/// match is case-sensitive, so "Studio" and "studio" are treated as different names.
		/// </summary>
		private bool validate(GroupType type, string key)
		{
			// check output
			if (type == GroupType.Output) {
				foreach (var item in ndiGroupManager.OutputList)
					if (item.Name.Equals(key)) {
						DialogModel.OpenDialog(
							new DisplayWarningDialogNoCancel("Error", "\"" + key + "\" already exists in the output group list."),
							Application.Current.MainWindow);
						return false;
					}
			}
			
			// check receive
			if (type == GroupType.Receive) {
				foreach (var item in ndiGroupManager.ReceiveList)
					if (item.Name.Equals(key)) {
						DialogModel.OpenDialog(new DisplayWarningDialogNoCancel("Error", "\"" + key + "\" already exists in the receive group list."),
							Application.Current.MainWindow);
						return false;
					}
			}
			
			return true;
		}
		
		/// <summary>
		/// Opens the edit dialog for a list item. On OK, it replaces the original item with the
		/// returned model at the same index, so the list order is kept.
		/// </summary>
		public void OpenEditDialog(BaseModel model)
		{
			if(DialogModel.OpenDialog(model, Application.Current.MainWindow) is BaseModel m)
			{
	            m.Close();
	            if (m.DialogResult == true) {
					if (m is GroupModel groupModel) {
						if (groupModel.GroupType == GroupType.Output) {
							// Duplicates are checked only when the name changed; otherwise the
							// group would clash with its own entry.
							if (groupModel.Name != ((GroupModel) model).Name && !validate(GroupType.Output, groupModel.Name))
								return;
							var outputGroupIndex = ndiGroupManager.OutputList.IndexOf((GroupModel) model);
							ndiGroupManager.OutputList.RemoveAt(outputGroupIndex);
							ndiGroupManager.OutputList.Insert(outputGroupIndex, groupModel);
						} else {
							if (groupModel.Name != ((GroupModel) model).Name && !validate(GroupType.Receive, groupModel.Name))
								return;
							var receiveGroupIndex = ndiGroupManager.ReceiveList.IndexOf((GroupModel) model);
							ndiGroupManager.ReceiveList.RemoveAt(receiveGroupIndex);
							ndiGroupManager.ReceiveList.Insert(receiveGroupIndex, groupModel);
						}
					} else if (m is NetworkModel networkModel) {
						// Network entries are replaced without a duplicate check.
						var remoteDeviceIndex = ndiGroupManager.NetworkList.IndexOf((NetworkModel) model);
						ndiGroupManager.NetworkList.RemoveAt(remoteDeviceIndex);
						ndiGroupManager.NetworkList.Insert(remoteDeviceIndex, networkModel);
					}
				}
			}
		}
		
		/// <summary>
		/// The button's name picks the list: names containing Output or Receive create a group of
		/// that type, and any other button creates a network entry.
		/// </summary>
		public void OnNewItemClicked(object sender, RoutedEventArgs args)
		{
			var buttonName = ((Button) sender).Name;

			BaseModel m = null;
			if (buttonName.Contains("Output"))
				m = new GroupModel(GroupType.Output);
			else if (buttonName.Contains("Receive"))
				m = new GroupModel(GroupType.Receive);
			else	
				m = new NetworkModel();

			if(DialogModel.OpenDialog(m, Application.Current.MainWindow) is BaseModel model) {
				if (model.DialogResult == true) {
					if (model is GroupModel groupModel) {
						if (groupModel.GroupType == GroupType.Output) {
							if (!validate(GroupType.Output, groupModel.Name))
								return;
							ndiGroupManager.OutputList.Add(groupModel);
						} else {
							if (!validate(GroupType.Receive, groupModel.Name))
								return;
							ndiGroupManager.ReceiveList.Add(groupModel);
						}
					} else if (model is NetworkModel networkModel) {
						ndiGroupManager.NetworkList.Add(networkModel);
					}
				}
			}
		}
		
		public void OnEditItemClicked(object sender, RoutedEventArgs args)
		{
			var buttonName = ((Button) sender).Name;

			BaseModel m = null;
			// The selected index is used directly as a list index, so each list view must show its
			// collection in the same order without sorting or filtering.
			if (buttonName.Contains("Output") && outputListView.SelectedIndex > -1)
				m = ndiGroupManager.OutputList[outputListView.SelectedIndex];
			else if (buttonName.Contains("Receive") && receiveListView.SelectedIndex > -1)
				m = ndiGroupManager.ReceiveList[receiveListView.SelectedIndex];
			else if (buttonName.Contains("Network") && networkListView.SelectedIndex > -1)
				m = ndiGroupManager.NetworkList[networkListView.SelectedIndex];

			// Nothing happens when no row is selected in the list that matches the button.
			if (m != null) {
				OpenEditDialog(m);
			}
		}

		public void OnDeleteItemClicked(object sender, RoutedEventArgs args)
		{
			var buttonName = ((Button) sender).Name;

			// Removes the selected row straight away, with no confirmation.
			if (buttonName.Contains("Output") && outputListView.SelectedIndex > -1)
				ndiGroupManager.OutputList.RemoveAt(outputListView.SelectedIndex);
			else if (buttonName.Contains("Receive") && receiveListView.SelectedIndex > -1)
				ndiGroupManager.ReceiveList.RemoveAt(receiveListView.SelectedIndex);
			else if (buttonName.Contains("Network") && networkListView.SelectedIndex > -1)
				ndiGroupManager.NetworkList.RemoveAt(networkListView.SelectedIndex);
		}

		public void SaveChanges()
		{
			// An invalid multicast setup only blocks saving while multicast is enabled; otherwise
			// the invalid values are saved as they are.
			if(ndiGroupManager.MulticastData.IsValid == false && ndiGroupManager.MulticastData.IsEnabled == true) {
				DialogModel.OpenDialog(new MessageDialogModel("Invalid", "Invalid Multicast IP Prefix, Mask, or TTL value."),
				this);
				return;
			}

			// The memo file is expected to exist at this point, created by initializeMemoData if
			// it was missing.
			var xDocument = XDocument.Load(Constants.MEMO_CONFIG_PATH);

			var outputRoot = xDocument.Element("ndi_group_memos")?.Element("output");
			var receiveRoot = xDocument.Element("ndi_group_memos")?.Element("receive");
			var networkRoot = xDocument.Element("ndi_group_memos")?.Element("network");

			// Each section is cleared and rebuilt from the lists, so memos for deleted items are
			// dropped.
			outputRoot?.RemoveAll();
			receiveRoot?.RemoveAll();
			networkRoot?.RemoveAll();

			var sGroupConfig = string.Empty;
			for (var i = 0; i < ndiGroupManager.OutputList.Count; ++i) {
				var groupModel = ndiGroupManager.OutputList.ElementAt(i);
				var name = groupModel.Name;
				var text = groupModel.Memo;
				// Names are joined with a trailing comma; groups "A" and "B" give "A,B,", which
				// initializeData splits back correctly.
				sGroupConfig += name + ",";
				outputRoot.Add(new XElement("memo", new[] {new XAttribute("group", name), new XAttribute("text", text)}));

			}
			
			var rGroupConfig = string.Empty;
			for (var i = 0; i < ndiGroupManager.ReceiveList.Count; ++i) {
				var groupModel = ndiGroupManager.ReceiveList.ElementAt(i);
				var name = groupModel.Name;
				var text = groupModel.Memo;
				
				rGroupConfig += name + ",";
				receiveRoot.Add(new XElement("memo", new[] {new XAttribute("group", name), new XAttribute("text", text)}));
			}

			// For an empty list a Public memo is still written, but the config string stays empty,
			// so the next load rebuilds the default Public group.
			if (sGroupConfig.Equals(string.Empty))
				outputRoot.AddFirst(new XElement("memo", new[] {new XAttribute("group", "Public"), new XAttribute("text", "All ungrouped NDI sources")}));

			if (rGroupConfig.Equals(string.Empty))
				receiveRoot.AddFirst(new XElement("memo", new[] {new XAttribute("group", "Public"), new XAttribute("text", "All ungrouped NDI sources")}));

			var hasPluginConfig = File.Exists(Constants.PLUGIN_CONFIG_PATH);
			var index = 1;
			var newJson = new JObject();
			var sSourceConfig = string.Empty;
			for (var i = 0; i < ndiGroupManager.NetworkList.Count; ++i) {
				var networkModel = ndiGroupManager.NetworkList.ElementAt(i);
				var deviceName = networkModel.DeviceName;
				var deviceChannel = networkModel.DeviceChannel;
				var deviceType = (int) networkModel.Device.DeviceType;
				var useSecureConnection = networkModel.UseSecureConnection;
				// Device types other than Standard and VaddioSource go to the plugin JSON as CAM1,
				// CAM2 and so on, but only when the plugin file exists. Every other device goes to
				// the network memo and the IP list.
				if (networkModel.Device.DeviceType != NetworkDeviceType.Standard &&
				    networkModel.Device.DeviceType != NetworkDeviceType.VaddioSource &&
				    hasPluginConfig) {
					var remoteDeviceData = new JObject();
					// A secure device with an encoded IP stores the encoded value in IP and the
					// readable one in Display_IP, the reverse of the mapping in
					// initializeRemoteDeviceConfig.
					remoteDeviceData.Add("IP",
						new JValue(networkModel.UseSecureConnection && !string.IsNullOrEmpty(networkModel.EncodedDeviceIp)
							? networkModel.EncodedDeviceIp
							: networkModel.DeviceIp));
					remoteDeviceData.Add("Display_IP", new JValue(networkModel.DeviceIp));
					remoteDeviceData.Add("Name", new JValue(deviceName + " (" + deviceChannel + ")"));
					remoteDeviceData.Add("Device_Name", new JValue(deviceName));
					remoteDeviceData.Add("Device_Channel", new JValue(deviceChannel));
					remoteDeviceData.Add("Device_Type", new JValue(deviceType));
					remoteDeviceData.Add("Use_Security", new JValue(useSecureConnection));
					newJson.Add("CAM" + index, remoteDeviceData);
					index += 1;
				} else {
					var sourceIp = networkModel.Ip;
					sSourceConfig += sourceIp + ",";
					networkRoot.Add(new XElement("memo", new[] {
						new XAttribute("ip", sourceIp), new XAttribute("device_name", deviceName),
						new XAttribute("device_channel", deviceChannel), new XAttribute("device_type", deviceType)
					}));
				}
			}
			
			// Files are written in order, memo XML then plugin JSON then NdiConfig. An exception
			// part way leaves the earlier files written and skips the final Close.
			xDocument.Save(Constants.MEMO_CONFIG_PATH);

			if (hasPluginConfig) {
				var json = File.ReadAllText(Constants.PLUGIN_CONFIG_PATH);
				var jsonDataProfiles = JObject.Parse(json);
				// Only the Sources object is replaced; the rest of the plugin JSON is parsed and
				// written back.
				jsonDataProfiles["Sources"] = newJson;

				File.WriteAllText(Constants.PLUGIN_CONFIG_PATH, jsonDataProfiles.ToString());
			}

			// An unparseable TTL falls back to 1.
			int multicastTTL;
			if (!int.TryParse(ndiGroupManager.MulticastData.TTL, out multicastTTL))
				multicastTTL = 1;
			
			NdiConfig.ndi.groups.send = sGroupConfig;
			NdiConfig.ndi.groups.recv = rGroupConfig;
			NdiConfig.ndi.networks.ips = sSourceConfig;
			NdiConfig.ndi.multicast.send.ttl = multicastTTL;
			NdiConfig.ndi.multicast.send.netmask = ndiGroupManager.MulticastData.NetMask;
			NdiConfig.ndi.multicast.send.netprefix = ndiGroupManager.MulticastData.NetPrefix;
			NdiConfig.ndi.multicast.send.enable = ndiGroupManager.MulticastData.IsEnabled;

			if (ReceiveModeComboBox.SelectedIndex == 0) {
				NdiConfig.ndi.tcp.recv.enable = true;
				NdiConfig.ndi.unicast.recv.enable = true;
			} else if (ReceiveModeComboBox.SelectedIndex == 1) {
				NdiConfig.ndi.tcp.recv.enable = false;
				NdiConfig.ndi.unicast.recv.enable = true;
			} else if (ReceiveModeComboBox.SelectedIndex == 2) {
				NdiConfig.ndi.tcp.recv.enable = true;
				NdiConfig.ndi.unicast.recv.enable = false;
			} else {
				NdiConfig.ndi.tcp.recv.enable = false;
				NdiConfig.ndi.unicast.recv.enable = false;
			}
			
			// When the box is checked, the text box content is saved as given, including when it
			// is empty.
			if (UseDiscoveryServerCheckBox.IsChecked.Value) {
				NdiConfig.ndi.networks.discovery = DiscoveryServerIPTextBox.Text;
			} else {
				NdiConfig.ndi.networks.discovery = null;
			}

			NdiConfig.Save(ndiGroupManager.MulticastData.IsEnabled);

			// The window closes only when every write above has succeeded.
			Close();
		}
		
		/// <summary>
		/// The Delete key removes the selected row from the list view that contains the focused
		/// item.
		/// </summary>
		private void OnKeyDownHandler(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Delete)
			{
				var element = FocusManager.GetFocusedElement(this);
				// Focus on anything other than a ListViewItem gives a null ancestor, and the key
				// is ignored.
				var parent = this.GetAncestorOfType<ListView>(element as ListViewItem);
				if (parent == null)
					return;

				if (parent.SelectedIndex > -1)
				{
					// List view names are matched in lower case, unlike the capitalised button
					// names matched by the click handlers.
					if(parent.Name.Contains("output"))
						ndiGroupManager.OutputList.RemoveAt(parent.SelectedIndex);
					else if(parent.Name.Contains("receive"))
						ndiGroupManager.ReceiveList.RemoveAt(parent.SelectedIndex);
					else if(parent.Name.Contains("network"))
						ndiGroupManager.NetworkList.RemoveAt(parent.SelectedIndex);
				}
			}
		}
		
		/// <summary>Gets the ancestor of a dependency object.</summary>
		/// <param name="child">The child element.</param>
		/// <returns>The first ancestor of the specified type.</returns>
		public T GetAncestorOfType<T>(FrameworkElement child) where T : FrameworkElement
		{
			// Walks up the visual tree one parent at a time and returns the first parent of type
			// T, or null when the root is reached.
			if (child == null) return null;
			var parentObject = VisualTreeHelper.GetParent(child);

			if (parentObject == null) return null;

			return parentObject as T ?? GetAncestorOfType<T>((FrameworkElement)parentObject);
		}

		/// <summary>
		/// Gives the running application as App, or null when it is of another type.
		/// </summary>
		public App theApp => Application.Current as App;

		#region Event Handlers

		/// <summary>
		/// Occurs when the Close button is clicked.
		/// </summary>
		public void OnCloseClicked(System.Object sender, RoutedEventArgs args) {
			// If saving throws, the user is told and the window closes only when they choose to.
			// Files already written before the failure stay written.
			try {
				// Closing the window also saves, so this button behaves like the Save button.
				SaveChanges();
			} catch (Exception ex) {
				if (confirmCloseAfterFailedSave(ex))
					Close();
			}
		}

		/// <summary>
		/// Tells the user that saving failed; true when they choose to close without saving.
		/// </summary>
		private bool confirmCloseAfterFailedSave(Exception ex)
		{
			// Close without saving is chosen only when the dialog returns true; Cancel keeps the
			// window open with its edits.
			return DialogModel.OpenDialog(new OkCancelDialog("The changes could not be saved.\n" + ex.Message + "\n\nClose without saving?",
				"Save Failed"), this).DialogResult == true;
		}

		/// <summary>
		/// Occurs when the Minimize button is clicked.
		/// </summary>
		public void OnMinimizeClicked(object sender, RoutedEventArgs args)
		{
			// Minimizes the window.
			WindowState = WindowState.Minimized;
		}

		/// <summary>
		/// Occurs when the Save button is clicked.
		/// </summary>
		public void OnOkayClicked(System.Object sender, RoutedEventArgs args) {
			try {
				// The window closes only when saving succeeds or the user chooses to close after a
				// failure.
				SaveChanges();
			} catch(Exception ex)
			{
				if (confirmCloseAfterFailedSave(ex))
					Close();
			}
		}

		/// <summary>
		/// Occurs when the Cancel button is clicked.
		/// </summary>
		public void OnCancelClicked(System.Object sender, RoutedEventArgs args) {
			// Closes the window without writing any file, so the in-memory edits are lost.
			Close();
		}

		#endregion

		private void Header_grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// DragMove needs the left button to be down, which is why it runs from this handler;
			// it lets the user move the window by its header.
			DragMove();
		}

		public void OnUrlClicked(Object sender, RoutedEventArgs e) {
			var url = "http://www.product-site.example";
			try {
				// Opens the address with the system's default handler; any failure is ignored.
				Process.Start(url);
			} catch {}
		}
		
		private void MulticastChecked(object sender, MouseButtonEventArgs e)
		{
			var checkbox = (CheckBox) sender;
			// The warning is shown only while the box is still unchecked; unchecking an enabled
			// box shows nothing.
			if (!checkbox.IsChecked.Value) {
			var result = DialogModel.OpenDialog(new OkCancelDialog("\r"
			               + "Enabling this option can have dire consequences unless the network has been carefully configured to support it properly.\n\n"
			               + "We strongly urge you to consult with ZennoNia Professional Services to ensure good results if you intend to use Multicast Sending.\r",
			               "WARNING"), this);
				// The dialog's answer sets the check state directly: OK enables multicast and
				// Cancel keeps it off.
				if (result.DialogResult == true) {
					checkbox.IsChecked = true;
				} else {
					checkbox.IsChecked = false;
				}
			}
		}
	}
}
