// Stand-in for the bizapi web service (WebService1), which this machine cannot reach. It answers the
// four SOAP operations that GalveTro's proxy calls, from a JSON data file read anew on each query:
// { "<branchId>": { "authCode": "...", "orders": { "data1": [...], "data2": [...], "data3": [...] },
//                   "appointments": { ... } } }
// Usage: bizapi.exe data.json [http://127.0.0.1:8090/]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace BizApi
{
    public class BizApiServer
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Tempuri = "http://tempuri.org/";

        readonly string dataFile;
        readonly HttpListener listener = new HttpListener();

        /// <summary>
        /// The lastCreateTime last reported, keyed by "branchId/orders" or "branchId/appointments".
        /// </summary>
        public readonly Dictionary<string, string> Reported = new Dictionary<string, string>();

        public BizApiServer(string dataFile, string prefix)
        {
            this.dataFile = dataFile;
            listener.Prefixes.Add(prefix);
        }

        static void Main(string[] args)
        {
            new BizApiServer(args[0], args.Length > 1 ? args[1] : "http://127.0.0.1:8090/").Start();
            Console.WriteLine("bizapi stand-in serving " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
            }
        }

        void Answer(HttpListenerContext context)
        {
            XElement call = XDocument.Load(context.Request.InputStream).Root.Element(Soap + "Body").Elements().First();
            string operation = call.Name.LocalName;
            string json = Call(operation, (string)call.Element(Tempuri + "branchId"), (string)call.Element(Tempuri + "authCode"), (string)call.Element(Tempuri + "lastCreateTime"));
            Console.WriteLine(operation + " -> " + json.Replace(Environment.NewLine, ""));

            XDocument reply = new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
                new XElement(Soap + "Body", new XElement(Tempuri + (operation + "Response"), new XElement(Tempuri + (operation + "Result"), json)))));
            byte[] body = Encoding.UTF8.GetBytes(reply.ToString());
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        string Call(string operation, string branchId, string authCode, string lastCreateTime)
        {
            string kind = operation.StartsWith("Appt") ? "appointments" : "orders";
            JToken branch = JObject.Parse(File.ReadAllText(dataFile))[branchId ?? ""];
            if (branch == null || (string)branch["authCode"] != authCode)
                return Error("ERROR: Invalid branch id or auth code");

            string key = branchId + "/" + kind;
            lock (Reported)
            {
                if (operation.EndsWith("UpdateTimes"))
                {
                    Reported[key] = lastCreateTime;
                    return Error("");
                }

                string last;
                Reported.TryGetValue(key, out last);
                int createTime = kind == "orders" ? 6 : 5;
                List<JToken> rows = branch[kind]["data1"].Where(row => last == null || DateTime.Parse((string)row[createTime]) > DateTime.Parse(last)).ToList();
                if (rows.Count == 0)
                    return Error("ERROR: No data");

                List<string> ids = rows.Select(row => (string)row[0]).ToList();
                return new JObject
                {
                    { "error", "" },
                    { "data1", new JArray(rows) },
                    { "data2", new JArray(branch[kind]["data2"].Where(row => ids.Contains((string)row[0]))) },
                    { "data3", new JArray(branch[kind]["data3"].Where(row => ids.Contains((string)row[0]))) }
                }.ToString();
            }
        }

        static string Error(string text)
        {
            return new JObject { { "error", text } }.ToString();
        }
    }
}
