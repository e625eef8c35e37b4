/*
 * Tests the WebHttp client against a local echo server, and the GetIPMAC address helpers against
 * the host's own DNS entry and ARP table. EchoServer answers every request on a background thread
 * until disposed; its first answer sets a session cookie, so later answers to the same WebHttp
 * show whether it keeps and sends cookies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CommonLib.IO.NetPackage;
using CommonLib.Web;
using Xunit;

namespace CommonLib.Tests
{
    public class NetworkTests
    {
        /// <summary>
        /// Answers each request on 127.0.0.1 with its method, path and query, body and Cookie
        /// header; the first answer sets a cookie.
        /// </summary>
        sealed class EchoServer : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            readonly Thread thread;
            public readonly string Url;

            public EchoServer()
            {
                // Binding to port 0 lets the system pick a free port; it is read back and released
                // so HttpListener can use it.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Url = "http://127.0.0.1:" + port + "/";
                listener.Prefixes.Add(Url);
                listener.Start();
                thread = new Thread(Serve) { IsBackground = true };
                thread.Start();
            }

            void Serve()
            {
                int served = 0;
                try
                {
                    // Stop makes the pending GetContext throw HttpListenerException or
                    // ObjectDisposedException, which the catches take as the end of the loop.
                    while (listener.IsListening)
                    {
                        var context = listener.GetContext();
                        string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        string answer = string.Format("{0} {1}|{2}|{3}", context.Request.HttpMethod, context.Request.Url.PathAndQuery, body, context.Request.Headers["Cookie"]);
                        if (served++ == 0)
                        {
                            context.Response.Headers.Add("Set-Cookie", "session=abc; Path=/");
                        }
                        byte[] data = Encoding.UTF8.GetBytes(answer);
                        context.Response.OutputStream.Write(data, 0, data.Length);
                        context.Response.Close();
                    }
                }
                catch (HttpListenerException) { }
                catch (ObjectDisposedException) { }
            }

            public void Dispose()
            {
                listener.Stop();
                listener.Close();
            }
        }

        [Fact]
        public void WebHttpGetsAndPostsAndKeepsCookies()
        {
            using (var server = new EchoServer())
            {
                var web = new WebHttp();

                // The first request carries no cookie; every later one from the same WebHttp sends
                // session=abc, while a new WebHttp starts without it.
                Assert.Equal("GET /first||", web.Get(server.Url + "first"));
                // Query values are escaped and a space may come back as %20, hence the Replace; an
                // empty dictionary adds no question mark.
                Assert.Equal("GET /q?a=1&b=x y||session=abc", web.Get(server.Url + "q", new Dictionary<string, string> { { "a", "1" }, { "b", "x y" } }).Replace("%20", " "));
                Assert.Equal("GET /bare||session=abc", web.Get(server.Url + "bare", new Dictionary<string, string>()));
                Assert.Equal("POST /p||session=abc", web.Post(server.Url + "p"));
                // The form body arrives as a=1&name=值, the non-ASCII value not percent-escaped,
                // and the server reads it back as UTF-8.
                Assert.Equal("POST /form|a=1&name=值|session=abc", web.Post(server.Url + "form", new Dictionary<string, string> { { "a", "1" }, { "name", "值" } }));
                Assert.Equal("GET /new||", new WebHttp().Get(server.Url + "new"));
            }
        }

        [Fact]
        public void LocalAndRemoteAddresses()
        {
            string[] local = GetIPMAC.getLocalIP();
            var expected = Dns.GetHostEntry(Dns.GetHostName()).AddressList.Select(a => a.ToString());
            // getLocalIP() lists the host's DNS addresses in the same order; given the first IPv4
            // address with its last part set to 0, it returns that address, and an empty string
            // for a network the host is not on.
            Assert.Equal(expected, local);
            string first = local.First(a => a.Contains('.'));
            Assert.Equal(first, GetIPMAC.getLocalIP(first.Substring(0, first.LastIndexOf('.')) + ".0"));
            Assert.Equal("", GetIPMAC.getLocalIP("203.0.113.0"));
            Assert.Contains("127.0.0.1", GetIPMAC.getRemoteIP("localhost"));
        }

        [Fact]
        public void RemoteMacComesFromTheArpTable()
        {
            Assert.Equal("0", GetIPMAC.getRemoteMac("127.0.0.1", "127.0.0.1"));

            // Each /proc/net/arp line after the header starts with IP, hardware type, flags and
            // MAC; flags 0x0 marks an incomplete entry, so the first other line is used.
            var entry = File.ReadAllLines("/proc/net/arp").Skip(1)
                .Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                .FirstOrDefault(f => f.Length >= 4 && f[2] != "0x0");
            if (entry == null)
            {
                Console.WriteLine("The ARP table is empty: getRemoteMac was checked with 127.0.0.1 only.");
                return;
            }
            // The MAC is expected in upper case with dashes, so aa:bb:cc:dd:ee:ff becomes
            // AA-BB-CC-DD-EE-FF.
            Assert.Equal(entry[3].ToUpperInvariant().Replace(':', '-'), GetIPMAC.getRemoteMac("127.0.0.1", entry[0]));
        }
    }
}
