/*
 * Sends and receives UDP datagrams, unicast, multicast or broadcast, on one background thread.
 * OpenConnection creates the receive and send sockets and starts a thread named UDP_Server running
 * SendLoop; SendData only queues packets under QueueLock, and that thread sends them and polls the
 * receive socket, raising OnDataReceived with a copy of each datagram. Socket errors are counted
 * in FailedAttempts instead of being thrown; once the count passes MaxFailedAttempts the loop
 * stops, closes both sockets and sets PermanentError, which makes IsRunning false. CloseConnection
 * stops the thread and closes the sockets.
 */
using item.Logger;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace item.ControllerCore
{
    public class UDP_Server
    {
        //Incoming and Outgoing Sockets
        Socket SendSocket = null;
        /// <summary>
        /// Target of the send socket in the non-broadcast case; the socket is connected to it, so
        /// Send needs no address.
        /// </summary>
        IPEndPoint SendEP;
        Socket ReceiveSocket = null;
        /// <summary>
        /// Local endpoint the receive socket binds to: any address, the given port.
        /// </summary>
        IPEndPoint ReceiveEP;

        // flags if we receive and/or send stuff
        bool ReceiveActive;
        /// <summary>
        /// Both flags are set by OpenConnection from its arguments after the sockets are opened;
        /// when false, SendData drops packets and the loop skips that direction.
        /// </summary>
        bool SendActive;

        //Command / reply queues
        Queue<byte[]> QueuedCommands = new Queue<byte[]>();

        /// <summary>
        /// Runs SendLoop; replaced on each OpenConnection that enables a direction.
        /// </summary>
        Thread NetworkThread = null;
        /// <summary>
        /// Volatile because callers write it and the loop thread reads it; setting it makes the
        /// loop leave at its next check.
        /// </summary>
        volatile bool Closing = false;

        /// <summary>
        /// Guards QueuedCommands; the loop holds it while it drains the queue, so SendData waits
        /// during a drain.
        /// </summary>
        object QueueLock = new object();

        //Event if new Data is received
        public event EventHandler<UDPReadMessageArgs> OnDataReceived;
        public event EventHandler<LogMessageEventArgs> OnLogMessage;

        //Give up if error counter gets too high
        int FailedAttempts = 0;
        /// <summary>
        /// The loop gives up once FailedAttempts exceeds this, i.e. on the 51st failure with no
        /// success between, since each successful receive or send resets the count to 0.
        /// </summary>
        int MaxFailedAttempts = 50;
        /// <summary>
        /// Set when the loop gives up; IsRunning then reports false until OpenConnection starts a
        /// new thread.
        /// </summary>
        bool PermanentError = false;

        /// <summary>
        /// Create new instance of UDP Client
        /// </summary>
        public UDP_Server(bool Receive, string ReceiveHost, int ReceivePort, bool Send, string SendHost, int SendFromPort, int SendToPort)
        {
            // An exception inside OpenConnection is logged and rethrown to the caller of this
            // constructor.
            OpenConnection(Receive, ReceiveHost, ReceivePort, Send, SendHost, SendFromPort, SendToPort);
        }

        /// <summary>
        /// DO NOT USE THIS ONE, ONLY FOR TESTING!
        /// </summary>
        public UDP_Server()
        {
        }

        /// <summary>
        /// Closes and recreated the sockets and tryes to reconnect to the target hosts
        /// </summary>
        public void OpenConnection(bool Receive, string ReceiveHost, int ReceivePort, bool Send, string SendHost, int SendFromPort, int SendToPort)
        {
            // The old thread is stopped before new sockets are made because on exit it closes
            // whatever sockets the fields hold at that moment; the flags are set before the new
            // thread starts reading them.
            try
            {
                // first kill old thread
                if (NetworkThread != null)
                {
                    // The old loop sees Closing at its next check, leaves, and closes both sockets
                    // on its way out. Join waits until it has, unless this runs on that thread.
                    Closing = true;
                    try
                    {
                        if (NetworkThread != Thread.CurrentThread) NetworkThread.Join();
                    }
                    catch (Exception) { }                    
                }

                // Open failures are caught and counted inside the Open methods, so the thread
                // still starts and skips a socket field left null.
                if (Receive) OpenReceiveSocket(ReceiveHost, ReceivePort);
                
                // The fixed 100 is the multicast time-to-live.
                if (Send) OpenSendSocket(SendHost, SendFromPort, SendToPort, 100);

                ReceiveActive = Receive;
                SendActive = Send;

                // With both directions off no thread is started, and IsRunning reads false.
                if (SendActive || ReceiveActive)
                {
                    Closing = false;
                    PermanentError = false;
                    NetworkThread = new Thread(SendLoop);
                    NetworkThread.Name = "UDP_Server";

                    NetworkThread.Start();
                }

            }
            catch (Exception E)
            {
                OnLogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "[UDP Server] Exception on opening: " + E.Message, Exception = E, EventType = LogType.Error });
                // Rethrows after logging, so callers see the exception.
                throw E;
            }

        }

        /// <summary>
        /// Calling it again finds a null thread and null sockets and does nothing beyond setting
        /// Closing.
        /// </summary>
        public void CloseConnection()
        {
            Closing = true;
            lock (QueueLock)
            {
                Monitor.Pulse(QueueLock);
            }

            if (NetworkThread != null)
            {
                // Waits until the thread has ended, unless this runs on that thread. The sockets
                // are closed here either way, and the thread also closes them when it exits. Both
                // close methods do nothing when the field is already null.
                if (NetworkThread != Thread.CurrentThread) NetworkThread.Join();
                NetworkThread = null;
            }

            CloseReceiveSocket();
            CloseSendSocket();
        }

        /// <summary>
        /// Send datagram to opened socket
        /// </summary>
        public void SendData(byte[] package)
        {
            // Packets are dropped without notice when sending is off or 100 are already waiting.
            if (SendActive && QueuedCommands.Count < 100)
            {
                lock (QueueLock)
                {
                    QueuedCommands.Enqueue(package);
                }
            }
        }

        /// <summary>
        /// Sends ASCII to current connection as byte array
        /// </summary>
        public void SendData(string package)
        {
            if (SendActive && QueuedCommands.Count < 100)
            {
                try
                {
                    // ASCII encoding replaces characters outside ASCII with '?'.
                    byte[] arr = System.Text.Encoding.ASCII.GetBytes(package);

                    lock (QueueLock)
                    {
                        QueuedCommands.Enqueue(arr);
                    }
                }
                catch (Exception E)
                {
                    OnLogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"[UDP Server] Exception sending string: '{package}'. " + E.Message, Exception = E, EventType = LogType.Warn });
                }
            }
        }

        public bool IsRunning
        {
            get
            {
                // True only with at least one socket open, the loop thread alive and no permanent
                // error.
                return ((SendSocket != null || ReceiveSocket != null) && NetworkThread != null && NetworkThread.IsAlive && !PermanentError);
            }
        }


        // creates the sockets
        private void OpenSendSocket(string mcastGroup, int SourcePort, int DestinationPort, int ttl)
        {
            // Binds the send socket to SourcePort on all interfaces and connects it to the
            // broadcast address or to mcastGroup, so later sends need no endpoint. Any exception
            // is logged and counted rather than thrown.
            try
            {
                if (SendSocket != null) CloseSendSocket(); // close previously opened socket

                SendSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                SendSocket.ExclusiveAddressUse = false; // required to multicast
                SendSocket.MulticastLoopback = true;
                SendSocket.SendBufferSize = 65000; // max MTU theoretical

                // hints for socket behaviour on TCPIP stack
                SendSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);
                SendSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastLoopback, true);

                IPEndPoint TargetEP = new IPEndPoint(IPAddress.Any, SourcePort); // sets outgoing port

                SendSocket.Bind(TargetEP);                                      // bind outgoing port and endpoint                

                // Time-to-live for multicast packets; OpenConnection passes 100.
                SendSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, ttl);
                
                // multicast broadcast?
                if(mcastGroup == "255.255.255.255")
                {
                    SendSocket.EnableBroadcast = true;
                    SendSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                    
                    IPEndPoint multicast_ep = new IPEndPoint(IPAddress.Broadcast, DestinationPort);
                    SendSocket.Connect(multicast_ep);           // connect to sent broadcast target point
                }
                else
                {
                    // make our endpoint with ip string bytes and target port
                    SendEP = NetHelper.ParseEndpoint(mcastGroup, DestinationPort);      // sends to group

                    int i = 0;
                    try
                    {
                        i = int.Parse(mcastGroup.Substring(0, mcastGroup.IndexOf('.')));
                    }
                    catch
                    {
                        mcastGroup = "127.0.0.1";
                    }

                    if (i >= 224 && i <= 239)
                    {
                        SendSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(SendEP.Address));
                    }

                    SendSocket.Connect(SendEP);           // connect to sent multicast group
                }


                OnLogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"[UDPServer] sending on: {mcastGroup} Port: {DestinationPort.ToString()} TTL: {ttl.ToString()}" });
            }
            catch (Exception e)
            {
                // Counted so repeated open failures also bring the loop closer to giving up.
                FailedAttempts++;
                OnLogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"[UDPServer] error sending: {mcastGroup} Port: {DestinationPort.ToString()} - {e.Message}", Exception = e });
            }

        }
        // creates the sockets
        private void OpenReceiveSocket(string mcastGroup, int mcastPort)
        {
            // Binds the receive socket to mcastPort on all interfaces, then enables broadcast or
            // joins the multicast group depending on mcastGroup; errors are logged and counted.
            try
            {
                if (ReceiveSocket != null) CloseReceiveSocket(); // close previously opened socket

                ReceiveEP = new IPEndPoint(IPAddress.Any, mcastPort);

                ReceiveSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                ReceiveSocket.ExclusiveAddressUse = false;                  // required to multicast
                ReceiveSocket.MulticastLoopback = true;
                ReceiveSocket.ReceiveBufferSize = 65000;                    // max MTU theoretical


                // hints for socket behaviour on TCPIP stack
                ReceiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);

                ReceiveSocket.Bind(ReceiveEP);                              // bind to port and all IF
                
                // multicast broadcast?
                if (mcastGroup == "255.255.255.255")
                {
                    ReceiveSocket.EnableBroadcast = true;
                    ReceiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);                    
                }
                else
                {
                    // Same first-octet test as the send side; outside 224–239 no membership is
                    // added, and the bound port receives plain unicast datagrams.
                    int i = 0;
                    try
                    {
                        i = int.Parse(mcastGroup.Substring(0, mcastGroup.IndexOf('.')));
                    }
                    catch
                    {
                        mcastGroup = "127.0.0.1";
                    }

                    if (i >= 224 && i <= 239)
                    {
                        // make our Multicast IP address structure  
                        IPAddress ip = NetHelper.ParseEndpoint(mcastGroup).Address;

                        // Joins the group on the interface the system picks for IPAddress.Any.
                        ReceiveSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(ip, IPAddress.Any));                                      // sets group membership
                    }
                }

                OnLogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"[UDPServer] receiving on: {mcastGroup} Port: {mcastPort.ToString()}" });

            }
            catch (Exception e)
            {
                FailedAttempts++;
                OnLogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"[UDPServer] error receiving: {mcastGroup} Port: {mcastPort.ToString()} - {e.Message}", Exception = e });
            }

        }


        /// <summary>
        /// Logs, closes and clears the field, and does nothing when it is already null; both the
        /// loop thread and CloseConnection call it.
        /// </summary>
        private void CloseSendSocket()
        {
            try
            {
                if (SendSocket != null)
                {
                    OnLogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "[UDPServer] closed UDP sender" });
                    SendSocket.Close();
                    SendSocket = null;
                }
            }
            catch (Exception e)
            {
                FailedAttempts++;
                OnLogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "[UDPServer] Exception on stopping sender: " + e.Message, Exception = e });
            }
        }

        /// <summary>
        /// Receive counterpart of CloseSendSocket with the same null handling.
        /// </summary>
        private void CloseReceiveSocket()
        {
            try
            {
                if (ReceiveSocket != null)
                {
                    OnLogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "[UDPServer] closed UDP receiver" });
                    ReceiveSocket.Close();
                    ReceiveSocket = null;
                }
            }
            catch (Exception e)
            {
                FailedAttempts++;
                OnLogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "[UDPServer] Exception on stopping receiver: " + e.Message, Exception = e });
            }
        }


        // Threaded Sender / receiver system
        private void SendLoop()
        {
            // Each pass receives at most one datagram, then sends everything queued, until Closing
            // is set or failures pile up.
            byte[] IO_Buffer = null;
            byte[] arr = null;
            int num_bytes = 0;


            // The read buffer is sized from the socket's receive buffer size, and the timeout
            // limits any blocking read to 100 ms.
            if (ReceiveSocket != null)
            {
                ReceiveSocket.ReceiveTimeout = 100;

                IO_Buffer = new byte[ReceiveSocket.ReceiveBufferSize];                              // IO Buffer for sockethandling
            }
            // ReceiveFrom overwrites this with the sender's address, which is handed out with the
            // data.
            EndPoint SenderEP = new IPEndPoint(IPAddress.Any, 0);

            // The loop does not sleep; it polls Available instead of blocking on a read.
            while (!Closing)
            {
                // Giving up resets the count, marks PermanentError and leaves the loop, which then
                // closes both sockets.
                if (FailedAttempts > MaxFailedAttempts)
                {
                    OnLogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "[UDPServer] I have given up after " + MaxFailedAttempts + " attempts", EventType = LogType.Warn, ReportToUser = true });
                    FailedAttempts = 0;
                    PermanentError = true;
                    break;
                }

                try
                {
                    if (ReceiveActive && ReceiveSocket != null)
                    {
                        try
                        {
                            // Reading only when data is waiting keeps the read from holding up the
                            // sending half.
                            if (ReceiveSocket.Available > 0)
                            {

                                num_bytes = ReceiveSocket.ReceiveFrom(IO_Buffer, ref SenderEP);
                                FailedAttempts = 0;
                            }
                        }
                        catch (SocketException) { /* probably timeout */}
                        catch
                        {
                            // Socket errors such as a timeout are ignored without counting; any
                            // other exception counts, and too many leave the loop.
                            FailedAttempts++;
                            if (FailedAttempts > MaxFailedAttempts)
                            {
                                break;
                            }
                        }


                        // read socket, calls event
                        if (num_bytes > 0)
                        {
                            // With no handler the datagram is discarded. The copy is needed
                            // because IO_Buffer is reused by the next read; handlers run on this
                            // thread, so a slow handler also delays sending.
                            if (OnDataReceived != null)
                            {
                                // pack data + endpoint...
                                byte[] bytearray = new byte[num_bytes];
                                Buffer.BlockCopy(IO_Buffer, 0, bytearray, 0, num_bytes);
                                OnDataReceived(this, new UDPReadMessageArgs(bytearray, (IPEndPoint)SenderEP));
                            }

                            // Cleared so the same data is not raised again on the next pass.
                            num_bytes = 0;
                        }
                    }

                    // write socket, reads from queue
                    if (SendActive && SendSocket != null)
                    {
                        // The whole queue is sent while the lock is held; a packet whose send
                        // fails is dropped, not requeued.
                        lock (QueueLock)
                        {
                            while (QueuedCommands.Count != 0)
                            {
                                arr = QueuedCommands.Dequeue();

                                // max outgoing packet size is 65500
                                try
                                {
                                    SendSocket.Send(arr, arr.Length, SocketFlags.None);
                                    FailedAttempts = 0;
                                }
                                catch
                                {
                                    FailedAttempts++;
                                    if (FailedAttempts > MaxFailedAttempts)
                                    {
                                        // Leaves only the drain loop; the check at the top of the
                                        // outer loop then gives up.
                                        break;
                                    }
                                }
                            }
                        }
                    }



                }
                catch
                {
                    // Any other exception in a pass is counted and the loop continues.
                    FailedAttempts++;
                }


            }

            // Runs after a normal stop and after giving up alike.
            CloseReceiveSocket();
            CloseSendSocket();
        }





    }

    /// <summary>
    /// Expands EventArgs to contain Message Bytes
    /// </summary>
    public class UDPReadMessageArgs : EventArgs
    {
        /// <summary>
        /// Holds the copy made for this one datagram, so it is not overwritten by later reads.
        /// </summary>
        private byte[] m_Data;
        private IPEndPoint m_EndPoint;

        public UDPReadMessageArgs(byte[] message_data, IPEndPoint endpoint)
        {
            m_Data = message_data;
            m_EndPoint = endpoint;
        }

        public byte[] Message
        {
            get
            {
                return m_Data;
            }
        }

        public IPEndPoint Endpoint
        {
            get
            {
                return m_EndPoint;
            }
        }

    }


}
