// Small replacement for the LK product-selection server, not LK's: serves a page per product section
// listing the products of catalog/catalog.xml, records the product chosen for a browsing session
// (?session=S&product=P), publishes that product's CAD_Data JSON as /TempFiles/S.json and the files
// it names under /TempFiles/, and records the statistics that the plug-in posts to Statistics.
// Start: mono LKServer.exe [ServerUrl], by default http://localhost/lk as in the plug-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace LKServer
{
    /// <summary>
    /// Listens on the whole host of the server URL and treats the URL's path as the root for
    /// matching. It answers one request at a time, and any exception becomes a 500 reply carrying
    /// the exception's message. Choosing a product on a section page stores it in chosen under the
    /// session. A later /TempFiles/ request whose file name, without its extension, is that session
    /// serves the product's Data file. Other names are read straight from the catalog folder, and
    /// names ending in .xml get 404. Posted statistics are URL-decoded and kept only in memory.
    /// </summary>
    public static class Program
    {
        private const string DownloadPath = "/TempFiles/";
        private static readonly string catalogFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalog");
        private static readonly XElement catalog = XElement.Load(Path.Combine(catalogFolder, "catalog.xml"));
        private static readonly Dictionary<string, XElement> chosen = new Dictionary<string, XElement>();
        private static readonly List<string> statistics = new List<string>();

        public static void Main(string[] args)
        {
            Uri serverUrl = new Uri(args.Length > 0 ? args[0] : "http://localhost/lk");
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(serverUrl.GetLeftPart(UriPartial.Authority) + "/");
            listener.Start();
            Console.WriteLine("LK selection server stand-in at " + serverUrl);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try { Answer(context, serverUrl.AbsolutePath.TrimEnd('/')); }
                catch (Exception ex) { Reply(context.Response, 500, "text/plain", ex.Message); }
            }
        }

        private static void Answer(HttpListenerContext context, string root)
        {
            string path = context.Request.Url.AbsolutePath;
            string session = context.Request.QueryString["session"];
            if (path == root + "/Statistics" && context.Request.HttpMethod == "POST")
            {
                string report = new StreamReader(context.Request.InputStream).ReadToEnd();
                lock (statistics) statistics.Add(HttpUtility.UrlDecode(report));
                Console.WriteLine("statistics: " + HttpUtility.UrlDecode(report));
                Reply(context.Response, 200, "text/plain", "recorded");
            }
            else if (path == root + "/Statistics")
            {
                lock (statistics) Reply(context.Response, 200, "text/plain", string.Join("\n", statistics));
            }
            else if (path.StartsWith(DownloadPath))
            {
                string name = path.Substring(DownloadPath.Length);
                XElement product;
                lock (chosen) chosen.TryGetValue(Path.GetFileNameWithoutExtension(name), out product);
                string file = product != null ? Path.Combine(catalogFolder, (string)product.Attribute("Data")) : Path.Combine(catalogFolder, Path.GetFileName(name));
                if (name.EndsWith(".xml") || !File.Exists(file))
                    Reply(context.Response, 404, "text/plain", "Not found: " + path);
                else
                    Reply(context.Response, 200, "application/octet-stream", File.ReadAllBytes(file));
            }
            else if (path.StartsWith(root + "/") && session != null)
            {
                string section = path.Substring(root.Length + 1);
                List<XElement> products = catalog.Elements("Product").Where(p => (string)p.Attribute("Section") == section).ToList();
                XElement product = products.FirstOrDefault(p => (string)p.Attribute("ID") == context.Request.QueryString["product"]);
                if (product != null)
                    lock (chosen) chosen[session] = product;
                StringBuilder page = new StringBuilder("<html><body><h1>LK Systems " + section + "</h1><ul>");
                foreach (XElement p in products)
                    page.AppendFormat("<li><a href=\"{0}?session={1}&product={2}\">{3}</a></li>", path, session, p.Attribute("ID").Value, HttpUtility.HtmlEncode((string)p.Attribute("Title")));
                page.Append("</ul>");
                if (product != null)
                    page.Append("<p>Chosen: " + HttpUtility.HtmlEncode((string)product.Attribute("Title")) + ". Press Install.</p>");
                Reply(context.Response, products.Count > 0 ? 200 : 404, "text/html", page.Append("</body></html>").ToString());
            }
            else
                Reply(context.Response, 404, "text/plain", "Not found: " + path);
        }

        private static void Reply(HttpListenerResponse response, int status, string contentType, string text)
        {
            Reply(response, status, contentType + "; charset=utf-8", Encoding.UTF8.GetBytes(text));
        }

        private static void Reply(HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }
    }
}
