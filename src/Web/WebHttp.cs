/*
 * Sends synchronous HTTP GET and POST requests through HttpWebRequest and returns each response
 * body as one string. All requests from an instance share its cookie container and optional proxy.
 * The dictionary overloads join pairs as key=value separated by "&", into the query string for GET
 * and into a UTF-8 form body for POST. Pairs are inserted as given, so callers must escape
 * reserved characters such as "&" and "=" themselves.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace CommonLib.Web
{
    public class WebHttp
    {
        /// <summary>
        /// Shared by every request from this instance, so cookies a response sets are sent with
        /// later requests.
        /// </summary>
        public CookieContainer mCookie = new CookieContainer();
        /// <summary>
        /// When null, requests keep HttpWebRequest's default proxy.
        /// </summary>
        public WebProxy webProxy = null;
        public WebHttp()
        {
            webProxy = null;
        }
        public WebHttp(WebProxy webProxy)
        {
            this.webProxy = webProxy;
        }
        public string Get(string url)
        {
            string result = "";
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);//创建请求
            if (webProxy != null)
                req.Proxy = webProxy;
            req.CookieContainer = mCookie;//添加容器
            // Error statuses such as 404 or 500 make GetResponse throw WebException, so they never
            // reach the reader.
            HttpWebResponse resp = (HttpWebResponse)req.GetResponse();//获取响应

            Stream stream = resp.GetResponseStream();//获取响应内容
            try
            {
                // Without an explicit encoding the reader uses UTF-8 unless the body starts with
                // another byte-order mark; the response's charset header is not consulted.
                using (StreamReader reader = new StreamReader(stream))
                {
                    result = reader.ReadToEnd();
                }
            }
            finally
            {
                stream.Close();
            }
            return result;
        }
        public string Get(string url, Dictionary<string, string> dic)
        {
            string result = "";
            StringBuilder builder = new StringBuilder();
            builder.Append(url);
            if (dic.Count > 0)
            {
                builder.Append("?");
                int i = 0;
                foreach (var item in dic)
                {
                    // The counter puts "&" only between pairs, never before the first.
                    if (i > 0)
                        builder.Append("&");
                    builder.AppendFormat("{0}={1}", item.Key, item.Value);
                    i++;
                }
            }
            //创建Get请求
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(builder.ToString());
            if (webProxy != null)
                req.Proxy = webProxy;   //添加代理
            req.CookieContainer = mCookie;  //添加容器
            //获取响应内容
            HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
            Stream stream = resp.GetResponseStream();
            try
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    result = reader.ReadToEnd();
                }
            }
            finally
            {
                stream.Close();
            }
            return result;
        }
        public string Post(string url)
        {
            string result = "";
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "POST";
            // A POST without a body still states its length; servers answer 411 without it.
            req.ContentLength = 0;
            if (webProxy != null)
                req.Proxy = webProxy;
            req.CookieContainer = mCookie;
            HttpWebResponse resp = (HttpWebResponse)req.GetResponse();

            Stream stream = resp.GetResponseStream();
            // Post reads the body as UTF-8 explicitly, unlike Get.
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                result = reader.ReadToEnd();
            }
            return result;
        }
        public string Post(string url, Dictionary<string, string> dic)
        {
            string result = "";
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "POST";
            if (webProxy != null)
                req.Proxy = webProxy;
            req.CookieContainer = mCookie;
            // Tells the server the body holds form fields in the same key=value&... shape as a
            // query string.
            req.ContentType = "application/x-www-form-urlencoded";

            #region 添加Post 参数
            StringBuilder builder = new StringBuilder();
            int i = 0;
            foreach (var item in dic)
            {
                if (i > 0)
                    builder.Append("&");
                builder.AppendFormat("{0}={1}", item.Key, item.Value);
                i++;
            }
            // ContentLength counts bytes, not characters: "n=中" is 3 characters but 5 UTF-8 bytes.
            byte[] data = Encoding.UTF8.GetBytes(builder.ToString());
            // The length must be set before GetRequestStream and cannot change once the body
            // stream is open.
            req.ContentLength = data.Length;
            // The body is written and its stream closed before GetResponse is called.
            using (Stream stream = req.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
                stream.Close();
            }
            #endregion

            HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
            Stream s = resp.GetResponseStream();
            using (StreamReader reader = new StreamReader(s, Encoding.UTF8))
            {
                result = reader.ReadToEnd();
            }
            return result;
        }
    }
}
