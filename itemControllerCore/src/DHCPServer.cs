using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;
using System.Text;
using System.Net.NetworkInformation;
using System.Linq;
using item.ControllerCore;
using item.Logger;

namespace item.ControllerCore
{
    /// <summary>
    /// Hands out addresses from START_IPADDRESS to STOP_IPADDRESS. OfferedIPs is keyed by the IP
    /// string and holds both pending offers and assigned leases, each tied to one mac. Only
    /// DISCOVER and REQUEST get a reply; the other message types are only logged.
    /// </summary>
    public class DHCPServer
    {
        // Offered IPs
        Dictionary<string, DHCPOffer> OfferedIPs = new Dictionary<string, DHCPOffer>();
        /// <summary>
        /// Guards every read and write of OfferedIPs, including the ping check inside
        /// GetFreeIPAddress.
        /// </summary>
        object OfferedIPsLocker = new object();

        // Incoming DHCP requests to not process duplicate pakages
        Dictionary<string, DHCPPackages> ReceivedPackages = new Dictionary<string, DHCPPackages>();
        object ReceivedPackagesLocker = new object();

        public event EventHandler<LogMessageEventArgs> LogMessage;
        public event Action<DHCPMessageStruct, string> DiscoverReceived, RequestReceived, OfferReceived;

        /// <summary>
        /// onfiguration start IP Address of DHCP Server (environment variable DHCP_START_IPADDRESS)
        /// </summary>
        static string START_IPADDRESS = Environment.GetEnvironmentVariable("DHCP_START_IPADDRESS") ?? "192.168.0.230";
        /// <summary>
        /// onfiguration end IP Address of DHCP Server (environment variable DHCP_STOP_IPADDRESS)
        /// </summary>
        static string STOP_IPADDRESS = Environment.GetEnvironmentVariable("DHCP_STOP_IPADDRESS") ?? "192.168.0.255";
        /// <summary>
        /// Replies are sent to this address, port 68 unless given as "ip:port" (environment variable DHCP_REPLY_IPADDRESS)
        /// </summary>
        static string REPLY_IPADDRESS = Environment.GetEnvironmentVariable("DHCP_REPLY_IPADDRESS") ?? "255.255.255.255";
        /// <summary>
        /// Lease time in seconds
        /// </summary>
        static uint LEASE_TIME = 2000;
        /// <summary>
        /// Reply to duplicated packages within this timespan
        /// </summary>
        static int REPEATED_PACKAGE_THRESHOLD = 10;

