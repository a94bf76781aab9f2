using log4net;

using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace item.ControllerCore
{
    /// <summary>
    /// This Class implements UDP communication
    /// </summary>
    public class UDPCom
    {
        // UDP address of the controller
        private IPAddress IPAddr = IPAddress.Parse("192.168.0.82");

        // UDP port of the controller
        private Int32 Port = 8802;

        // UDP client for communication
        private UdpClient udpClient;

        // Start value of the serial number in the telegrams
        private Int32 SequenceNumber;

        /// <summary>
        /// Set by Connect and cleared by Close. When true, Send uses the connected default remote;
        /// otherwise it addresses IPAddr and Port explicitly.
        /// </summary>
        private bool connected = false;

        public bool Connected { get { return connected; } }

        public bool SendFWDData;

        /// <summary>
        /// Constructor
        /// </summary>
        public UDPCom()
        {
            SequenceNumber = 0;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~UDPCom()
        {
            // Close tolerates a null or already closed client, so running it from the finalizer is
            // harmless.
            this.Close();
        }

        /// <summary>
        /// Sets the UDP address of the controller
        /// </summary>
        /// <param name="IPAddr">IP address</param>
        /// <param name="port">Port</param>
        public void SetUDPIPAddress(string IPAddr, Int32 _Port)
        {
            // IPAddress.Parse throws before Port is assigned, so an invalid address leaves both
            // the old address and the old port in place.
            try
            {
                // Convert string to IPAdresse
                this.IPAddr = IPAddress.Parse(IPAddr);

                // Set port
                Port = _Port;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the UDP communication and connects the client to the controller 
        /// </summary>
        /// <returns>True: Connected. False: Not connected</returns>
        public bool Connect()
        {
            this.connected = false;
            try
            {
                // Always starts from a fresh UdpClient. Connecting a UDP socket also limits
                // receives to datagrams from that remote.
                Close();
                Open();

                if (udpClient != null)
                {
                    udpClient.Connect(IPAddr, Port);
                    this.connected = true;
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return this.connected;
        }

        /// <summary>
        /// Opens the client for the UDP communication 
        /// </summary>
        public void Open()
        {
            try
            {
                udpClient = new UdpClient();

                if (udpClient != null && udpClient.Client != null)
                {
                    // The receive timeout turns a missing reply into a SocketException, which
                    // ReadFromSerialPort maps to 0.
                    udpClient.Client.ReceiveTimeout = ControllerCore.TRANSMISSION_TIMEOUT;
                    this.SendFWDData = false;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Close the client for the UDP communication
        /// </summary>
        public void Close()
        {
            try
            {
                udpClient?.Close();
            }
            catch
            {
            }
            udpClient = null;
            connected = false;
        }

        /// <summary>
        /// Sends a UDP telegram to the controller
        /// </summary>
        /// <param name="data">String that should be sent</param>
        /// <returns>0: Error. >0: Length od the sent string.</returns>
        public Int32 WriteToSerialPort(string data)
        {
            if (udpClient == null)
                return 0;

            string TransmitString;     

            if (SendFWDData)
            {
                // Attach prefix for FWD data
                TransmitString = string.Format("FWDSMTX     0000    {1}", SequenceNumber, data);
            }
            else
            {
                // Generate telegram with prefix and sequence number
                TransmitString = string.Format("{0:X4}MTX     0000    {1}", SequenceNumber, data);
            }

            // Convert string into byte array
            Byte[] sendBytes = Encoding.ASCII.GetBytes(TransmitString);

            try
            {
                // Send data
                if (connected)
                {
                    if (udpClient.Send(sendBytes, sendBytes.Length) > 0)
                        return data.Length;
                }
                else
                {
                    if (udpClient.Send(sendBytes, sendBytes.Length, IPAddr.ToString(), Port) > 0)
                        return data.Length;
                }
            }
            catch (Exception)
            {
            }

            // Data not successfully sent
            return 0;
        }

        /// <summary>
        /// Read from the UDP client
        /// </summary>
        /// <param name="data">String that is received</param>
        /// <returns>0: Error. >0: Length od the received string.</returns>
        public Int32 ReadFromSerialPort(ref string data)
        {
            if (udpClient == null)
                return 0;

            // Setup receive end point
            IPEndPoint ep = new IPEndPoint(IPAddress.Any, Port);

            try
            {
                // Read data
                int SequenceNumberRead;
                string strReadData;
                int ResyncCounter = 0;
                Byte[] recBytes;

                // Replies with a lower sequence number are stale and are dropped, up to 6 receives
                // in total. In FWD mode the check is bypassed by treating the reply as matching.
                do
                {
                    recBytes = udpClient.Receive(ref ep);
                    strReadData = Encoding.ASCII.GetString(recBytes);

                    if (SendFWDData)
                    {
                        SequenceNumberRead = SequenceNumber;
                    }
                    else
                    {
                        // Get sequence number of the received telegram
                        int.TryParse(strReadData.Substring(0, 4), System.Globalization.NumberStyles.HexNumber, null, out SequenceNumberRead);
                    }

                    ResyncCounter += 1;
                } while ((SequenceNumberRead < SequenceNumber) && (ResyncCounter < 6));

                if (SequenceNumberRead == SequenceNumber)
                {
                    // increment sequence number
                    if (++SequenceNumber > 9999)
                        SequenceNumber = 0;

                    // Read data without Sequence number, FWDS and telegram type 
                    data = strReadData.Substring(20);
                    return strReadData.Length - 20;
                }
                else
                {
                    // increment sequence number
                    if (++SequenceNumber > 9999)
                        SequenceNumber = 0;

                    // A mismatched sequence number returns 0 and leaves data unchanged.
                    return 0;
                }
            }
            catch (SocketException e)
            {
                // get socket error code
                int ErrorCode = e.ErrorCode;
                // A timeout returns 0 without advancing the sequence number.
                return 0;
            }
        }

        /// <summary>
        /// Clears the UDP connection
        /// </summary>
        public void ClearConnection()
        {
            // Setup receive end point
            IPEndPoint ep = new IPEndPoint(IPAddress.Any, Port);

            // Drops at most one pending datagram, waiting up to the receive timeout. Every
            // exception is swallowed.
            try
            {
                // Clear data
                Byte[] recData = udpClient.Receive(ref ep);
            }
            catch (Exception)
            {
            }
        }
    }
}
