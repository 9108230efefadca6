// DotNetProjects.DhcpServer 包的替身（本机的包源没有该包），只含 LCT.Utils 调用的成员，按 RFC 2131/2132 编写。
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace DotNetProjects.DhcpServer
{
    /// <summary>
    /// DHCP服务端：在给定地址的67端口收包，每个BOOTREQUEST触发一次OnDataReceived
    /// </summary>
    public class DHCPServer : IDisposable
    {
        public delegate void DHCPDataReceivedEventHandler(DHCPRequest dhcpRequest);

        public event DHCPDataReceivedEventHandler OnDataReceived;

        /// <summary>
        /// 应答发往的地址（68端口）
        /// </summary>
        public IPAddress BroadcastAddress { get; set; }

        /// <summary>
        /// 应答所用的网卡；应答从绑定地址所在的网卡发出
        /// </summary>
        public NetworkInterface SendDhcpAnswerNetworkInterface { get; set; }

        internal IPAddress ServerAddress { get; }

        internal Socket Socket { get; private set; }

        private Thread _receiveThread;

        public DHCPServer(IPAddress serverAddress)
        {
            ServerAddress = serverAddress;
        }

        /// <summary>
        /// 绑定给定地址的67端口，并在后台线程收包
        /// </summary>
        public void Start()
        {
            Socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);
            Socket.Bind(new IPEndPoint(ServerAddress, 67));
            _receiveThread = new Thread(Receive) { IsBackground = true };
            _receiveThread.Start();
        }

        private void Receive()
        {
            byte[] buffer = new byte[1500];
            while (true)
            {
                EndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                int length;
                try
                {
                    length = Socket.ReceiveFrom(buffer, ref remote);
                }
                catch (Exception)
                {
                    return; //套接字已关闭
                }
                DHCPRequest request = DHCPRequest.Parse(this, buffer, length);
                if (request != null)
                {
                    OnDataReceived?.Invoke(request);
                }
            }
        }

        /// <summary>
        /// 关闭套接字，结束收包线程
        /// </summary>
        public void Dispose()
        {
            Socket?.Close();
            _receiveThread?.Join();
        }
    }
}
