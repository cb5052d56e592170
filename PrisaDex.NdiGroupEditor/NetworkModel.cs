/*
 * Models a remote source for editing. The address, name, channel, secure flag and encoded address
 * each sit in a field behind a property that raises a change notification only when the value
 * really changes. The device kind lives in a separate NetworkDevice object that the model owns. Ip
 * mirrors DeviceIp, so DeviceIp's setter announces both names. Clone copies every value, including
 * the device kind, into a new model with its own NetworkDevice.
 */
using Framework.UI.Localization;

namespace PrisaDex.NdiGroupEditor
{
    /// <summary>
    /// The device behind a remote source.
    /// </summary>
    public class NetworkDevice
    {
        public NetworkDeviceType DeviceType { get; set; }
    }

    /// <summary>
    /// A remote source: a device reached by its address rather than found on the network.
    /// </summary>
    public class NetworkModel : BaseModel
    {
        /// <summary>
        /// A model from the parameterless constructor starts with an empty address, name and
        /// channel, a null encoded address, and a Standard device, because 0 is that enum's
        /// default.
        /// </summary>
        private string _DeviceIp = string.Empty;
        private string _DeviceName = string.Empty;
        private string _DeviceChannel = string.Empty;
        private bool _UseSecureConnection;
        private string _EncodedDeviceIp;
        private NetworkDevice _Device = new NetworkDevice();

        public NetworkModel()
        {
        }

        /// <summary>
        /// The fields are set directly, so no change notifications are raised, and null arguments
        /// are stored as given in place of the empty-string defaults.
        /// </summary>
        public NetworkModel(string deviceIp, string deviceName, string deviceChannel, NetworkDeviceType type, bool useSecureConnection, string encodedDeviceIp)
        {
            this._DeviceIp = deviceIp;
            this._DeviceName = deviceName;
            this._DeviceChannel = deviceChannel;
            this._Device.DeviceType = type;
            this._UseSecureConnection = useSecureConnection;
            this._EncodedDeviceIp = encodedDeviceIp;
        }

        /// <summary>
        /// The address shown in the IP column and written to the ips list.
        /// </summary>
        public string Ip
        {
            get { return this.DeviceIp; }
        }

        public string DeviceIp
        {
            get { return this._DeviceIp; }
            set
            {
                // Strings compare by value here, so assigning equal text raises nothing.
                if (value == this._DeviceIp)
                {
                    return;
                }
                this._DeviceIp = value;
                NotifyPropertyChanged("DeviceIp");
                NotifyPropertyChanged("Ip");
            }
        }

        public string DeviceName
        {
            get { return this._DeviceName; }
            set
            {
                if (value == this._DeviceName)
                {
                    return;
                }
                this._DeviceName = value;
                NotifyPropertyChanged("DeviceName");
            }
        }

        public string DeviceChannel
        {
            get { return this._DeviceChannel; }
            set
            {
                if (value == this._DeviceChannel)
                {
                    return;
                }
                this._DeviceChannel = value;
                NotifyPropertyChanged("DeviceChannel");
            }
        }

        public bool UseSecureConnection
        {
            get { return this._UseSecureConnection; }
            set
            {
                if (value == this._UseSecureConnection)
                {
                    return;
                }
                this._UseSecureConnection = value;
                NotifyPropertyChanged("UseSecureConnection");
            }
        }

        /// <summary>
        /// The encoded address that a secure source is reached by.
        /// </summary>
        public string EncodedDeviceIp
        {
            get { return this._EncodedDeviceIp; }
            set
            {
                if (value == this._EncodedDeviceIp)
                {
                    return;
                }
                this._EncodedDeviceIp = value;
                NotifyPropertyChanged("EncodedDeviceIp");
            }
        }

        public NetworkDevice Device
        {
            get { return this._Device; }
            set
            {
                // This is a reference comparison. A different NetworkDevice with the same kind
                // still counts as a change, while altering DeviceType on the current device raises
                // no notification at all.
                if (value == this._Device)
                {
                    return;
                }
                this._Device = value;
                NotifyPropertyChanged("Device");
            }
        }

        public override string DialogTitle
        {
            // The title is looked up each time it is read.
            get { return LocalizedString.GetStringResource("ConfigureNDIRemoteSource"); }
        }

        public override object Clone()
        {
            // Editing the copy's device kind therefore leaves the original's untouched.
            return new NetworkModel(this.DeviceIp, this.DeviceName, this.DeviceChannel, this.Device.DeviceType, this.UseSecureConnection, this.EncodedDeviceIp);
        }
    }
}
