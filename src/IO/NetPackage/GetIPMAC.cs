/*
 * Looks up network details of this machine and of other hosts: addresses through DNS, the local
 * MAC through WMI, and a remote MAC through an ARP request made by the Windows IP helper library.
 * All methods are static and independent of each other; getRemoteMac takes dotted IPv4 strings,
 * such as one returned by getLocalIP(IPHeader).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace CommonLib.IO.NetPackage
{
   public class GetIPMAC
    {
        #region 获取本机IP
        /// <summary>
        /// Resolves the machine's own host name and returns every address in the resolver's order,
        /// which can mix IPv4 and IPv6 entries.
        /// </summary>
        public static string[] getLocalIP()
        {
            List<string> strIP = new List<string>() ;
            string strHostName = Dns.GetHostName();   //得到本机名
            //Dns.Resolve()方法已过时
            IPHostEntry ipEntry = Dns.GetHostEntry(strHostName); //得到本机IP
            foreach (IPAddress item in ipEntry.AddressList)
            {
                strIP.Add(item.ToString());
            }
            return strIP.ToArray();
            
        }
        /// <summary>
        /// 参数示例 192.168 ,110.110.....
        /// </summary>
        /// <param name="IPHeader"></param>
        /// <returns></returns>
        public static string getLocalIP(string IPHeader)
        {
            string strLocalIP = IPHeader.Remove(IPHeader.LastIndexOf('.'));   //去除ip地址最后一个"."号以后的字符
            string strHostName = Dns.GetHostName();   //得到本机名
            //Dns.Resolve()方法已过时
            IPHostEntry ipEntry = Dns.GetHostEntry(strHostName); //得到本机IP
            string strIP = string.Empty;
            foreach (IPAddress item in ipEntry.AddressList)
            {
                // The appended dot keeps "192.168.1" from matching "192.168.10.x". The first match
                // wins, and an empty string is returned when none matches.
                if (item.ToString().StartsWith(strLocalIP + "."))
                {
                    strIP = item.ToString();
                    break;
                }
            }
            return strIP;         
        }
        #endregion
        #region 获取本机MAC
        public static string getLocalMac()
        {
            string macDress = null;
            using (ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration"))
            using (ManagementObjectCollection queryCollection = query.Get())
            {
                // The loop has no break, so with several IP-enabled adapters the last one
                // enumerated wins; null is returned when none is enabled.
                foreach (ManagementObject mo in queryCollection)
                {
                    if (mo["IPEnabled"].ToString() == "True")
                        macDress = mo["MacAddress"].ToString();
                }
            }
            return macDress;
        }
        #endregion
        #region 获取與本地主机通信主机IP
        public static string getRemoteIP(string RemoteHostName)
        {
            //由计算机名获取到计算机信息，包含ip，计算机名
            IPHostEntry ipEntry = Dns.GetHostEntry(RemoteHostName);
            //获取到IP地址
            IPAddress[] ipAddress = ipEntry.AddressList;
            string strIP = string.Empty;
            for (int iloop = 0; iloop < ipAddress.Length; iloop++)
            {
                // Several addresses are separated by commas.
                if (iloop > 0) strIP += ",";
                strIP += ipAddress[iloop].ToString();
            }
            return strIP;
        }
        #endregion

        #region 获取與本地主机通信主机Mac
        //引用iphlpapi.dll

        [DllImport("Iphlpapi.dll")]
        extern static int SendARP(Int32 dest, Int32 host, ref Int64 mac, ref Int32 length);

        //引用ws2_32.dll
        [DllImport("Ws2_32.dll")]
        extern static Int32 inet_addr(string ip);

        /// <summary>
        /// 根据传入的ip获取起对应的mac
        /// </summary>
        /// <param name="localIP">本机ip，需与目的主机ip在同一网段</param>
        /// <param name="remoteIP">目的主机ip</param>
        /// <returns>目的主机Mac地址</returns>
        public static string getRemoteMac(string localIP, string remoteIP)
        {
            // inet_addr returns the address as a 32-bit value in network byte order, which is the
            // form SendARP takes.
            Int32 ldest = inet_addr(remoteIP); //目的ip
            Int32 lhost = inet_addr(localIP); //本地ip
            Int64 macinfo = new Int64();
            // Buffer length in bytes on input; a MAC address is six bytes.
            Int32 len = 6;
            try
            {
                Int32 res = SendARP(ldest, lhost, ref macinfo, ref len);
                // A host that does not answer gives the same "0" as an error.
                if (res != 0) return "0";
                // GetBytes reproduces the bytes SendARP wrote into macinfo, and the first six are
                // formatted as hyphen-separated hex pairs, in the form 00-1A-2B-3C-4D-5E.
                return BitConverter.ToString(BitConverter.GetBytes(macinfo), 0, 6);
            }
            catch (Exception err)
            {
                // Failures in the native calls are only printed to the console and end in the same
                // "0" result.
                Console.WriteLine("Error:{0}", err.Message);
            }
            return "0";
        }
        #endregion

        
    }
}
