/*
 * Describes how to reach a controller (UDP, serial port, USB index, auto or none) and converts
 * that to and from a scheme-prefixed string. ToString writes the form Parse reads back, and Parse
 * hands the host:port text to NetHelper.ParseEndpoint. Equality and hashing look only at the
 * fields that matter for the selected method, so the two agree when instances are used as
 * dictionary keys or set members.
 */
using System;

namespace item.ControllerCore
{
    public class ConnectionURL : IEquatable<ConnectionURL>
    {
        /// <summary>
        /// NONE is the default, so a string whose prefix Parse does not recognise comes back as
        /// NONE with the default IP, port, COM port and USB index.
        /// </summary>
        public ComDeviceType ConnectMethod { get; set; } = ComDeviceType.NONE;
        public string IP { get; set; } = "192.168.0.82";
        public int Port { get; set; } = 8802;
        public string COMPort { get; set; } = "COM1";
        public int USBIndex { get; set; } = 0;

        public override string ToString()
        {
            switch (ConnectMethod)
            {
                case ComDeviceType.UDP:
                    return "udp://" + IP + ":" + Port.ToString();
                case ComDeviceType.RS232:
                    return "serial://" + COMPort;
                case ComDeviceType.NONE:
                    return "none://";
                case ComDeviceType.USB:
                    return "usb://" + USBIndex.ToString();
                case ComDeviceType.AUTO:
                default:
                    return "auto://" + IP + ":" + Port.ToString() + "|" + COMPort + "|" + USBIndex.ToString();
            }
        }

        /// <summary>
        /// Prefixes are matched case-insensitively, but the remainder is cut from the original
        /// string, so its case is kept. A failure inside a branch leaves ConnectMethod set to that
        /// branch's method with the affected field reset; the later prefix checks then run and the
        /// object is returned rather than an exception.
        /// </summary>
        public static ConnectionURL Parse(string url)
        {
            ConnectionURL ret = new ConnectionURL();
            if (url.ToLower().StartsWith("udp://"))
            {
                try
                {
                    ret.ConnectMethod = ComDeviceType.UDP;
                    // Sets IP and Port on ret. A missing port becomes 8802; a non-numeric or
                    // out-of-range port throws and lands in the catch.
                    NetHelper.ParseEndpoint(url.Substring(6), 8802, ref ret);
                    return ret;
                }
                catch (Exception ex)
                {
                    ret.IP = "192.168.0.82";
                    ret.Port = 8802;
                }
            }
            if (url.ToLower().StartsWith("serial://"))
            {
                try
                {
                    ret.ConnectMethod = ComDeviceType.RS232;
                    ret.COMPort = url.Substring(9);
                    return ret;
                }
                catch (Exception ex)
                {
                    ret.COMPort = "AUTO";
                }
            }
            if (url.ToLower().StartsWith("usb://"))
            {
                try
                {
                    ret.ConnectMethod = ComDeviceType.USB;
                    // A non-numeric index throws here, and the catch sets the index to 0.
                    ret.USBIndex = int.Parse(url.Substring(6));
                    return ret;
                }
                catch (Exception ex)
                {
                    ret.USBIndex = 0;
                }
            }
            if (url.ToLower().StartsWith("auto://"))
            {
                try
                {
                    ret.ConnectMethod = ComDeviceType.AUTO;
                    ret.IP = "192.168.0.82";
                    ret.Port = 8802;
                    ret.USBIndex = 0;
                    ret.COMPort = "AUTO";
                    string[] vals = url.Substring(7).Split(new char[] { '|' });
                    if (vals.Length >= 1)
                        NetHelper.ParseEndpoint(vals[0], 8802, ref ret);
                    if (vals.Length >= 2)
                        ret.COMPort = vals[1];
                    if (vals.Length >= 3)
                        ret.USBIndex = int.Parse(vals[2]);
                }
                catch (Exception ex)
                {

                }
            }
            return ret;
        }

