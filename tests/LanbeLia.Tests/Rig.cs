using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BizApi;
using Newtonsoft.Json.Linq;

namespace LanbeLia.Tests
{
    /// <summary>
    /// BookingService as its host runs it, polling the bizapi stand-in on the URL of App.config and
    /// printing to a TCP listener that stands for the network printer.
    /// </summary>
    class Rig : IDisposable
    {
        class Host : BookingService
        {
            public void Start() { OnStart(new string[0]); }
            public void Stop() { OnStop(); }
        }

        public static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string TodaysLog = Path.Combine(Dir, "Logs", "Log_" + DateTime.Now.ToString("yyyy_MM_dd") + ".txt");

        public readonly string DataFile = Path.GetTempFileName();
        readonly TcpListener printer = new TcpListener(IPAddress.Loopback, 0);
        readonly List<string> receipts = new List<string>();
        /// <summary>
        /// Called with the count of receipts each time one arrives.
        /// </summary>
        public Action<int> Printed = count => { };
        readonly Host service = new Host();
        public readonly BizApiServer BizApi;

        /// <param name="branch">JSON merged into branch 1001, whose auth code is "secret".</param>
        public Rig(string branch, string authCode = "secret", string ipAddress = "127.0.0.1", string interval = "1")
        {
            JObject data = JObject.Parse("{authCode:'secret',orders:{data1:[],data2:[],data3:[]},appointments:{data1:[],data2:[],data3:[]}}");
            data.Merge(JObject.Parse(branch));
            File.WriteAllText(DataFile, new JObject { { "1001", data } }.ToString());

            printer.Start();
            new Thread(Listen) { IsBackground = true }.Start();
            File.WriteAllText(Path.Combine(Dir, "Config", "Service.ini"), "[booking]\nbranchId=1001\nauthCode=" + authCode + "\ninterval=" + interval + "\n"
                + "[printer]\nlineSize=32\nipAddress=" + ipAddress + "\nport=" + ((IPEndPoint)printer.LocalEndpoint).Port + "\nprinterName=\nfontFamily=Courier New\nfontSize=9\n");

            BizApi = new BizApiServer(DataFile, "http://127.0.0.1:8090/");
            BizApi.Start();
            try { service.Start(); }
            catch (Exception) { Dispose(); throw; }
        }

        void Listen()
        {
            try
            {
                while (true)
                    using (TcpClient client = printer.AcceptTcpClient())
                    {
                        // A byte order mark stays in the text.
                        string receipt = new StreamReader(client.GetStream(), new UTF8Encoding(false), false).ReadToEnd();
                        lock (receipts) receipts.Add(receipt);
                        Printed(receipts.Count);
                    }
            }
            catch (SocketException) { }
        }

        /// <summary>
        /// The receipts printed once count have arrived or after seconds.
        /// </summary>
        public List<string> Receipts(int count, int seconds = 10)
        {
            for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(100))
                lock (receipts)
                    if (receipts.Count >= count) break;
            lock (receipts) return new List<string>(receipts);
        }

        public void Stop()
        {
            service.Stop();
        }

        public void Dispose()
        {
            service.Stop();
            BizApi.Stop();
            printer.Stop();
            File.Delete(DataFile);
        }
    }
}
