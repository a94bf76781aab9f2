/*
 * Parses a received DHCP message by copying consecutive byte runs from the start of the buffer
 * into the header fields of dStruct, then the 4-byte cookie. Everything after the cookie is kept
 * as raw option bytes. The constructor leaves dData at its default values.
 */
using System;

namespace item.ControllerCore
{
    /// <summary>
    /// One DHCP message (RFC 2131): the fixed header, the magic cookie and the raw options, read
    /// from the received bytes. dData holds what the server puts into its reply.
    /// </summary>
    public class DHCPMessageStruct
    {
        public struct DHCPstruct
        {
            public byte D_op;
            public byte D_htype;
            public byte D_hlen;
            public byte D_hops;
            public byte[] D_xid;
            public byte[] D_secs;
            public byte[] D_flags;
            public byte[] D_ciaddr;
            public byte[] D_yiaddr;
            public byte[] D_siaddr;
            public byte[] D_giaddr;
            public byte[] D_chaddr;
            public byte[] D_sname;
            public byte[] D_file;
            public byte[] M_Cookie;
            public byte[] D_options;
        }

        public struct DHCPData
        {
            public string IPAddr;
            public string SubMask;
            public uint LeaseTime;
            public string ServerName;
            public string MyIP;
            public string RouterIP;
            public string LogServerIP;
            public string DomainIP;
        }

        public DHCPstruct dStruct;
        public DHCPData dData;

        public DHCPMessageStruct(byte[] Message)
        {
            int Offset = 0;
            // Copies the next Length bytes from Offset into a new array and advances the shared
            // Offset by Length. Bytes of a field that lie past the end of Message stay zero.
            byte[] Take(int Length)
            {
                byte[] Part = new byte[Length];
                Array.Copy(Message, Offset, Part, 0, Math.Max(0, Math.Min(Length, Message.Length - Offset)));
                Offset += Length;
                return Part;
            }
            // The calls must stay in RFC 2131 wire order, because each Take continues at the
            // Offset left by the one before.
            dStruct.D_op = Take(1)[0];
            dStruct.D_htype = Take(1)[0];
            dStruct.D_hlen = Take(1)[0];
            dStruct.D_hops = Take(1)[0];
            dStruct.D_xid = Take(4);
            dStruct.D_secs = Take(2);
            dStruct.D_flags = Take(2);
            dStruct.D_ciaddr = Take(4);
            dStruct.D_yiaddr = Take(4);
            dStruct.D_siaddr = Take(4);
            dStruct.D_giaddr = Take(4);
            dStruct.D_chaddr = Take(16);
            dStruct.D_sname = Take(64);
            dStruct.D_file = Take(128);
            dStruct.M_Cookie = Take(4);
            // The header and cookie take 240 bytes (4 + 4 + 2 + 2 + 16 + 16 + 64 + 128 + 4), so a
            // 300-byte message leaves 60 option bytes.
            dStruct.D_options = Take(Math.Max(0, Message.Length - Offset));
        }
    }
}
