/*
 * Walks an SNMP subtree one variable at a time and keeps each value as text. GetSnmp sends a
 * GetNext request built by GetNextRequest from nested Tlv calls over EncodeInteger and EncodeOid,
 * then passes the reply to ReadResponse, which steps through it with ReadTlv and converts it with
 * DecodeOid and DecodeInteger. The OID in each reply becomes the next request's OID. The walk ends
 * when a reply leaves the subtree, fails a check, times out, or the request cap is reached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using NLog;

namespace LanreTor.Useful.Snmp
{
    /// <summary>
    /// Reads the values under ObjectID from Host over SNMP v2c (UDP port 161, community "public").
    /// GetSnmp walks the subtree with GetNext requests, so ObjectID "1.3.6.1.2.1.1" (system) puts
    /// sysDescr first in ValueList.
    /// </summary>
    public class Snmp
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private const int SnmpPort = 161;
        private const string Community = "public";
        /// <summary>
        /// A host that does not answer makes Receive throw after 3 seconds; GetSnmp catches it and
        /// keeps the values already read.
        /// </summary>
        private const int TimeoutMs = 3000;
        /// <summary>
        /// At most 100 requests per walk, so a larger subtree yields only its first 100 values.
        /// </summary>
        private const int MaxValues = 100;

        public string Host;
        public string ObjectID;
        public List<string> ValueList = new List<string>();

        /// <summary>
        /// Fills ValueList with the values found under ObjectID, in OID order. True when at least
        /// one value came back.
        /// </summary>
        public bool GetSnmp()
        {
            ValueList = new List<string>();
            try
            {
                using (var udp = new UdpClient())
                {
                    udp.Client.ReceiveTimeout = TimeoutMs;
                    udp.Connect(Host, SnmpPort);
                    // The trailing dot keeps the walk inside the subtree: for "1.3.6.1.2.1.1" the
                    // prefix is "1.3.6.1.2.1.1.", so a reply for "1.3.6.1.2.1.10.x" ends the walk
                    // although its text starts with the base OID.
                    string prefix = ObjectID.Trim('.') + ".";
                    string oid = ObjectID.Trim('.');
                    // Each request has its own id, so a late reply to an earlier request fails the
                    // id check in ReadResponse and ends the walk.
                    for (int requestId = 1; requestId <= MaxValues; requestId++)
                    {
                        byte[] request = GetNextRequest(requestId, oid);
                        udp.Send(request, request.Length);
                        var endPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);
                        if (!ReadResponse(udp.Receive(ref endPoint), requestId, out string nextOid, out string value)
                            || !nextOid.StartsWith(prefix, StringComparison.Ordinal))
                            break;
                        ValueList.Add(value);
                        oid = nextOid;
                    }
                }
            }
            catch (Exception e)
            {
                // Timeouts, unreachable hosts, replies too short to read and OID text that is not
                // dotted numbers all end here; values gathered before the failure stay in
                // ValueList.
                Logger.Error(e, $"SNMP request to {Host} for {ObjectID} failed. Reason: {e.Message}");
            }
            return ValueList.Count > 0;
        }

        #region BER

        /// <summary>
        /// Builds SEQUENCE { version, community, GetNext-PDU (0xA1) { request-id, error-status 0,
        /// error-index 0, SEQUENCE { SEQUENCE { name, NULL } } } }; version 1 is SNMPv2c.
        /// </summary>
        private static byte[] GetNextRequest(int requestId, string oid)
        {
            byte[] varBind = Tlv(0x30, Tlv(0x06, EncodeOid(oid)), Tlv(0x05));
            byte[] pdu = Tlv(0xA1, Tlv(0x02, EncodeInteger(requestId)), Tlv(0x02, EncodeInteger(0)),
                Tlv(0x02, EncodeInteger(0)), Tlv(0x30, varBind));
            return Tlv(0x30, Tlv(0x02, EncodeInteger(1)), Tlv(0x04, Encoding.ASCII.GetBytes(Community)), pdu);
        }

        /// <summary>
        /// Lengths under 128 take one byte; longer ones take 0x80 plus the count of length bytes,
        /// then the length big-endian with leading zeros dropped: 300 gives 2C 01 00 00, reversed
        /// 00 00 01 2C, trimmed 01 2C, so the header is tag 82 01 2C. With no contents it yields
        /// tag then 00.
        /// </summary>
        private static byte[] Tlv(byte tag, params byte[][] contents)
        {
            byte[] content = contents.SelectMany(c => c).ToArray();
            var result = new List<byte> { tag };
            if (content.Length < 0x80)
                result.Add((byte)content.Length);
            else
            {
                byte[] length = BitConverter.GetBytes(content.Length).Reverse().SkipWhile(b => b == 0).ToArray();
                result.Add((byte)(0x80 | length.Length));
                result.AddRange(length);
            }
            result.AddRange(content);
            return result.ToArray();
        }

        /// <summary>
        /// Shortest big-endian two's complement: a leading 00 goes only when the next byte stays
        /// below 0x80, a leading FF only when it is 0x80 or more. 1 gives 01, 128 keeps 00 80, -1
        /// gives FF, 0 keeps one 00.
        /// </summary>
        private static byte[] EncodeInteger(int value)
        {
            var bytes = new List<byte>(BitConverter.GetBytes(value).Reverse());
            while (bytes.Count > 1 && ((bytes[0] == 0 && bytes[1] < 0x80) || (bytes[0] == 0xFF && bytes[1] >= 0x80)))
                bytes.RemoveAt(0);
            return bytes.ToArray();
        }

        private static byte[] EncodeOid(string oid)
        {
            uint[] parts = oid.Split('.').Select(uint.Parse).ToArray();
            var bytes = new List<byte> { (byte)(parts[0] * 40 + (parts.Length > 1 ? parts[1] : 0)) };
            foreach (uint part in parts.Skip(2))
            {
                var sub = new List<byte> { (byte)(part & 0x7F) };
                for (uint rest = part >> 7; rest > 0; rest >>= 7)
                    sub.Insert(0, (byte)(0x80 | (rest & 0x7F)));
                bytes.AddRange(sub);
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// The first byte splits into a first arc of at most 2 and the rest, so 2B (43) gives 1 and
        /// 3. Later bytes add seven bits each until one has its high bit clear: 82 37 gives (2
        /// &lt;&lt; 7) | 0x37 = 311. Empty content gives an empty string, which matches no prefix.
        /// </summary>
        private static string DecodeOid(byte[] content)
        {
            if (content.Length == 0)
                return string.Empty;
            var parts = new List<ulong> { (ulong)Math.Min(content[0] / 40, 2), (ulong)(content[0] - Math.Min(content[0] / 40, 2) * 40) };
            ulong value = 0;
            foreach (byte b in content.Skip(1))
            {
                value = (value << 7) | (byte)(b & 0x7F);
                if ((b & 0x80) == 0)
                {
                    parts.Add(value);
                    value = 0;
                }
            }
            return string.Join(".", parts);
        }

        /// <summary>
        /// Reads a Response PDU with one variable binding. False on another request id, an error
        /// status, or an exception value (noSuchObject, noSuchInstance, endOfMibView).
        /// </summary>
        private static bool ReadResponse(byte[] data, int requestId, out string oid, out string value)
        {
            oid = value = null;
            var reader = new BinaryReader(new MemoryStream(data));
            ReadTlv(reader, out _);                                  // message SEQUENCE
            ReadTlv(reader, out _);                                  // version
            ReadTlv(reader, out _);                                  // community
            // ReadTlv enters the message SEQUENCE, so the calls above land on version and
            // community and this one on the PDU tag; 0xA2 is the Response PDU.
            if (ReadTlv(reader, out _) != 0xA2)                     // GetResponse-PDU
                return false;
            ReadTlv(reader, out byte[] id);
            ReadTlv(reader, out byte[] errorStatus);
            ReadTlv(reader, out _);                                  // error index
            if (DecodeInteger(id) != requestId || DecodeInteger(errorStatus) != 0)
                return false;
            ReadTlv(reader, out _);                                  // varbind list SEQUENCE
            ReadTlv(reader, out _);                                  // varbind SEQUENCE
            ReadTlv(reader, out byte[] name);
            byte tag = ReadTlv(reader, out byte[] content);
            oid = DecodeOid(name);
            switch (tag)
            {
                case 0x04:                                           // OCTET STRING
                    value = Encoding.UTF8.GetString(content);
                    break;
                case 0x02:                                           // INTEGER
                    value = DecodeInteger(content).ToString();
                    break;
                case 0x06:                                           // OBJECT IDENTIFIER
                    value = DecodeOid(content);
                    break;
                case 0x40:                                           // IpAddress
                    value = string.Join(".", content);
                    break;
                case 0x41: case 0x42: case 0x43: case 0x46:          // Counter32, Gauge32, TimeTicks, Counter64
                    // Unsigned big-endian: 01 00 gives 256; a leading 00 padding byte shifts out,
                    // so nine content bytes still fit the ulong.
                    value = content.Aggregate(0UL, (v, b) => (v << 8) | b).ToString();
                    break;
                case 0x80: case 0x81: case 0x82:                     // noSuchObject, noSuchInstance, endOfMibView
                    return false;
                default:
                    value = BitConverter.ToString(content);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Reads one tag and length; constructed types (SEQUENCE, PDUs) are entered, so their
        /// content is read by the next calls, other types return their content.
        /// </summary>
        private static byte ReadTlv(BinaryReader reader, out byte[] content)
        {
            byte tag = reader.ReadByte();
            int length = reader.ReadByte();
            if ((length & 0x80) != 0)
            {
                int count = length & 0x7F;
                length = 0;
                for (int i = 0; i < count; i++)
                    length = (length << 8) | reader.ReadByte();
            }
            // Bit 0x20 marks a constructed type: its content is left unread and the reader stays
            // at its first child for the next call.
            content = (tag & 0x20) != 0 ? null : reader.ReadBytes(length);
            return tag;
        }

        private static long DecodeInteger(byte[] content)
        {
            // Sign-extends from -1 when the top bit is set: FF gives (-1 << 8) | 0xFF = -1, 00 80
            // gives 128, empty content gives 0.
            long value = content.Length > 0 && content[0] >= 0x80 ? -1 : 0;
            foreach (byte b in content)
                value = (value << 8) | b;
            return value;
        }

        #endregion
    }
}