        /// <summary>
        /// Start DHCP Server
        /// </summary>
        public void StartDHCPServer()
        {
            try
            {
                if (UDPClient == null)
                {
                    // The handlers are attached only when the server is first created, so calling
                    // StartDHCPServer again does not subscribe them twice.
                    UDPClient = new UDP_Server(true, "255.255.255.255", 67, true, REPLY_IPADDRESS, 67, 68);
                    UDPClient.OnDataReceived += UDPClient_OnDataReceived;
                    UDPClient.OnLogMessage += UDPClient_OnLogMessage;
                }
                else
                {
                    // Same arguments as in the creation branch, so a restart reopens the
                    // connection with identical settings.
                    UDPClient.OpenConnection(true, "255.255.255.255", 67, true, REPLY_IPADDRESS, 67, 68);
                }
                LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP Server started", ReportToUser = true, EventType = LogType.Info });
            }
            catch (Exception ex) { LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "Starting DHCP Server failed", Exception = ex, ReportToUser = true, EventType = LogType.Warn }); }
        }

        /// <summary>
        /// Stops DHCP Server
        /// </summary>
        public void StopDHCPServer()
        {
            UDPClient?.CloseConnection();
            LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP Server stopped", ReportToUser = true, EventType = LogType.Info });
        }

        /// <summary>
        /// Destructor of DHCP Server
        /// </summary>
        ~DHCPServer()
        {
            StopDHCPServer();
            UDPClient = null;
        }

        private void UDPClient_OnLogMessage(object sender, LogMessageEventArgs e)
        {
            LogMessage?.Invoke(sender, e);
        }

        /// <summary>
        /// DHCP Server OnDataReceived event
        /// </summary>
        /// <param name="sender">sender of the event</param>
        /// <param name="e">event args</param>
        private void UDPClient_OnDataReceived(object sender, UDPReadMessageArgs e)
        {
            try
            {
                // Reply fields such as xid, flags and chaddr stay as received, because this same
                // message is edited and sent back as the answer.
                DHCPMessageStruct dhcpMessage = new DHCPMessageStruct(e.Message);
                DHCPMessageType msgtype = GetMessageType(dhcpMessage);
                // The mac string is the key for both RepeatedPackage and OfferedIPs.
                string mac = ByteToString(dhcpMessage.dStruct.D_chaddr, dhcpMessage.dStruct.D_hlen);
                switch (msgtype)
                {
                    // A device asks for receiving IP (every 2s. if no answer)
                    case DHCPMessageType.DHCPDISCOVER:
                        // The event goes out for every DISCOVER and the offer whenever an address is
                        // free; RepeatedPackage only suppresses the log line.
                        DiscoverReceived?.Invoke(dhcpMessage, mac);
                        if (!RepeatedPackage(msgtype, mac)) LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"DHCP -> DISCOVER received from: {mac}", ReportToUser = true, EventType = LogType.Info });
                        OfferIPAddress(dhcpMessage, mac);
                        break;
                    case DHCPMessageType.DHCPOFFER:
                        OfferReceived?.Invoke(dhcpMessage, mac);
                        if (!RepeatedPackage(msgtype, mac)) LogMessage?.Invoke(this, new LogMessageEventArgs() {Message =$"DHCP -> OFFER received from: {mac}",ReportToUser = true,EventType = LogType.Info });
                        break;
                    case DHCPMessageType.DHCPREQUEST:
                        RequestReceived?.Invoke(dhcpMessage, mac);
                        if (!RepeatedPackage(msgtype, mac)) LogMessage?.Invoke(this, new LogMessageEventArgs() {Message =$"DHCP -> REQUEST received from: {mac}",ReportToUser = true,EventType = LogType.Info });
                        // The reply is always sent, even when the REQUEST repeats within the
                        // threshold.
                        AcknowledgeRequest(dhcpMessage, mac);
                        break;
                    case DHCPMessageType.DHCPDECLINE:
                        if (!RepeatedPackage(msgtype, mac)) LogMessage?.Invoke(this, new LogMessageEventArgs() {Message =$"DHCP -> DECLINE received from: {mac}",ReportToUser = true,EventType = LogType.Info });
                        break;
                    case DHCPMessageType.DHCPRELEASE:
                        if (!RepeatedPackage(msgtype, mac)) LogMessage?.Invoke(this, new LogMessageEventArgs() {Message =$"DHCP -> RELEASE received from: {mac}",ReportToUser = true,EventType = LogType.Info });
                        break;
                    case DHCPMessageType.DHCPNAK:
                        if (!RepeatedPackage(msgtype, mac)) LogMessage?.Invoke(this, new LogMessageEventArgs() {Message =$"DHCP -> NO ACK received from: {mac}",ReportToUser = true,EventType = LogType.Info });
                        break;
                    case DHCPMessageType.DHCPINFORM:
                        if (!RepeatedPackage(msgtype, mac)) LogMessage?.Invoke(this, new LogMessageEventArgs() {Message =$"DHCP -> INFORM received from: {mac}",ReportToUser = true,EventType = LogType.Info });
                        break;
                    case DHCPMessageType.DHCPACK:
                        if (!RepeatedPackage(msgtype, mac)) LogMessage?.Invoke(this, new LogMessageEventArgs() {Message =$"DHCP -> ACK received from: {mac}",ReportToUser = true,EventType = LogType.Info });
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex) { LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"DHCP Server: OnDataReceived failed", Exception = ex, ReportToUser = true, EventType = LogType.Warn }); }
        }

        /// <summary>
        /// Repeated packages should not be handled to avoiding device errors
        /// </summary>
        /// <param name="MsgType">received DHCPMessageType</param>
        /// <param name="Mac">received mac address</param>
        /// <returns></returns>
        private bool RepeatedPackage(DHCPMessageType MsgType, string Mac)
        {
            // Returns true if the same message type for this mac was last seen within
            // REPEATED_PACKAGE_THRESHOLD seconds. Sent and received messages of one type share one
            // timestamp per mac.
            DHCPPackages dHCPPackages = null;
            // DateTime.MinValue makes the first message of a type never count as repeated, so it
            // is always logged.
            DateTime LastPackageTime = DateTime.MinValue;
            if (!ReceivedPackages.ContainsKey(Mac))
            {
                dHCPPackages = new DHCPPackages();
                ReceivedPackages[Mac] = dHCPPackages;
            }
            else
                dHCPPackages = ReceivedPackages[Mac];
            if (dHCPPackages.LastPackageTime.ContainsKey(MsgType))
                LastPackageTime = dHCPPackages.LastPackageTime[MsgType];
            // The timestamp is renewed on every call, repeated or not. A device that retries every
            // 2 s therefore stays suppressed until it has been silent for more than 10 s.
            dHCPPackages.LastPackageTime[MsgType] = DateTime.UtcNow;

            if ((DateTime.UtcNow - LastPackageTime).TotalSeconds <= REPEATED_PACKAGE_THRESHOLD)
                return true;
            else
                return false;
        }
        
        /// <summary>
        /// Offers a free IPaddress as response to IP request message (DHCPDISCOVER)
        /// </summary>
        /// <param name="RcvdDHCPMessage">received discover message</param>
        /// <param name="Mac">mac address of requesting device</param>
        private void OfferIPAddress(DHCPMessageStruct RcvdDHCPMessage, string Mac)
        {
            RcvdDHCPMessage.dData.IPAddr = GetFreeIPAddress(Mac);
            // No free address: no offer is sent.
            if (string.IsNullOrWhiteSpace(RcvdDHCPMessage.dData.IPAddr)) return;
            RcvdDHCPMessage.dData.SubMask = "255.255.0.0";
            RcvdDHCPMessage.dData.LeaseTime = LEASE_TIME;
            RcvdDHCPMessage.dData.ServerName = "lanlaNia";
            RcvdDHCPMessage.dData.MyIP = "0.0.0.0";
            RcvdDHCPMessage.dData.RouterIP = "0.0.0.0";
            RcvdDHCPMessage.dData.LogServerIP = "0.0.0.0";
            RcvdDHCPMessage.dData.DomainIP = "0.0.0.0";

            SendDHCPMessage(DHCPMessageType.DHCPOFFER, RcvdDHCPMessage);
            if (!RepeatedPackage(DHCPMessageType.DHCPOFFER, Mac)) LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"DHCP -> OFFER sent: {RcvdDHCPMessage.dData.IPAddr} offered for mac {Mac}", ReportToUser = true, EventType = LogType.Info });
        }
        
        /// <summary>
        /// Acknowledge the request of an offered IP Address (DHCPREQUEST)
        /// </summary>
        /// <param name="RcvdDHCPMessage">received request message</param>
        /// <param name="Mac">mac address of requesting device</param>
        private void AcknowledgeRequest(DHCPMessageStruct RcvdDHCPMessage, string Mac)
        {
            // The address comes from the reservation for this mac, not from any address the device
            // asks for in the packet. A mac without an entry in OfferedIPs always gets a NAK.
            string IP = GetReservedIPAddress(Mac);
            // device sends request for IP which has not been offered (can happen after reconnecting power for long enough, time is unknown)
            // answer with "no ack"
            if (string.IsNullOrWhiteSpace(IP))
            {
                // An empty IPAddr makes SendDHCPMessage send yiaddr as four zero bytes.
                RcvdDHCPMessage.dData.IPAddr = "";
                RcvdDHCPMessage.dData.SubMask = "255.255.0.0";
                RcvdDHCPMessage.dData.LeaseTime = LEASE_TIME;
                RcvdDHCPMessage.dData.ServerName = "lanlaNia";
                RcvdDHCPMessage.dData.MyIP = "0.0.0.0";
                RcvdDHCPMessage.dData.RouterIP = "0.0.0.0";
                RcvdDHCPMessage.dData.LogServerIP = "0.0.0.0";
                RcvdDHCPMessage.dData.DomainIP = "0.0.0.0";
                SendDHCPMessage(DHCPMessageType.DHCPNAK, RcvdDHCPMessage);
                if (!RepeatedPackage(DHCPMessageType.DHCPNAK, Mac)) LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"DHCP -> NAK sent: no IP assigned for mac {Mac}", ReportToUser = true, EventType = LogType.Info });
            }
            else
            {
                // Marks the offer as assigned and restarts its timestamp, so the lease counts
                // LEASE_TIME seconds from this ACK.
                LockReservedIPAddress(IP, Mac, LEASE_TIME);
                RcvdDHCPMessage.dData.IPAddr = IP;
                RcvdDHCPMessage.dData.SubMask = "255.255.0.0";
                RcvdDHCPMessage.dData.LeaseTime = LEASE_TIME;
                RcvdDHCPMessage.dData.ServerName = "lanlaNia";
                RcvdDHCPMessage.dData.MyIP = "0.0.0.0";
                RcvdDHCPMessage.dData.RouterIP = "0.0.0.0";
                RcvdDHCPMessage.dData.LogServerIP = "0.0.0.0";
                RcvdDHCPMessage.dData.DomainIP = "0.0.0.0";
                SendDHCPMessage(DHCPMessageType.DHCPACK, RcvdDHCPMessage);
                if (!RepeatedPackage(DHCPMessageType.DHCPACK, Mac)) LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"DHCP -> ACK sent: {RcvdDHCPMessage.dData.IPAddr} assigned to mac {Mac}", ReportToUser = true, EventType = LogType.Info });
            }
        }

        /// <summary>
        /// Function to check the reachability of a target IP Address
        /// </summary>
        /// <param name="IpAdd">IP Address to check</param>
        /// <returns>true: reachable, false: not reachable</returns>
        public bool CheckAlive(string IpAdd)
        {
            using (Ping ping = new Ping())
            {
                try
                {
                    IPAddress IP = IPAddress.Parse(IpAdd);
                    // Timeout is 150 ms, so each address that does not answer costs up to that
                    // long while the caller holds OfferedIPsLocker.
                    PingReply reply = ping.Send(IP, 150);
                    if (reply.Status == IPStatus.Success)
                    {
                        LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"DHCP Server: Ping reply on {IpAdd}:{reply.RoundtripTime}ms", ReportToUser = true, EventType = LogType.Debug });
                        return true;
                    }
                    else
                    {
                        LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"DHCP Server: No ping reply on {IpAdd}:{reply.Status}", ReportToUser = true, EventType = LogType.Debug });
                        return false;
                    }
                }
                catch (Exception ex) { LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"DHCP Server: CheckAlive failed", Exception = ex, ReportToUser = true, EventType = LogType.Warn }); return false; }
            }
        }

        /// <summary>
        /// Helper methode to convert an IP-string in a 4Byte-number (target order for searching of free addresses)
        /// </summary>
        /// <param name="IPAddr">IP Address to convert</param>
        /// <returns></returns>
        private static UInt32 IPAddressToLongBackwards(string IPAddr)
        {
            IPAddress ip = System.Net.IPAddress.Parse(IPAddr);
            byte[] bytes = ip.GetAddressBytes();
            // Each byte is cast before the shift so the shift is done on UInt32.
            UInt32 ret = (UInt32)bytes[0] << 24;
            ret += (UInt32)bytes[1] << 16;
            ret += (UInt32)bytes[2] << 8;
            ret += (UInt32)bytes[3];
            return ret;
        }

        /// <summary>
        /// Searches for a free IP Address to offer to device requesting
        /// - First: Checks if the mac has already reserved an IP Address (return this address)
        /// - Second: Checks all inside DHCP range IPs for already reserved by another device IP
        /// - Thirth: Checks if reachable by ping before offer free IP
        /// </summary>
        /// <param name="Mac">mac address of device requesting</param>
        /// <returns>IP Address if found, else null</returns>
        private string GetFreeIPAddress(string Mac)
        {
            // check if IP already reserved for Mac, return that IP again (in case offer-timeout was too long) (should not happen by the thirth check)
            string alreadyReservedIP = GetReservedIPAddress(Mac);
            // A device that repeats DISCOVER gets the same address back; GetReservedIPAddress also
            // renews that entry's timestamp.
            if (!string.IsNullOrWhiteSpace(alreadyReservedIP)) return alreadyReservedIP;

            try
            {
                // With the configured range, start is 3232235750 and end is 3232235775, which
                // gives 26 candidates, 230 through 255.
                UInt32 start = IPAddressToLongBackwards(START_IPADDRESS);
                UInt32 end = IPAddressToLongBackwards(STOP_IPADDRESS);
                for (UInt32 ip = start; ip <= end; ++ip)
                {
                    // Unpacks the number back to four bytes in the same order that
                    // IPAddressToLongBackwards packed them.
                    byte[] bytes = new byte[4];
                    bytes[3] = (byte)ip;
                    bytes[2] = (byte)(ip >> 8);
                    bytes[1] = (byte)(ip >> 16);
                    bytes[0] = (byte)(ip >> 24);
                    IPAddress address = new IPAddress(bytes);
                    string ipString = address.ToString();

                    // check if IP was offered by this DHCP Server right now or is reserved for a device -> check next IP
                    lock (OfferedIPsLocker)
                    {
                        if (OfferedIPs.ContainsKey(ipString))
                        {
                            var offerBefore = OfferedIPs[ipString];
                            if (offerBefore != null)
                            {
                                // IP was offered and waits for request not longer than 300s ago or is assigned and lease time not expired -> ignore IP
                                if ((!offerBefore.Assigned && (DateTime.UtcNow - offerBefore.Timestamp).TotalSeconds < 300) || (offerBefore.Assigned && (DateTime.UtcNow - offerBefore.Timestamp).TotalSeconds < offerBefore.LeaseTime))
                                {
                                    continue;
                                }
                                // Offer is older than 300s but not assigned or lease time expired
                                else
                                {
                                    // A stale entry is dropped and the address is checked again by
                                    // ping in the same pass, so it can be offered at once.
                                    OfferedIPs.Remove(ipString);
                                }
                            }
                        }
                        // ping check to avoid doubled IP assignments (for example manual or another device set to IP-range of this DHCP Server)
                        if (!CheckAlive(address.ToString()))
                        {
                            // A new offer has Assigned false and LeaseTime 0, so only the 300 s
                            // rule can free it until a REQUEST locks it.
                            OfferedIPs[ipString] = new DHCPOffer() { Timestamp = DateTime.UtcNow, OfferedIP = ipString, RequestingMac = Mac }; // reserve IP during DISCOVER, will be removed on expiration or if not requested within time-threshold
                            return address.ToString(); // return after ping to avoid doubt
                        }
                    }
                }
            }
            catch (Exception ex) { LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"DHCP Server: GetIPAdd failed", Exception = ex, ReportToUser = true, EventType = LogType.Warn }); return null; }
            LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"DHCP Server: No IPs left, can't offer IP", ReportToUser = true, EventType = LogType.Info });
            return null;
        }

        /// <summary>
        /// Gets the IP Address reserved for a mac and refreshes its timestamp
        /// </summary>
        /// <param name="Mac">mac of requesting device</param>
        /// <returns>IP Address if reserved, else null</returns>
        private string GetReservedIPAddress(string Mac)
        {
            lock (OfferedIPsLocker)
            {
                // Returns the first entry for this mac, whether it is assigned or only offered,
                // and renews its timestamp. Each DISCOVER or REQUEST from that device therefore
                // pushes back its expiry.
                var dhcpOfr = OfferedIPs.Values.Where(x => x.RequestingMac == Mac).FirstOrDefault();
                if (dhcpOfr != null)
                {
                    dhcpOfr.Timestamp = DateTime.UtcNow;
                    return dhcpOfr.OfferedIP;
                }
            }
            return null;
        }

        /// <summary>
        /// Locks a reserved IP Address by setting the 'Assigned' Bit of the Offered IP
        /// </summary>
        /// <param name="IP">IP Address to lock</param>
        /// <param name="Mac">mac address of requesting device</param>
        /// <param name="LeaseTime">Time in s how long the mac should be allowed to use this IP</param>
        private void LockReservedIPAddress(string IP, string Mac, UInt32 LeaseTime)
        {
            lock (OfferedIPsLocker)
            {
                DHCPOffer dhcpofr = null;
                // The entry normally exists, because the IP came from GetReservedIPAddress. The
                // else branch covers an entry that was removed in between.
                if (OfferedIPs.ContainsKey(IP))
                {
                    dhcpofr = OfferedIPs[IP];
                    dhcpofr.Timestamp = DateTime.UtcNow;
                    dhcpofr.Assigned = true;
                    dhcpofr.LeaseTime = LeaseTime;
                    dhcpofr.RequestingMac = Mac;
                }
                else
                {
                    OfferedIPs[IP] = new DHCPOffer() { Timestamp = DateTime.UtcNow, OfferedIP = IP, RequestingMac = Mac, Assigned = true, LeaseTime = LeaseTime }; // assign IP on REQUEST, will be removed when the lease time has expired
                }
            }
        }

        /// <summary>
        /// Gets an existing optionData from the received DHCP packge, refer RFC 1533 - 3.1
        /// </summary>
        /// <param name="DHCPTyp">DHCP Option data as DHCPOptionEnum</param>
        /// <param name="DHCPMessage">received DHCP-Package</param>
        /// <returns>returns data for requested DHCP Option</returns>
        private byte[] GetOptionData(DHCPOptionEnum DHCPTyp, DHCPMessageStruct DHCPMessage)
        {

            // Options are laid out as code, length, data. Example: bytes 53,1,1 give the code 53
            // and return {1}.
            int optionCode = 0;
            byte tmpChar;
            byte tmpLen = 0;

            try
            {
                optionCode = (int)DHCPTyp;
                int index;
                // D_options starts right after the magic cookie, which is held separately in
                // M_Cookie, so index 0 is the first option code.
                for (index = 0; index < DHCPMessage.dStruct.D_options.Length; index++)
                {
                    tmpChar = DHCPMessage.dStruct.D_options[index];
                    if (tmpChar == optionCode)
                    {
                        // A length byte that runs past the end of the array throws. The exception
                        // is logged and null is returned.
                        tmpLen = DHCPMessage.dStruct.D_options[index + 1];
                        byte[] ret = new byte[tmpLen];
                        Array.Copy(DHCPMessage.dStruct.D_options, index + 2, ret, 0, tmpLen);
                        return ret;
                    }
                    else
                    {
                        tmpLen = DHCPMessage.dStruct.D_options[index + 1];
                        // Adding len + 1 here and the loop's ++ together skip the length byte and
                        // the data, landing on the next code.
                        index = index + tmpLen + 1;
                    }
                }
            }
            catch (Exception ex) { LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"DHCP Server: GetOptionData from DHCP message failed", Exception = ex, ReportToUser = true, EventType = LogType.Warn }); }

            // Null also means the option is absent; GetMessageType then reports DHCPNONE and the
            // packet is ignored.
            return null;
        }

        /// <summary>
        /// Converts requested bytes to a readable string for debugging
        /// </summary>
        /// <param name="dByte">bytearray to convert</param>
        /// <param name="hLength">length of array</param>
        /// <returns>readable bytes as string</returns>
        public string ByteToString(byte[] dByte, byte hLength)
        {
            string sFormat;
            try
            {
                sFormat = string.Empty;
                if (dByte != null)
                {
                    // Formats hLength bytes as hex pairs joined by ':'. Example: {0x00,0x1A,0x2B}
                    // with hLength 3 gives "00:1A:2B". hLength 0 gives an empty string, and an
                    // array shorter than hLength gives an empty string through the catch.
                    for (int index = 0; (index <= (hLength - 1)); index++)
                    {
                        sFormat = (sFormat + dByte[index].ToString("X2"));
                        if ((index < (hLength - 1)))
                        {
                            sFormat = (sFormat + ":");
                        }
                    }
                }
                return sFormat;
            }
            catch (Exception ex) { LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"DHCP Server: ByteToString failed", Exception = ex, ReportToUser = true, EventType = LogType.Warn }); return string.Empty; }
            finally
            {
                sFormat = null;
            }
        }

        /// <summary>
        /// Converts a received DHCP-Package to the DHCPMessageType
        /// </summary>
        /// <param name="DHCPMessage">received DHCP-Package</param>
        /// <returns>DHCPMessageType of received DHCP-Package</returns>
        public DHCPMessageType GetMessageType(DHCPMessageStruct DHCPMessage)
        {
            try
            {
                byte[] messageTypeData = GetOptionData(DHCPOptionEnum.DHCPMessageType, DHCPMessage);
                if (messageTypeData != null)
                {
                    // Only the first data byte is used as the message type.
                    return (DHCPMessageType)messageTypeData[0];
                }
            }
            catch (Exception ex) { LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"DHCP Server: GetMessageType failed", Exception = ex, ReportToUser = true, EventType = LogType.Warn }); }

            return DHCPMessageType.DHCPNONE;
        }

        /// <summary>
        /// Creates the DHCP offer with actual OptionData, refer RFC 1533 - 3.2
        /// </summary>
        /// <param name="DHCPMessage">received DHCP message from requesting device</param>
        /// <param name="OptionReplyMsg">DHCP offer typ to send as response of request</param>
        private void CreateOptionStruct(ref DHCPMessageStruct DHCPMessage, DHCPMessageType OptionReplyMsg)
        {
            byte[] ParameterRequestList;
            byte[] tmpStorage;
            try
            {
                // The parameter request list must be read before D_options is cleared below,
                // because it is taken from the received options.
                ParameterRequestList = GetOptionData(DHCPOptionEnum.ParameterRequestList, DHCPMessage);
                // Clear Last Options
                DHCPMessage.dStruct.D_options = null;

                // Create DHCP Message Type: DHCPOFFER, refer RFC 1533 - 9.6
                CreateOptionElement(DHCPOptionEnum.DHCPMessageType, new byte[] { (byte)OptionReplyMsg }, ref DHCPMessage.dStruct.D_options);

                byte[] serverIdentifier = IPAddress.Parse(DHCPMessage.dData.MyIP).GetAddressBytes();
                CreateOptionElement(DHCPOptionEnum.ServerIdentifier, serverIdentifier, ref DHCPMessage.dStruct.D_options);

                // Options are added in the order the device asked for them. Codes not listed in
                // the switch are left out, and a missing request list adds nothing here.
                foreach (byte optionNumber in ParameterRequestList ?? new byte[0])
                {
                    byte[] dataBytes = null;
                    switch ((DHCPOptionEnum)optionNumber)
                    {
                        // Subnetmask
                        case DHCPOptionEnum.SubnetMask:
                            dataBytes = IPAddress.Parse(DHCPMessage.dData.SubMask).GetAddressBytes();
                            break;
                        // Router IP-Address
                        case DHCPOptionEnum.Router:
                            dataBytes = IPAddress.Parse(DHCPMessage.dData.RouterIP).GetAddressBytes();
                            break;
                        // IP-Address
                        case DHCPOptionEnum.DomainNameServer:
                            dataBytes = IPAddress.Parse(DHCPMessage.dData.DomainIP).GetAddressBytes();
                            break;
                        // Device Name
                        case DHCPOptionEnum.DomainName:
                            dataBytes = System.Text.Encoding.ASCII.GetBytes(DHCPMessage.dData.ServerName);
                            break;
                        // already added above
                        case DHCPOptionEnum.ServerIdentifier: break;
                        // Log Server IP-Address
                        case DHCPOptionEnum.LogServer:
                            dataBytes = IPAddress.Parse(DHCPMessage.dData.LogServerIP).GetAddressBytes();
                            break;
                        // not sent
                        case DHCPOptionEnum.NetBIOSoverTCPIPNameServer: break;
                    }
                    if (dataBytes != null)
                        CreateOptionElement((DHCPOptionEnum)optionNumber, dataBytes, ref DHCPMessage.dStruct.D_options);
                }
                // Lease time in network byte order. Example: 2000 = 0x000007D0 gives
                // {0x00,0x00,0x07,0xD0}. T1 is half the lease time and T2 seven eighths of it.
                tmpStorage = new byte[4];
                tmpStorage[3] = (byte)(DHCPMessage.dData.LeaseTime);
                tmpStorage[2] = (byte)(DHCPMessage.dData.LeaseTime >> 8);
                tmpStorage[1] = (byte)(DHCPMessage.dData.LeaseTime >> 16);
                tmpStorage[0] = (byte)(DHCPMessage.dData.LeaseTime >> 24);
                CreateOptionElement(DHCPOptionEnum.IPAddressLeaseTime, tmpStorage, ref DHCPMessage.dStruct.D_options);
                CreateOptionElement(DHCPOptionEnum.RenewalTimeValue_T1, BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)(DHCPMessage.dData.LeaseTime / 2))), ref DHCPMessage.dStruct.D_options);
                CreateOptionElement(DHCPOptionEnum.RebindingTimeValue_T2, BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)(DHCPMessage.dData.LeaseTime / 8 * 7))), ref DHCPMessage.dStruct.D_options);

                // The End-Option must to be enclosed, refer RFC 1533 - 3.2
                Array.Resize(ref DHCPMessage.dStruct.D_options, DHCPMessage.dStruct.D_options.Length + 1);
                Array.Copy(new byte[] { 0xFF }, 0, DHCPMessage.dStruct.D_options, DHCPMessage.dStruct.D_options.Length - 1, 1);
            }
            catch (Exception ex) { LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"DHCP Server: CreateOptionStruct failed", Exception = ex, ReportToUser = true, EventType = LogType.Warn }); }

        }

        /// <summary>
        /// Send DHCP offer with actual data
        /// </summary>
        /// <param name="msgType">DHCP message type to send</param>
        /// <param name="DHCPMessage">received DHCP message to sent answer</param>
        public void SendDHCPMessage(DHCPMessageType msgType, DHCPMessageStruct DHCPMessage)
        {
            try
            {
                // 2 marks the packet as a reply from the server.
                DHCPMessage.dStruct.D_op = 2;
                // An unparsable SubMask throws here, before anything is built, so nothing is sent
                // and only a warning is logged.
                byte[] subNetMask = IPAddress.Parse(DHCPMessage.dData.SubMask).GetAddressBytes();
                if (string.IsNullOrWhiteSpace(DHCPMessage.dData.IPAddr))
                    DHCPMessage.dStruct.D_yiaddr = new byte[4];
                else
                    DHCPMessage.dStruct.D_yiaddr = IPAddress.Parse(DHCPMessage.dData.IPAddr).GetAddressBytes();

                byte[] serverName = Encoding.ASCII.GetBytes(DHCPMessage.dData.ServerName);

                // Replaces the received options with the reply's options before the packet is
                // serialized.
                CreateOptionStruct(ref DHCPMessage, msgType);

                var arrayDHCP = BuildDataStructure(DHCPMessage.dStruct);
                UDPClient.SendData(arrayDHCP);
            }
            catch (Exception ex) { LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"DHCP Server: SendDHCPMessage failed", Exception = ex, ReportToUser = true, EventType = LogType.Warn }); }
        }

        /// <summary>
        /// Prepare DHCP message to sent as byte array
        /// </summary>
        /// <param name="MessageFields">DHCP Data structure to send</param>
        /// <returns></returns>
        private byte[] BuildDataStructure(DHCPMessageStruct.DHCPstruct MessageFields)
        {
            try
            {
                byte[] tmpArr = new byte[0];
                // This field order is the fixed on-wire header layout, with the options last.
                // Reordering these calls breaks every packet.
                AddOptionElement(new byte[] { MessageFields.D_op }, ref tmpArr);
                AddOptionElement(new byte[] { MessageFields.D_htype }, ref tmpArr);
                AddOptionElement(new byte[] { MessageFields.D_hlen }, ref tmpArr);
                AddOptionElement(new byte[] { MessageFields.D_hops }, ref tmpArr);
                AddOptionElement(MessageFields.D_xid, ref tmpArr);
                AddOptionElement(MessageFields.D_secs, ref tmpArr);
                AddOptionElement(MessageFields.D_flags, ref tmpArr);
                AddOptionElement(MessageFields.D_ciaddr, ref tmpArr);
                AddOptionElement(MessageFields.D_yiaddr, ref tmpArr);
                AddOptionElement(MessageFields.D_siaddr, ref tmpArr);
                AddOptionElement(MessageFields.D_giaddr, ref tmpArr);
                AddOptionElement(MessageFields.D_chaddr, ref tmpArr);
                AddOptionElement(MessageFields.D_sname, ref tmpArr);
                AddOptionElement(MessageFields.D_file, ref tmpArr);
                AddOptionElement(MessageFields.M_Cookie, ref tmpArr);
                AddOptionElement(MessageFields.D_options, ref tmpArr);

                return tmpArr;
            }
            catch (Exception ex) { LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"DHCP Server: BuildDataStructure failed", Exception = ex, ReportToUser = true, EventType = LogType.Warn }); return null; }
        }

        /// <summary>
        /// Adds a Element to the target array
        /// </summary>
        /// <param name="FromValue">bytes to add</param>
        /// <param name="TargetArray">target array as reference</param>
        private void AddOptionElement(byte[] FromValue, ref byte[] TargetArray)
        {
            try
            {
                // A null FromValue throws before the resize, so that field is skipped after
                // logging and every later field shifts forward.
                if (TargetArray != null)
                    Array.Resize(ref TargetArray, TargetArray.Length + FromValue.Length);
                else
                    Array.Resize(ref TargetArray, FromValue.Length);

                Array.Copy(FromValue, 0, TargetArray, TargetArray.Length - FromValue.Length, FromValue.Length);
            }
            catch (Exception ex) { LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"DHCP Server: AddOptionElement failed", Exception = ex, ReportToUser = true, EventType = LogType.Warn }); }
        }

        /// <summary>
        /// Create element as basic component for holding option data
        /// </summary>
        /// <param name="Code">option code as DHCPOptionEnum</param>
        /// <param name="DataToAdd">Option data</param>
        /// <param name="AddtoMe">array to hold element</param>
        private void CreateOptionElement(DHCPOptionEnum Code, byte[] DataToAdd, ref byte[] AddtoMe)
        {
            try
            {
                byte[] _Add = new byte[DataToAdd.Length + 2];

                _Add[0] = (byte)Code;
                // The length is a single byte. Data over 255 bytes keeps only the low byte, for
                // example 300 becomes 44.
                _Add[1] = (byte)DataToAdd.Length;

                Array.Copy(DataToAdd, 0, _Add, 2, DataToAdd.Length);

                if (AddtoMe == null)
                    Array.Resize(ref AddtoMe, _Add.Length);
                else
                    Array.Resize(ref AddtoMe, AddtoMe.Length + _Add.Length);

                Array.Copy(_Add, 0, AddtoMe, AddtoMe.Length - _Add.Length, _Add.Length);
            }
            catch (Exception ex) { LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"DHCP Server: CreateOptionElement failed", Exception = ex, ReportToUser = true, EventType = LogType.Warn }); }
        }

        private UDP_Server UDPClient;

        private class DHCPOffer
        {
            public DateTime Timestamp;
            public string RequestingMac;
            public string OfferedIP;
            public UInt32 LeaseTime;
            public bool Assigned;
        }

        private class DHCPPackages
        {
            public Dictionary<DHCPMessageType, DateTime> LastPackageTime = new Dictionary<DHCPMessageType, DateTime>();
        }
    }
}
