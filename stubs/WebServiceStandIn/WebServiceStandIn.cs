// Stand-in for the vehicle web service behind the program's WebServiceVMS proxy (a SOAP service on
// the internet that cannot be had here). A small HTTP server on 127.0.0.1 that takes each SOAP call
// (the program calls SetData(string)), records the string it got on stdout and in a file, and
// answers the call's empty response element.
// Usage: WebServiceStandIn <port> [record file, default webdata.log]
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace WebServiceStandIn
{
    public class WebServiceServer
    {
        private readonly HttpListener m_Listener = new HttpListener();
        private readonly string m_RecordFile;

        public event Action<string> DataReceived;

        public WebServiceServer(int aPort, string aRecordFile)
        {
            m_RecordFile = aRecordFile;
            m_Listener.Prefixes.Add("http://127.0.0.1:" + aPort + "/");
        }

        public void Start()
        {
            m_Listener.Start();
            m_Listener.BeginGetContext(OnRequest, null);
        }

        public void Stop()
        {
            m_Listener.Close();
        }

        private void OnRequest(IAsyncResult ar)
        {
            HttpListenerContext ctx;
            try
            {
                ctx = m_Listener.EndGetContext(ar);
                m_Listener.BeginGetContext(OnRequest, null);
            }
            catch (Exception)
            {
                return; // stopped
            }
            XmlDocument request = new XmlDocument();
            using (StreamReader reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
            {
                request.LoadXml(reader.ReadToEnd());
            }
            XmlNamespaceManager ns = new XmlNamespaceManager(request.NameTable);
            ns.AddNamespace("soap", "http://schemas.xmlsoap.org/soap/envelope/");
            XmlNode call = request.SelectSingleNode("/soap:Envelope/soap:Body/*", ns);
            string data = call.InnerText;
            lock (this)
            {
                Console.WriteLine("{0} {1}: {2}", DateTime.Now.ToString("HH:mm:ss"), call.LocalName, data);
                File.AppendAllText(m_RecordFile, data + Environment.NewLine);
            }
            Action<string> handler = DataReceived;
            if (handler != null)
            {
                handler(data);
            }
            string reply = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
                "<" + call.LocalName + "Response xmlns=\"" + call.NamespaceURI + "\" />" +
                "</soap:Body></soap:Envelope>";
            byte[] body = Encoding.UTF8.GetBytes(reply);
            ctx.Response.ContentType = "text/xml; charset=utf-8";
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }

        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            WebServiceServer server = new WebServiceServer(port, args.Length > 1 ? args[1] : "webdata.log");
            server.Start();
            Console.WriteLine("Web service stand-in on http://127.0.0.1:{0}/", port);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