        /// <summary>
        /// Two null references are equal through the first reference check, and exactly one null is
        /// unequal. Only the fields used by the shared method are compared, so two RS232 URLs on
        /// the same COM port are equal even when their IPs differ, and all NONE URLs are equal.
        /// </summary>
        public static bool operator ==(ConnectionURL obj1, ConnectionURL obj2)
        {
            if ((object)obj1 == (object)obj2)
                return true;

            if (((object)obj1 == null))
                return false;
            if (((object)obj2 == null))
                return false;

            if (obj1.ConnectMethod == obj2.ConnectMethod)
            {
                if (obj1.ConnectMethod == ComDeviceType.NONE)
                    return true;
                else if (obj1.ConnectMethod == ComDeviceType.UDP && obj1.IP == obj2.IP && obj1.Port == obj2.Port)
                    return true;
                else if (obj1.ConnectMethod == ComDeviceType.RS232 && obj1.COMPort == obj2.COMPort)
                    return true;
                else if (obj1.ConnectMethod == ComDeviceType.USB && obj1.USBIndex == obj2.USBIndex)
                    return true;
                else if (obj1.ConnectMethod == ComDeviceType.AUTO && obj1.IP == obj2.IP && obj1.Port == obj2.Port && obj1.USBIndex == obj2.USBIndex && obj1.COMPort == obj2.COMPort)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        public static bool operator !=(ConnectionURL obj1, ConnectionURL obj2)
        {
            return !(obj1 == obj2);
        }

        /// <summary>
        /// Applies the same rules as operator ==, so both forms of comparison agree; the string
        /// comparisons are case-sensitive in both.
        /// </summary>
        public bool Equals(ConnectionURL other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (other is null)
            {
                return false;
            }

            if (ConnectMethod.Equals(other.ConnectMethod))
            {
                if (ConnectMethod.Equals(ComDeviceType.NONE))
                    return true;
                else if (ConnectMethod.Equals(ComDeviceType.UDP) && IP.Equals(other.IP) && Port.Equals(other.Port))
                    return true;
                else if (ConnectMethod.Equals(ComDeviceType.RS232) && COMPort.Equals(other.COMPort))
                    return true;
                else if (ConnectMethod.Equals(ComDeviceType.USB) && USBIndex.Equals(other.USBIndex))
                    return true;
                else if (ConnectMethod.Equals(ComDeviceType.AUTO) && IP.Equals(other.IP) && Port.Equals(other.Port) && USBIndex.Equals(other.USBIndex) && COMPort.Equals(other.COMPort))
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj is null)
            {
                return false;
            }

            // Requires the exact runtime type, so through this overload a derived-class instance
            // is never equal to a base-class instance.
            return obj.GetType() == GetType() && Equals((ConnectionURL)obj);
        }

        /// <summary>
        /// Mixes in only the fields that equality checks for the method, multiplying by 397 and
        /// XORing each one, so URLs that compare equal get equal hashes. The default branch covers
        /// AUTO.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = ConnectMethod.GetHashCode();

            switch (ConnectMethod)
            {
                case ComDeviceType.USB:
                    hash = hash * 397 ^ USBIndex.GetHashCode();
                    break;
                case ComDeviceType.UDP:
                    hash = hash * 397 ^ IP.GetHashCode();
                    hash = hash * 397 ^ Port.GetHashCode();
                    break;
                case ComDeviceType.RS232:
                    hash = hash * 397 ^ COMPort.GetHashCode();
                    break;
                case ComDeviceType.NONE:
                    break;
                default:
                    hash = hash * 397 ^ IP.GetHashCode();
                    hash = hash * 397 ^ Port.GetHashCode();
                    hash = hash * 397 ^ COMPort.GetHashCode();
                    hash = hash * 397 ^ USBIndex.GetHashCode();
                    break;
            }
            return hash;
        }
    }
}
