// DotNetProjects.DhcpServer 包的替身（本机的包源没有该包），只含 LCT.Utils 调用的成员，按 RFC 2131/2132 编写。
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace DotNetProjects.DhcpServer
{
    /// <summary>
    /// 收到的DHCP请求（RFC 2131 第2节的报文格式）
    /// </summary>
    public class DHCPRequest
    {
        private static readonly byte[] MagicCookie = { 99, 130, 83, 99 };
        private const int OptionsOffset = 240;

        private readonly DHCPServer _server;
        private readonly byte[] _header;
        private readonly Dictionary<DHCPOption, byte[]> _options = new Dictionary<DHCPOption, byte[]>();

        private DHCPRequest(DHCPServer server, byte[] header)
        {
            _server = server;
            _header = header;
        }

        /// <summary>
        /// 解析报文：op、htype、hlen、xid、flags、ciaddr、giaddr、chaddr 在固定头部，魔数之后是选项；不是BOOTREQUEST时返回null
        /// </summary>
        internal static DHCPRequest Parse(DHCPServer server, byte[] data, int length)
        {
            if (length < OptionsOffset || data[0] != 1 || data[2] > 16 || !data.Skip(236).Take(4).SequenceEqual(MagicCookie))
            {
                return null;
            }
            DHCPRequest request = new DHCPRequest(server, data.Take(OptionsOffset).ToArray());
            int i = OptionsOffset;
            while (i < length && data[i] != (byte)DHCPOption.End)
            {
                if (data[i] == (byte)DHCPOption.Pad)
                {
                    i++;
                    continue;
                }
                if (i + 1 >= length || i + 2 + data[i + 1] > length)
                {
                    return null;
                }
                request._options[(DHCPOption)data[i]] = data.Skip(i + 2).Take(data[i + 1]).ToArray();
                i += 2 + data[i + 1];
            }
            return request;
        }

        public DHCPMsgType GetMsgType()
        {
            return (DHCPMsgType)GetOptionData(DHCPOption.DHCPMessageType)[0];
        }

        public Dictionary<DHCPOption, byte[]> GetAllOptions()
        {
            return _options;
        }

        /// <summary>
        /// 客户端请求的选项列表（选项55），没有时为null
        /// </summary>
        public DHCPOption[] GetRequestedOptionsList()
        {
            return GetOptionData(DHCPOption.ParameterRequestList)?.Select(b => (DHCPOption)b).ToArray();
        }

        public byte[] GetOptionData(DHCPOption option)
        {
            byte[] data;
            return _options.TryGetValue(option, out data) ? data : null;
        }

        /// <summary>
        /// 客户端硬件地址（chaddr 的前 hlen 个字节）
        /// </summary>
        public byte[] GetChaddr()
        {
            return _header.Skip(28).Take(_header[2]).ToArray();
        }

        /// <summary>
        /// 发送BOOTREPLY：请求的xid、flags、giaddr、chaddr，yiaddr为分配的地址，siaddr为服务端地址，再加选项53、54、51、1、3、6
        /// </summary>
        public void SendDHCPReply(DHCPMsgType msgType, IPAddress ip, DHCPReplyOptions replyOptions)
        {
            List<byte> packet = new List<byte>(new byte[OptionsOffset]);
            packet[0] = 2;
            packet[1] = _header[1];
            packet[2] = _header[2];
            CopyTo(packet, 4, _header.Skip(4).Take(8).ToArray()); //xid、secs、flags
            CopyTo(packet, 16, ip.GetAddressBytes());
            CopyTo(packet, 20, _server.ServerAddress.GetAddressBytes());
            CopyTo(packet, 24, _header.Skip(24).Take(20).ToArray()); //giaddr、chaddr
            CopyTo(packet, 236, MagicCookie);
            AddOption(packet, DHCPOption.DHCPMessageType, new[] { (byte)msgType });
            AddOption(packet, DHCPOption.DHCPServerIdentifier, replyOptions.ServerIdentifier?.GetAddressBytes());
            uint leaseTime = replyOptions.IPAddressLeaseTime;
            if (leaseTime > 0)
            {
                AddOption(packet, DHCPOption.AddressTime, new[] { (byte)(leaseTime >> 24), (byte)(leaseTime >> 16), (byte)(leaseTime >> 8), (byte)leaseTime });
            }
            AddOption(packet, DHCPOption.SubnetMask, replyOptions.SubnetMask?.GetAddressBytes());
            AddOption(packet, DHCPOption.Router, replyOptions.RouterIP?.GetAddressBytes());
            AddOption(packet, DHCPOption.DomainNameServer, replyOptions.DomainNameServers?.Where(a => a.AddressFamily == AddressFamily.InterNetwork).SelectMany(a => a.GetAddressBytes()).ToArray());
            packet.Add((byte)DHCPOption.End);
            _server.Socket.SendTo(packet.ToArray(), new IPEndPoint(_server.BroadcastAddress, 68));
        }

        private static void CopyTo(List<byte> packet, int offset, byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i++)
            {
                packet[offset + i] = bytes[i];
            }
        }

        private static void AddOption(List<byte> packet, DHCPOption option, byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return;
            }
            packet.Add((byte)option);
            packet.Add((byte)data.Length);
            packet.AddRange(data);
        }
    }
}
