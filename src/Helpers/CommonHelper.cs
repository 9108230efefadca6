using DotNetProjects.DhcpServer;
using ICSharpCode.SharpZipLib.Zip;
using Nova.LCT.GigabitSystem.Common;
using Nova.LCT.GigabitSystem.Log;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LCT.Utils.Helpers
{
    /// <summary>
    /// Stateless static helpers, apart from UnZip, which also changes the library-wide
    /// ZipConstants.DefaultCodePage.
    /// </summary>
    public static class CommonHelper
    {
        /// <summary>
        /// 获取硬件校正模式
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static HDReModeState GetHDRMode(byte data)
        {
            // Only the two listed byte values select a mode; every other value, including 0, falls
            // through to none.
            if (data == 88)
                return HDReModeState.always;
            else if (data == 120)
                return HDReModeState.start;
            else
                return HDReModeState.none;
        }

        /// <summary>
        /// 获取PQ模式
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static PQMode GetPQMode(byte data)
        {
            // Same two byte values as GetHDRMode; anything else, including 0, yields unused88.
            if (data == 88)
                return PQMode.ensure;
            else if (data == 120)
                return PQMode.benchmark;
            else
                return PQMode.unused88;
        }

        /// <summary>
        /// 根据接收卡状态帧详情信息 得到接收卡当前信息
        /// </summary>
        /// <param name="senderIndex">智能模组序号</param>
        /// <param name="portIndex">端口号</param>
        /// <param name="scanBdIndex">级联序号</param>
        /// <param name="addr">返回的包中包含的地址</param>
        /// <returns>详情</returns>
        public static string GetStringByTG(string commPort, int senderIndex, int portIndex, int scanBdIndex, UInt32 addr)
        {
            // Example: ("COM3", 1, 2, 3, 0x10) formats as 接收卡序号详情：【COM3-1-2-3-0x00000010】, with
            // the address always padded to eight hex digits.
            return string.Format("接收卡序号详情：【{0}-{1}-{2}-{3}-{4}】", commPort, senderIndex, portIndex, scanBdIndex, GetHexString(addr));
        }


        /// <summary>
        /// 将高16位和低16位，组成uint
        /// </summary>
        /// <param name="high"></param>
        /// <param name="low"></param>
        /// <returns></returns>
        public static UInt32 GetUIntByUShort(UInt16 high, UInt16 low)
        {
            // The high half is widened before shifting so no bits are lost; high 0x0001 and low
            // 0x0002 give 0x00010002.
            return ((UInt32)high << 16) + low;
        }
        /// <summary>
        /// 获取Hex字符串
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string GetHexString(UInt32 data)
        {
            // Always eight upper-case digits with a 0x prefix, so 255 becomes 0x000000FF.
            return string.Format("0x{0:X8}", data);
        }

        /// <summary>
        /// 获取Hex字符串
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string GetHexString(byte[] data)
        {
            // Each byte becomes two upper-case hex digits plus a trailing space, and a CRLF
            // follows every 32nd byte. An empty array gives an empty string.
            StringBuilder rtn = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                rtn.Append(string.Format("{0:X2} ", data[i]));
                if ((i + 1) % 32 == 0)
                {
                    rtn.Append("\r\n");
                }
            }
            return rtn.ToString();
        }
        /// <summary>
        /// int转字节数组
        /// </summary>
        /// <returns></returns>
        public static byte[] IntToBytes(int input)
        {
            // Only the low 16 bits of input are kept, stored little-endian: 0x1234 becomes {0x34,
            // 0x12}, and higher bits are dropped.
            byte[] bytes = new byte[2];

            for (int i = 0; i < 2; i++) {
                // Shift binds tighter than &, so the mask is 0xFF shifted to byte i before it is
                // applied.
                bytes[i] = (byte)((input & 0xFF << (i * 8)) >> (i * 8)); //依次取input的低8位、次低8位
            }
            return bytes;
        }
        /// <summary>
        /// 两个字节数组转int
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static int BytesToInt(byte[] bytes)
        {
            // Inverse of IntToBytes: reads bytes[0] as the low byte and bytes[1] as the high byte,
            // so {0x34, 0x12} gives 0x1234. The array needs at least two elements, and any extra
            // elements are ignored.
            int addr = 0;
            for (int i = 0; i < 2; i++) {
                addr +=(bytes[i] << (i*8));  
            }
            return addr;
        }



        /// <summary>
        /// Returns true on success, with firmwarePath set to the extraction directory plus the
        /// directory of the archive's first entry that has one. On any exception it logs and
        /// returns false, and firmwarePath may already hold a partial value.
        /// </summary>
        public static bool UnZip(string zipFilePath, string password, string unZipDir,out string firmwarePath)
        {
            SystemLogCtrl.Info("Form_UpdateFirmware-解压固件包");
            firmwarePath = "";
            try
            {
                if (unZipDir == string.Empty)
                    unZipDir = zipFilePath.Replace(Path.GetFileName(zipFilePath), Path.GetFileNameWithoutExtension(zipFilePath));
                // Captured before the trailing slash is appended, so the combined path returned
                // later has no doubled separator.
                firmwarePath = unZipDir;
                if (!unZipDir.EndsWith("/"))
                    unZipDir += "/";
                if (!Directory.Exists(unZipDir)) {
                    Directory.CreateDirectory(unZipDir);
                }
                // This is a static library setting, so it also affects every later ZipInputStream
                // in the process.
                ZipConstants.DefaultCodePage = Encoding.GetEncoding("UTF-8").CodePage;
                UnZipEntries(zipFilePath, password, unZipDir,out string firmwareName);
                // If no entry sits in a subdirectory, firmwareName stays empty and Path.Combine
                // returns the extraction directory unchanged.
                firmwarePath=Path.Combine(firmwarePath, firmwareName);
                return true;
            }
            catch (Exception ex)
            {
                SystemLogCtrl.Error("解压异常" + string.Format("Error:{0}", ex));
                return false;
            }
        }

        /// <summary>
        /// Entries are read sequentially from one stream, so each file must be fully copied by
        /// UnZipEntry before GetNextEntry moves on.
        /// </summary>
        private static void UnZipEntries(string zipFilePath,string password, string unZipDir, out string firmwareName)
        {
            firmwareName = "";
            using (ZipInputStream s = new ZipInputStream(File.OpenRead(zipFilePath)))
            {
                // A password is set only when one is given; otherwise the archive is read
                // unencrypted.
                if (!string.IsNullOrEmpty(password))
                {
                    s.Password = password;
                }
                ZipEntry theEntry;
     
                while ((theEntry = s.GetNextEntry()) != null)
                {
                    string directoryName = Path.GetDirectoryName(theEntry.Name);
                    // Keeps updating while still empty, so top-level files are skipped and the
                    // first entry with a directory part decides the name.
                    if (string.IsNullOrEmpty(firmwareName))
                        firmwareName = directoryName;
                    //create directory
                    if (!string.IsNullOrEmpty(directoryName))
                    {
                        // Subdirectories are created through GetEntryPath as well, so a directory
                        // name resolving outside unZipDir throws before anything is created.
                        Directory.CreateDirectory(GetEntryPath(unZipDir, directoryName));
                    }
                    UnZipEntry(unZipDir, theEntry, s);
                }
            }
       }

        private static void UnZipEntry(string unZipDir, ZipEntry theEntry, ZipInputStream s)
        {
            // Directory entries (names ending in a separator have an empty file name) and an empty
            // target produce no file.
            if (theEntry==null||Path.GetFileName(theEntry.Name) == string.Empty||unZipDir==string.Empty||string.IsNullOrEmpty(unZipDir))
            {
                return;
            }
            using (FileStream streamWriter = File.Create(GetEntryPath(unZipDir, theEntry.Name)))
            {
                int size;
                // Copies in 2 KB chunks. A Read result of 0 marks the end of the current entry,
                // not of the archive.
                byte[] data = new byte[1024 * 2];
                while (true)
                {
                    size = s.Read(data, 0, data.Length);
                    if (size > 0)
                    {
                        streamWriter.Write(data, 0, size);
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Resolves the entry against the full target path and throws InvalidDataException if the
        /// result lands outside it. The exception propagates up to UnZip, so an entry like ../x.bin
        /// makes extraction fail, and files written before it remain on disk.
        /// </summary>
        private static string GetEntryPath(string unZipDir, string entryName)
        {
            string baseDir = Path.GetFullPath(unZipDir);
            // Guarantees a trailing separator, so that C:\out does not prefix-match a sibling such
            // as C:\output.
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) && !baseDir.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, entryName));
            // The separator appended to fullPath lets an entry that resolves to the base directory
            // itself pass the check. The comparison ignores case.
            if (!(fullPath + Path.DirectorySeparatorChar).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("Zip entry is outside the target directory: " + entryName);
            return fullPath;
        }
        /// <summary>
        /// 删除目标目录下所有文件和子文件夹及文件
        /// </summary>
        /// <param name="targetDir">目标目录</param>
        public static void DeleteDirectoryContents( string targetDir)
        {
            // Any failure, such as a locked file, is logged, and the remaining files and folders
            // are left in place.
            try
            {
                // A missing directory is created instead, so on return the directory exists and is
                // normally empty.
                if (Directory.Exists(targetDir))
                {
                    string[] files = Directory.GetFiles(targetDir);
                    string[] dirs = Directory.GetDirectories(targetDir);

                    foreach (string file in files)
                    {
                        File.Delete(file);
                    }

                    foreach (string dir in dirs)
                    {
                        // Each subdirectory is emptied recursively first, because Directory.Delete
                        // without the recursive flag fails on a non-empty folder.
                        DeleteDirectoryContents(dir);
                        Directory.Delete(dir);
                    }
                }
                else
                {
                    Directory.CreateDirectory(targetDir);
                }
            }
            catch (Exception ex)
            {
                SystemLogCtrl.Error(ex.ToString());
            }
        }


    }
    /// <summary>
    /// BA66协议的DHCPserver服务器管理类
    /// </summary>
    public class DhcpServerManagerT
    {
        
        /// <summary>
        /// 存储的客户端与IP映射
        /// </summary>
        public Dictionary<string, IPAddress> Mleases { get; set; } = new Dictionary<string, IPAddress>();
        /// <summary>
        /// DHCP地址的服务端对象
        /// </summary>
        private DHCPServer m_dhcpServer;
        /// <summary>
        /// The adapter the server answers on; Request also reads its subnet mask and DNS servers
        /// from it.
        /// </summary>
        public NetworkInterface MnetworkInterface { get; set; }
        /// <summary>
        /// The server's own address, used for binding in Start(), as the server identifier and
        /// router in replies, and as the subnet base for leases.
        /// </summary>
        public IPAddress MIp { get; set; }
        /// <summary>
        /// BA66中料指向的IP
        /// </summary>
        public IPAddress Mgateway { get; set; }

        /// <summary>
        /// Read once per instance; Request compares it with the client's host name to recognise
        /// requests from this computer.
        /// </summary>
        readonly string HostName = Dns.GetHostName();

        //搜屏操作
        public System.Action SearchAction { get; set; }
        /// <summary>
        /// 启动服务
        /// </summary>
        public void Start()
        {
            // Unlike Start(IPAddress), exceptions here are not caught; GetDhcpManager catches them
            // instead.
            m_dhcpServer = new DHCPServer(MIp);
         
            // Every received DHCP packet is dispatched to Request.
            m_dhcpServer.OnDataReceived += new DHCPServer.DHCPDataReceivedEventHandler(Request);
            m_dhcpServer.BroadcastAddress = IPAddress.Broadcast;
            m_dhcpServer.SendDhcpAnswerNetworkInterface = this.MnetworkInterface;
            m_dhcpServer.Start();

        }
        /// <summary>
        /// Same setup as Start(), but binds to the given address and returns false after disposing
        /// the partly built server. MIp is not changed here.
        /// </summary>
        public bool Start(IPAddress ip)
        {
            try
            {
                m_dhcpServer = new DHCPServer(ip);

                m_dhcpServer.OnDataReceived += new DHCPServer.DHCPDataReceivedEventHandler(Request);
                m_dhcpServer.BroadcastAddress = IPAddress.Broadcast;
                m_dhcpServer.SendDhcpAnswerNetworkInterface = this.MnetworkInterface;
                m_dhcpServer.Start();
            }
            catch (Exception ex)
            {
                m_dhcpServer?.Dispose();
                SystemLogCtrl.Error($"启动DHCP：{ip}异常{ex}");
                return false;
            }
            return true;
        }
        /// <summary>
        /// 关闭服务
        /// </summary>
        public void Stop()
        {
            // Safe to call repeatedly or before Start; the reference is cleared so a later Start
            // builds a fresh server.
            m_dhcpServer?.Dispose();
            m_dhcpServer = null;
        }

        /// <summary>
        /// Returns the lease for a client key. An existing lease is reused while its first three
        /// octets match MIp. Otherwise a new address is chosen in MIp's first three octets and
        /// stored in Mleases. Returns null if an address does not split into four parts.
        /// </summary>
        private IPAddress getNewIP(string mac)
        {
            IPAddress leaseAddr;
            string[] ipAddress = MIp.ToString()?.Split('.');
            if (ipAddress == null || ipAddress.Length != 4)
            {
                return null;
            }
            byte newIpFirstPlace = Convert.ToByte(ipAddress[0]);
            byte newIpSecondPlace = Convert.ToByte(ipAddress[1]);
            byte newIpThirdPlace = Convert.ToByte(ipAddress[2]);
            // This default host part is MIp's last octet plus one, and it is used only when no
            // lease yet shares MIp's first three octets.
            byte newIpLastPlace = (byte)(Convert.ToByte(ipAddress[3]) + 1);

            if (!Mleases.TryGetValue(mac, out leaseAddr))
            {
                leaseAddr = getNewIP(newIpFirstPlace, newIpSecondPlace, newIpThirdPlace, newIpLastPlace);
                Mleases.Add(mac, leaseAddr);
            }
            else
            {
                ipAddress = leaseAddr.ToString()?.Split('.');
                if (ipAddress == null || ipAddress.Length != 4)
                {
                    return null;
                }
                byte leaseFirstPlace = Convert.ToByte(ipAddress[0]);
                byte leaseSecondPlace = Convert.ToByte(ipAddress[1]);
                byte leaseThirdPlace = Convert.ToByte(ipAddress[2]);

                // A stored lease from another subnet, for example after the adapter's address
                // changed, is replaced rather than reused.
                if (leaseFirstPlace != newIpFirstPlace || leaseSecondPlace != newIpSecondPlace || leaseThirdPlace != newIpThirdPlace)
                {
                    leaseAddr = getNewIP(newIpFirstPlace, newIpSecondPlace, newIpThirdPlace, newIpLastPlace);
                    if (Mleases.Remove(mac))
                    {
                        Mleases.Add(mac, leaseAddr);
                    }
                }
            }

            return leaseAddr;
        }

        private IPAddress getNewIP(byte newIpFirstPlace, byte newIpSecondPlace, byte newIpThirdPlace, byte newIpLastPlace)
        {
            List<byte> lastIps = new List<byte>();
            foreach (var item in Mleases)
            {
                string[] ipAddress = item.Value.ToString().Split('.');
                if (Convert.ToByte(ipAddress[0]) == newIpFirstPlace && Convert.ToByte(ipAddress[1]) == newIpSecondPlace && Convert.ToByte(ipAddress[2]) == newIpThirdPlace)
                {
                    lastIps.Add(Convert.ToByte(ipAddress[3]));
                }
            }
            if (lastIps?.Count > 0)
            {
                List<byte> ips = new List<byte>();
                for (byte j = 2; j < 255; j++)
                {
                    ips.Add(j);
                }
                newIpLastPlace = ips.Except(lastIps).Min();
            }
            return new IPAddress(new byte[] { newIpFirstPlace, newIpSecondPlace, newIpThirdPlace, newIpLastPlace });
        }

        /// <summary>
        /// Handles one DHCP packet. The local machine is always offered MIp itself; other clients
        /// get a per-MAC lease. Only DISCOVER and REQUEST are answered, and every other message
        /// type gets no reply.
        /// </summary>
        private void Request(DHCPRequest dhcpRequest)
        {
            try
            {
 
                //获取消息类型
                DHCPMsgType dhcpMsgType = dhcpRequest.GetMsgType();
                //获取全部选项
                var infos = dhcpRequest.GetAllOptions();
                string clientHostName = null;

                //获取主机名
                clientHostName = GetClientHostName(infos, clientHostName);

                // The requested option list is only logged, one line per option; the reply below
                // always carries the same fixed set.
                DHCPOption[] options = dhcpRequest.GetRequestedOptionsList();
                if (options != null)
                {
                    foreach (DHCPOption item in options)
                    {
                        SystemLogCtrl.Info($"{dhcpRequest.GetOptionData(item)?.ToString() + "---------" + item.ToString()}");
                    }
                }

                DHCPReplyOptions dhcpOptions = new DHCPReplyOptions();
                // Uses the mask of the adapter's first IPv4 unicast address, or null if it has
                // none.
                dhcpOptions.SubnetMask = MnetworkInterface.GetIPProperties().UnicastAddresses.FirstOrDefault(x => x.Address.AddressFamily == AddressFamily.InterNetwork)?.IPv4Mask;
                IPAddress ip = MIp;
                dhcpOptions.ServerIdentifier = ip;
                dhcpOptions.RouterIP = ip;
                // Lease time in seconds: 216000 s is 60 hours.
                dhcpOptions.IPAddressLeaseTime = 216000;
                dhcpOptions.DomainNameServers = MnetworkInterface.GetIPProperties().DnsAddresses.ToArray();
                //是否是本机
                if (!string.IsNullOrWhiteSpace(HostName) && !string.IsNullOrWhiteSpace(clientHostName) && HostName == clientHostName)
                {
                    // The reply's address is MIp itself, and the method returns before touching
                    // Mleases or SearchAction.
                    if (dhcpMsgType == DHCPMsgType.DHCPDISCOVER)
                    {
                        dhcpRequest.SendDHCPReply(DHCPMsgType.DHCPOFFER, ip, dhcpOptions);
                    }
                    if (dhcpMsgType == DHCPMsgType.DHCPREQUEST)
                    {
                        dhcpRequest.SendDHCPReply(DHCPMsgType.DHCPACK, ip, dhcpOptions);
                    }
                    return;
                }


                if (dhcpMsgType == DHCPMsgType.DHCPDISCOVER)
                {
                    // The key is the formatted hex-plus-text rendering of the client hardware
                    // address field, so identical chaddr bytes always map to the same lease.
                    string mac = ByteArrayToString(dhcpRequest.GetChaddr());
                    IPAddress leaseAddr = getNewIP(mac);
                    dhcpRequest.SendDHCPReply(DHCPMsgType.DHCPOFFER, leaseAddr, dhcpOptions);
                }
                if (dhcpMsgType == DHCPMsgType.DHCPREQUEST)
                {
                    string mac = ByteArrayToString(dhcpRequest.GetChaddr());
                    IPAddress leaseAddr = getNewIP(mac);
                    dhcpRequest.SendDHCPReply(DHCPMsgType.DHCPACK, leaseAddr, dhcpOptions);
                    // Runs only after acknowledging a client other than this machine, on the DHCP
                    // server's callback thread.
                    SearchAction?.Invoke();
                }

            }
            catch (Exception ex)
            {
                SystemLogCtrl.Error($"{ex}");
            }
        }

        /// <summary>
        /// Extracts the text between the first '(' and the first following ')' of the formatted
        /// HostName option. ByteArrayToString always adds " (", so the Contains test is always true
        /// for a present option. A host name that itself contains ')' is cut off at that character.
        /// </summary>
        private string GetClientHostName(Dictionary<DHCPOption, byte[]> options, string clientHostName)
        {
            foreach (var item in options.Keys)
            {
                if (item == DHCPOption.HostName)
                {
                    string str = ByteArrayToString(options[item]);
                    if (str.Contains("("))
                    {
                        clientHostName = str.Substring(str.IndexOf('(') + 1, str.IndexOf(')') - str.IndexOf('(') - 1);
                    }
                }
            }

            return clientHostName;
        }

        /// <summary>
        /// Formats bytes as upper-case hex, then the printable ASCII rendering in parentheses, with
        /// bytes outside 0x20–0x7E shown as spaces: {0x41, 0x0A} gives "410A (A )".
        /// </summary>
        private string ByteArrayToString(byte[] ar)
        {
            StringBuilder strBuilder = new StringBuilder();
            foreach (var item in ar)
            {
                strBuilder.Append(item.ToString("X2"));
            }
            strBuilder.Append(" (");
            foreach (byte b in ar)
            {
                if (b >= 0x20 && b < 0x7f)
                {
                    strBuilder.Append(Encoding.ASCII.GetString(new byte[] { b }));
                }
                else
                    strBuilder.Append(" ");
            }
            strBuilder.Append(")");
            return strBuilder.ToString();
        }



    }
    /// <summary>
    /// 网卡更改追踪类
    /// </summary>
    public class NetworkInterfaceChangeTracker
    {
        /// <summary>
        /// 存储DHCP服务集合，同一时间电脑只分配一个
        /// </summary>
        public List<DhcpServerManagerT> dhcpServerManagerTs { get; set; } = new List<DhcpServerManagerT>();
        /// <summary>
        /// 定时器
        /// </summary>
        public Timer Timer { get; set; }
        /// <summary>
        /// The manager whose adapter is currently being watched. While it is non-null, no new
        /// adapters are scanned for a server.
        /// </summary>
        private DhcpServerManagerT dhcpServerManagerT;
        /// <summary>
        /// 开启追踪
        /// </summary>
        public void StartTracking()
        {
            // The first check runs immediately and then every 5000 ms on a thread-pool thread.
            Timer = new Timer(CheckNetworkChanges, null, 0, 5000);
        }
        /// <summary>
        /// 关闭追踪
        /// </summary>
        public void StopTracking()
        {
            // Requires StartTracking to have run, since Timer is only assigned there. All managers
            // are stopped and forgotten, so a later StartTracking begins from scratch.
            Timer.Dispose();
            foreach (DhcpServerManagerT item in dhcpServerManagerTs)
            {
                item.Stop();
            }
            dhcpServerManagerTs.Clear();
            dhcpServerManagerT = null;
        }
        /// <summary>
        /// 检查网卡是否有更改，目前使用轮询去实现这个功能
        /// </summary>
        /// <param name="state"></param>
        private void CheckNetworkChanges(object state)
        {
            PrintCurrentNetworkInfo();
        }
        /// <summary>
        /// 获取当前网络中
        /// </summary>
        private void PrintCurrentNetworkInfo()
        {
            // Becomes true only if the watched manager's adapter is still listed as an up Ethernet
            // interface.
            bool flag = false;
            var interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface iface in interfaces)
            {
                if (iface.NetworkInterfaceType == NetworkInterfaceType.Ethernet && iface.OperationalStatus == OperationalStatus.Up)
                {
                    // Once this call sets a manager, the remaining interfaces in this pass are
                    // only checked against that manager's Id.
                    if (dhcpServerManagerT == null)
                        GetFirstIPv4Address(iface);
                    //运行DHCP服务的网卡仍在线
                    if (dhcpServerManagerT?.MnetworkInterface.Id == iface.Id)
                        flag = true;
                }
            }
            if (flag==false && dhcpServerManagerT != null)
            {
                // The list entry is found by its IP text, because the watched manager is not
                // guaranteed to be the object stored in the list.
                var item = dhcpServerManagerTs.FirstOrDefault(t => t.MIp.ToString() == dhcpServerManagerT.MIp.ToString());  
                dhcpServerManagerT.Stop();
                dhcpServerManagerT = null;
                if (item != null)
                {
                    dhcpServerManagerTs.Remove(item);
                }
            }
        }
        /// <summary>
        /// 获取一个IPv4的地址
        /// </summary>
        /// <param name="ni"></param>
        private void GetFirstIPv4Address(NetworkInterface ni)
        {
            // Each qualifying IPv4 address goes to GetDhcpManager, so an adapter with several such
            // addresses can start several servers, and the last one started becomes the watched
            // manager.
            IPInterfaceProperties properties = ni.GetIPProperties();
            foreach (UnicastIPAddressInformation address in properties.UnicastAddresses)
            {
                if (address.Address.AddressFamily == AddressFamily.InterNetwork //只能是IPv4
                    && "127.0.0.1" != address.Address.ToString()   //不算回环地址
                    && properties.GatewayAddresses != null)  //网关地址不为空
                {
                    bool hasGateway = false;

                    // BA66的地址会获取到0.0.0.0的网关，所以在外层需要进行判断
                    hasGateway = HasGateway(properties, hasGateway);
                    if (hasGateway == false)
                    {
                        //当为真实的IPv4地址，创建新的DHCP服务
                        GetDhcpManager(ni, address);
                    }
                }
            }
        }
        /// <summary>
        /// 判断属性是否合法
        /// </summary>
        /// <param name="properties"></param>
        /// <param name="hasGateway"></param>
        /// <returns></returns>
        private static bool HasGateway(IPInterfaceProperties properties, bool hasGateway)
        {
            // Returns true as soon as one gateway is not 0.0.0.0. An empty list returns the
            // passed-in value unchanged, which is false from the single caller.
            foreach (GatewayIPAddressInformation givenInfo in properties.GatewayAddresses)
            {
                //为0.0.0.0代表为BA66地址，拒绝其自动去监听BA66的连接
                if ("0.0.0.0" != givenInfo.Address.ToString())
                {
                    hasGateway = true;
                    break;
                }
            }

            return hasGateway;
        }
        /// <summary>
        /// 获取DHCP服务管理
        /// </summary>
        /// <param name="ni"></param>
        /// <param name="address"></param>
        private void GetDhcpManager(NetworkInterface ni, UnicastIPAddressInformation address)
        {
            // Skips addresses that already have a manager in the list, matched by IP text, so
            // repeated polls do not start duplicate servers.
            if (dhcpServerManagerTs.FirstOrDefault(t => t.MIp.ToString() == address.Address.ToString()) == null)
            {
                dhcpServerManagerT = new DhcpServerManagerT();
                dhcpServerManagerT.MIp = address.Address;
                dhcpServerManagerT.MnetworkInterface = ni;
                try
                {
                    // A manager is added to the list only after Start succeeds. On failure the
                    // watched reference is cleared, so the next poll retries.
                    dhcpServerManagerT.Start();
                    dhcpServerManagerTs.Add(dhcpServerManagerT);
                }
                catch (Exception)
                {
                    SystemLogCtrl.Error($"dhcpServerManagerT.Start:{dhcpServerManagerT.MIp}");
                    dhcpServerManagerT = null;
                }
            }
        }

    }
    /// <summary>
    /// Pairs a network interface with one of its IP addresses through two settable properties
    /// filled by the constructor.
    /// </summary>
    public class IPAndNetworkInterface
    {
        public IPAndNetworkInterface(NetworkInterface networkInterface, IPAddress iPAddress)
        {
            this.networkInterface = networkInterface;
            this.iPAddress = iPAddress;
        }
        public NetworkInterface networkInterface { get; set; }
        public IPAddress iPAddress { get; set; }
    }
}
