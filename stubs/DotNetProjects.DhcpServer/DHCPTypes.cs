// DotNetProjects.DhcpServer 包的替身（本机的包源没有该包），只含 LCT.Utils 调用的成员，按 RFC 2131/2132 编写。
using System.Net;

namespace DotNetProjects.DhcpServer
{
    /// <summary>
    /// DHCP消息类型（选项53，RFC 2132 9.6）
    /// </summary>
    public enum DHCPMsgType
    {
        DHCPDISCOVER = 1,
        DHCPOFFER = 2,
        DHCPREQUEST = 3,
        DHCPDECLINE = 4,
        DHCPACK = 5,
        DHCPNAK = 6,
        DHCPRELEASE = 7,
        DHCPINFORM = 8
    }

    /// <summary>
    /// DHCP选项代码（RFC 2132）
    /// </summary>
    public enum DHCPOption
    {
        Pad = 0,
        SubnetMask = 1,
        Router = 3,
        DomainNameServer = 6,
        HostName = 12,
        AddressTime = 51,
        DHCPMessageType = 53,
        DHCPServerIdentifier = 54,
        ParameterRequestList = 55,
        End = 255
    }

    /// <summary>
    /// 应答中携带的选项
    /// </summary>
    public class DHCPReplyOptions
    {
        public IPAddress SubnetMask { get; set; }

        public IPAddress ServerIdentifier { get; set; }

        public IPAddress RouterIP { get; set; }

        /// <summary>
        /// 租期（秒）
        /// </summary>
        public uint IPAddressLeaseTime { get; set; }

        public IPAddress[] DomainNameServers { get; set; }
    }
}
