/*
 * Zips the folder named by the first argument into a sibling .zip, unzips it into a sibling
 * "-unzip" folder and lists what came out, then starts a network interface tracker and, after
 * Enter, prints each DHCP manager's MIp and Mleases before stopping.
 */
using LCT.Utils.Helpers;
using System;
using System.IO;

namespace LCT.Utils.Example
{
    /// <summary>
    /// 示例：像主程序一样压缩、解压一个文件夹，再追踪网卡并运行DHCP服务直到按下回车
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // Trimming the trailing separator makes the appended suffixes produce siblings. For
            // example, "C:\data\" becomes "C:\data", giving "C:\data.zip" rather than
            // "C:\data\.zip". Running without arguments throws at args[0].
            string folder = Path.GetFullPath(args[0]).TrimEnd(Path.DirectorySeparatorChar);
            string zipFilePath = folder + ".zip";
            string unzipDir = Directory.CreateDirectory(folder + "-unzip").FullName;
            ZipInfoHelper zipHelper = new ZipInfoHelper();
            Console.WriteLine("ZipFolder: " + zipHelper.ZipFolder(folder, zipFilePath) + " -> " + zipFilePath);
            Console.WriteLine("UnZipFiles: " + zipHelper.UnZipFiles(zipFilePath, unzipDir, true) + " -> " + unzipDir);
            foreach (string file in Directory.GetFiles(unzipDir, "*", SearchOption.AllDirectories))
            {
                Console.WriteLine("  " + Path.GetRelativePath(unzipDir, file));
            }

            NetworkInterfaceChangeTracker tracker = new NetworkInterfaceChangeTracker();
            tracker.StartTracking();
            Console.WriteLine("正在追踪网卡，按回车结束");
            Console.ReadLine();
            // dhcpServerManagerTs is only read after Enter is pressed, while tracking is still
            // running.
            foreach (DhcpServerManagerT manager in tracker.dhcpServerManagerTs)
            {
                Console.WriteLine("DHCP服务: " + manager.MIp);
                foreach (var lease in manager.Mleases)
                {
                    Console.WriteLine("  " + lease.Key + " -> " + lease.Value);
                }
            }
            tracker.StopTracking();
        }
    }
}
