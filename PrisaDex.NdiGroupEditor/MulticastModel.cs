using System.ComponentModel;
using System.Globalization;

namespace PrisaDex.NdiGroupEditor
{
    /// <summary>
    /// The multicast sending settings of the Connection tab.
    /// </summary>
    public class MulticastModel : INotifyPropertyChanged
    {
        private string _TTL = "1";
        private string _NetPrefix;
        private string _NetMask;
        private bool _IsEnabled;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Time to live, as typed.
        /// </summary>
        public string TTL
        {
            get { return this._TTL; }
            set { this._TTL = value; NotifyPropertyChanged("TTL"); }
        }

        public string NetPrefix
        {
            get { return this._NetPrefix; }
            set { this._NetPrefix = value; NotifyPropertyChanged("NetPrefix"); }
        }

        public string NetMask
        {
            get { return this._NetMask; }
            set { this._NetMask = value; NotifyPropertyChanged("NetMask"); }
        }

        public bool IsEnabled
        {
            get { return this._IsEnabled; }
            set { this._IsEnabled = value; NotifyPropertyChanged("IsEnabled"); }
        }

        /// <summary>
        /// True when NetPrefix is a multicast address (224.0.0.0 to 239.255.255.255), NetMask a mask
        /// whose one-bits are contiguous, and TTL a whole number from 1 to 255.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (!TryParseAddress(this.NetPrefix, out uint prefix) || prefix >> 28 != 0xE)
                {
                    return false;
                }
                if (!TryParseAddress(this.NetMask, out uint mask) || ((~mask) & (~mask + 1)) != 0)
                {
                    return false;
                }
                return int.TryParse(this.TTL, NumberStyles.None, CultureInfo.InvariantCulture, out int ttl) && ttl >= 1 && ttl <= 255;
            }
        }

        /// <summary>
        /// Reads a dotted IPv4 address such as "239.255.0.0", most significant part first.
        /// </summary>
        private static bool TryParseAddress(string text, out uint address)
        {
            address = 0;
            string[] parts = text?.Split('.');
            if (parts == null || parts.Length != 4)
            {
                return false;
            }
            foreach (string part in parts)
            {
                if (!byte.TryParse(part, NumberStyles.None, CultureInfo.InvariantCulture, out byte value))
                {
                    return false;
                }
                address = (address << 8) | value;
            }
            return true;
        }

        private void NotifyPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
    }
}
