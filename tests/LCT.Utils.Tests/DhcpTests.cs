/*
 * Runs the DHCP code end to end over real UDP sockets. The tests build raw BOOTREQUEST packets,
 * send them from port 68 to the server's port 67, and pick the matching broadcast reply apart byte
 * by byte. The first test runs one DhcpServerManagerT on loopback and checks the offer, the ack,
 * per-MAC addresses and the search callback. The second uses the test.sh namespaces, toggles a
 * link with the ip command, and expects NetworkInterfaceChangeTracker to keep exactly one server,
 * move it, and start again after being stopped.
 */
using LCT.Utils.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace LCT.Utils.Tests
{
    /// <summary>
    /// DHCP测试：需要 root 与 test.sh 的网络命名空间（lct0 为 198.51.100.1/24，lct2 为 203.0.113.1/24），同一类内依次运行，不会同时占用 67、68 端口
    /// </summary>
    public class DhcpTests
    {
        private const byte Discover = 1;
        private const byte Request = 3;

        // 客户端报文：BOOTREQUEST，MAC 为 02-00-00-00-00-mac，可带主机名（选项12）
        private static byte[] Packet(byte msgType, byte mac, byte xid, string hostName = null)
        {
            // Fixed header: op 1 is BOOTREQUEST, htype 1 and hlen 6 give a 6-byte MAC; the xid
            // lives only in byte 7, and chaddr at 28 reads 02-00-00-00-00-mac, so byte 33 is the
            // varying last MAC byte.
            List<byte> packet = new List<byte>(new byte[240]);
            packet[0] = 1;
            packet[1] = 1;
            packet[2] = 6;
            packet[7] = xid;
            packet[28] = 2;
            packet[33] = mac;
            // The magic cookie at 236–239 must be present, or the server parser drops the packet.
            packet[236] = 99;
            packet[237] = 130;
            packet[238] = 83;
            packet[239] = 99;
            packet.AddRange(new byte[] { 53, 1, msgType });
            if (hostName != null)
            {
                packet.AddRange(new[] { (byte)12, (byte)hostName.Length }.Concat(Encoding.ASCII.GetBytes(hostName)));
            }
            packet.Add(255);
            return packet.ToArray();
        }

        // 从 0.0.0.0:68 单播到服务端的67端口，读取同一xid的广播应答；没有应答时返回null
        private static byte[] Exchange(IPAddress server, byte[] packet)
        {
            using (UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Any, 68)))
            {
                // After 1.5 s without a matching reply, Receive throws SocketException, which
                // becomes null, so a stopped server makes the call return instead of hang.
                client.Client.ReceiveTimeout = 1500;
                client.Send(packet, packet.Length, new IPEndPoint(server, 67));
                try
                {
                    while (true)
                    {
                        IPEndPoint remote = null;
                        byte[] reply = client.Receive(ref remote);
                        // Only a BOOTREPLY (op 2) with the same last xid byte counts; other
                        // packets arriving on port 68 are skipped.
                        if (reply[0] == 2 && reply[7] == packet[7])
                        {
                            return reply;
                        }
                    }
                }
                catch (SocketException)
                {
                    return null;
                }
            }
        }

        private static IPAddress YourAddress(byte[] reply)
        {
            return new IPAddress(reply.Skip(16).Take(4).ToArray());
        }

        private static byte[] Option(byte[] reply, byte code)
        {
            // Options are walked as code/length/data from offset 240 until the End code 255; a
            // code that never appears gives null.
            for (int i = 240; reply[i] != 255; i += 2 + reply[i + 1])
            {
                if (reply[i] == code)
                {
                    return reply.Skip(i + 2).Take(reply[i + 1]).ToArray();
                }
            }
            return null;
        }

        [Fact]
        public void DhcpServerManagerT_OffersAndAcksOneAddressPerMac()
        {
            // SearchAction runs on the server's receive thread, so the count is bumped with
            // Interlocked and polled with SpinUntil.
            int searches = 0;
            DhcpServerManagerT manager = new DhcpServerManagerT
            {
                MIp = IPAddress.Loopback,
                MnetworkInterface = NetworkInterface.GetAllNetworkInterfaces().First(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback),
                SearchAction = () => Interlocked.Increment(ref searches)
            };
            manager.Start();
            try
            {
                byte[] offer = Exchange(IPAddress.Loopback, Packet(Discover, 1, 1));
                Assert.Equal(new byte[] { 2 }, Option(offer, 53));
                Assert.Equal(IPAddress.Parse("127.0.0.2"), YourAddress(offer));
                Assert.Equal(new byte[] { 127, 0, 0, 1 }, Option(offer, 54));
                Assert.Equal(new byte[] { 255, 0, 0, 0 }, Option(offer, 1));
                // Option 51 is the lease in seconds, big-endian: 0x00034BC0 = 3 × 65536 + 0x4BC0 =
                // 216000 s.
                Assert.Equal(new byte[] { 0, 3, 0x4B, 0xC0 }, Option(offer, 51));

                // A REQUEST from the same MAC is acked (type 5) with the address it was offered,
                // and then SearchAction fires once.
                byte[] ack = Exchange(IPAddress.Loopback, Packet(Request, 1, 2));
                Assert.Equal(new byte[] { 5 }, Option(ack, 53));
                Assert.Equal(IPAddress.Parse("127.0.0.2"), YourAddress(ack));
                Assert.True(SpinWait.SpinUntil(() => searches == 1, 1000));

                // A second MAC gets the next address, 127.0.0.3.
                Assert.Equal(IPAddress.Parse("127.0.0.3"), YourAddress(Exchange(IPAddress.Loopback, Packet(Discover, 2, 3))));
                // 本机主机名得到服务端自己的地址
                Assert.Equal(IPAddress.Loopback, YourAddress(Exchange(IPAddress.Loopback, Packet(Discover, 3, 4, Dns.GetHostName()))));
                // Only MACs 1 and 2 hold leases; the client that sent the local host name was
                // given the server's own address instead.
                Assert.Equal(2, manager.Mleases.Count);
            }
            finally
            {
                manager.Stop();
            }
            // After Stop nothing answers on port 67, so the exchange times out to null.
            Assert.Null(Exchange(IPAddress.Loopback, Packet(Discover, 1, 5)));
        }

        [Fact]
        public void NetworkInterfaceChangeTracker_RunsDhcpOnGatewaylessEthernet_MovesWithTheLink_Restarts()
        {
            IPAddress lct0 = IPAddress.Parse("198.51.100.1");
            NetworkInterfaceChangeTracker tracker = new NetworkInterfaceChangeTracker();
            tracker.StartTracking();
            try
            {
                // The tracker is expected to pick up exactly one interface, lct0, within 3 s.
                Assert.True(SpinWait.SpinUntil(() => tracker.dhcpServerManagerTs.Count == 1, 3000));
                Assert.Equal(lct0, tracker.dhcpServerManagerTs[0].MIp);
                Assert.Equal(IPAddress.Parse("198.51.100.2"), YourAddress(Exchange(lct0, Packet(Discover, 1, 6))));
                // lct0 断开后，服务移到仍连着的 lct2
                Process.Start("ip", "link set lct1 down").WaitForExit();
                // Up to 12 s is allowed for the tracker to notice the link change and rebuild the
                // server on 203.0.113.1.
                Assert.True(SpinWait.SpinUntil(() => tracker.dhcpServerManagerTs.FirstOrDefault()?.MIp.ToString() == "203.0.113.1", 12000));
                Assert.Single(tracker.dhcpServerManagerTs);
            }
            finally
            {
                // The link is brought back up in finally, so a failed assertion does not leave the
                // namespace changed for later runs.
                Process.Start("ip", "link set lct1 up").WaitForExit();
                tracker.StopTracking();
            }
            // StopTracking must clear the list and close the server socket; then StartTracking
            // must build one server again from scratch.
            Assert.Empty(tracker.dhcpServerManagerTs);
            Assert.Null(Exchange(lct0, Packet(Discover, 1, 7)));
            tracker.StartTracking();
            Assert.True(SpinWait.SpinUntil(() => tracker.dhcpServerManagerTs.Count == 1, 3000));
            tracker.StopTracking();
        }
    }
}
