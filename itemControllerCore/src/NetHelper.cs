/*
 * Networking helpers that list local Ethernet MAC addresses and IPv4 addresses, parse
 * "host[:port]" endpoint strings and resolve host names. The two ParseEndpoint overloads that take
 * a default port share the same splitting rules. One builds an IPEndPoint and resolves names
 * through GetIPEndPointFromHostName, while the other only writes the raw address text and port
 * into a ConnectionURL. getPort validates every explicitly written port for both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace item.ControllerCore
{
    public static class NetHelper
    {
        /// <summary>
        /// Only Ethernet and Gigabit Ethernet adapters are included, whatever their operational
        /// status. Each entry is the hardware address as hex digits without separators.
        /// </summary>
        public static List<string> GetMACAddresses()
        {
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
            List<String> ret = new List<String>();
            foreach (NetworkInterface nic in nics)
            {
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet || nic.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet)
                {
                    IPInterfaceProperties adapterProperties = nic.GetIPProperties();
                    ret.Add(nic.GetPhysicalAddress().ToString());
                }
            }
            return ret;
        }
        /// <summary>
        /// Returns the IPv4 addresses of the local host name as strings without ports, or an empty
        /// list when no network is available. Exceptions from Dns.GetHostEntry are not caught here.
        /// </summary>
        public static List<String> GetIPEndPoints()
        {
            List<String> ret = new List<String>();
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return ret;
            }

            IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ipAddress in host.AddressList)
            {
                if (ipAddress.AddressFamily != AddressFamily.InterNetwork)
                    continue;
                ret.Add(ipAddress.ToString());
            }
            return ret;
        }
        /// <summary>
        /// Uses 0 as the default port, so a string without a port yields port 0 instead of the
        /// no-port exception.
        /// </summary>
        public static IPEndPoint ParseEndpoint(string endpointstring)
        {
            return ParseEndpoint(endpointstring, 0);
        }
        /// <summary>
        /// Passing -1 as defaultport makes a port mandatory: a string without one reaches the final
        /// check and throws ArgumentException.
        /// </summary>
        public static IPEndPoint ParseEndpoint(string endpointstring, int defaultport)
        {
            if (string.IsNullOrEmpty(endpointstring)
                || endpointstring.Trim().Length == 0)
            {
                throw new ArgumentException("Endpoint descriptor may not be empty.");
            }

            if (defaultport != -1 &&
                (defaultport < 0 || defaultport > 65535))
            {
                throw new ArgumentException(String.Format("Invalid default port '{0}'", defaultport));
            }

            // Anything after the first '/' is ignored, e.g. "host:80/path" parses as host:80.
            string[] values = endpointstring.Split(new char[] { '/' });
            var ep = values[0].Split(new char[] { ':' });
            IPAddress ipaddy;
            int port = -1;
            // More than two colon-separated parts is treated as IPv6. "[::1]:5000" splits into
            // "[", "", "1]" and "5000"; the last part becomes the port and the rest rejoin as
            // "[::1]". Without brackets every colon belongs to the address and the default port is
            // used.
            if (ep.Length > 2)
            {
                if (ep[0].StartsWith("[") && ep[ep.Length - 2].EndsWith("]"))
                {
                    // [10:*]:1234
                    string ipstring = string.Join(":", ep.Take(ep.Length - 1).ToArray());

                    ipaddy = IPAddress.Parse(ipstring);
                    port = getPort(ep[ep.Length - 1]);
                }
                else
                {
                    // 10::*:1234
                    string ipstring = string.Join(":", ep.Take(ep.Length).ToArray());
                    ipaddy = IPAddress.Parse(ipstring);
                    port = defaultport;
                }
            }
            else if (ep.Length == 2)
            {
                // 10.*.*.*:1234
                port = getPort(ep[1]);
                // resolve ip or hostname
                if (!IPAddress.TryParse(ep[0], out ipaddy))
                {
                    // A name that is not a literal IP is resolved, and if resolution returns null
                    // the endpoint points at the loopback address.
                    var hostEndPoint = GetIPEndPointFromHostName(ep[0], port);
                    if (hostEndPoint != null) ipaddy = hostEndPoint.Address;
                    else ipaddy = IPAddress.Loopback;
                }
            }
            else if (ep.Length == 1)
            {
                // no port is specified, default
                port = defaultport;
                if (!IPAddress.TryParse(ep[0], out ipaddy))
                {
                    var hostEndPoint = GetIPEndPointFromHostName(ep[0], port);
                    if (hostEndPoint != null) ipaddy = hostEndPoint.Address;
                    else ipaddy = IPAddress.Loopback;
                }
            }
            else
            {
                throw new FormatException(String.Format("Invalid endpoint ipaddress '{0}'", endpointstring));
            }

            // Reached only when defaultport is -1 and no port was written, since getPort never
            // returns -1.
            if (port == -1)
                throw new ArgumentException(String.Format("No port specified: '{0}'", endpointstring));
                
            return new IPEndPoint(ipaddy, port);
        }

        /// <summary>
        /// Fills Result.IP and Result.Port on the caller's object without validating or resolving
        /// the address. Host names and bracketed IPv6 text are therefore stored exactly as written,
        /// brackets included. The port rules match the overload above.
        /// </summary>
        public static void ParseEndpoint(string endpointstring, int defaultport, ref ConnectionURL Result)
        {
            if (string.IsNullOrEmpty(endpointstring)
                || endpointstring.Trim().Length == 0)
            {
                throw new ArgumentException("Endpoint descriptor may not be empty.");
            }

            if (defaultport != -1 &&
                (defaultport < 0 || defaultport > 65535))
            {
                throw new ArgumentException(String.Format("Invalid default port '{0}'", defaultport));
            }

            string[] values = endpointstring.Split(new char[] { '/' });
            var ep = values[0].Split(new char[] { ':' });
            if (ep.Length > 2)
            {
                if (ep[0].StartsWith("[") && ep[ep.Length - 2].EndsWith("]"))
                {
                    // [10:*]:1234
                    string ipstring = string.Join(":", ep.Take(ep.Length - 1).ToArray());

                    Result.IP = ipstring;
                    Result.Port = getPort(ep[ep.Length - 1]);
                }
                else
                {
                    // 10::*:1234
                    string ipstring = string.Join(":", ep.Take(ep.Length).ToArray());
                    Result.IP = ipstring;
                    Result.Port = defaultport;
                }
            }
            else if (ep.Length == 2)
            {
                // 10.*.*.*:1234
                Result.Port = getPort(ep[1]);
                Result.IP = ep[0];
            }
            else if (ep.Length == 1)
            {
                // no port is specified, default
                Result.Port = defaultport;
                Result.IP = ep[0];
            }
            else
            {
                throw new FormatException(String.Format("Invalid endpoint ipaddress '{0}'", endpointstring));
            }

            // With ConnectionURL.Parse passing 8802 this check never fires; it applies only when
            // -1 is passed and no port is present.
            if (Result.Port == -1)
                throw new ArgumentException(String.Format("No port specified: '{0}'", endpointstring));
        }

        public static IPEndPoint GetIPEndPointFromHostName(string hostName, int port)
        {
            if (String.IsNullOrWhiteSpace(hostName))
                hostName = "localhost";

            try
            {
                var addresses = Dns.GetHostAddresses(hostName);
                if (addresses.Length == 0)
                {
                    return null;
                }
                else if (addresses.Length > 1)
                {
                    for (int i = 0; i < addresses.Length; i++)
                    {
                        if (addresses[i].AddressFamily != AddressFamily.InterNetwork)
                            continue;
                        var Ip = addresses[i].ToString();
                        if (Ip != "127.0.0.1" || hostName == "127.0.0.1" || hostName == "localhost")
                        {
                            // Masking the second byte with 0xF0 and comparing to 16 matches 16
                            // through 31, so 172.20.x.x is skipped here while 172.40.x.x is
                            // accepted.
                            if (!Ip.StartsWith("192.168.") && !(Ip.StartsWith("172.") && (addresses[i].GetAddressBytes()[1] & 0xF0) == 16) && !Ip.StartsWith("10."))
                                return new IPEndPoint(addresses[i], port);
                        }
                    }
                    for (int i = 0; i < addresses.Length; i++)
                    {
                        if (addresses[i].AddressFamily != AddressFamily.InterNetwork)
                            continue;
                        return new IPEndPoint(addresses[i], port);
                    }
                }
                return new IPEndPoint(addresses[0], port);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Accepts 0 through 65535. Anything else, including non-numeric text, throws
        /// FormatException, which ConnectionURL.Parse catches in its UDP and auto branches.
        /// </summary>
        private static int getPort(string p)
        {
            int port;
            if (!int.TryParse(p, out port)
                || port < 0 || port > 65535)
            {
                throw new FormatException(string.Format("Invalid end point port '{0}'", p));
            }
            return port;
        }

        /// <summary>
        /// Returns the first resolved address and throws ArgumentException when the lookup returns
        /// null or no addresses.
        /// </summary>
        private static IPAddress getIPfromHost(string p)
        {
            var hosts = Dns.GetHostAddresses(p);

            if (hosts == null || hosts.Length == 0)
                throw new ArgumentException(String.Format("Host not found: {0}", p));

            return hosts[0];
        }
    }
}
