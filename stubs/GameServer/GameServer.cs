// Stand-in for the game's server: keeps user records and mails in memory and answers the login, save,
// mail and purchase verify calls, and serves the downloadable room bundles, over HTTP on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace ZGameServer
{
    public class GameServer
    {
        public class Record
        {
            public string Uid;
            public string DeviceID;
            public long CreateTime;
            public long UpdateTime;
            public Dictionary<string, long> VerMap = new Dictionary<string, long>();
            public JToken Data;
        }

        /// <summary>Records by uid; their lock guards the whole state.</summary>
        public readonly Dictionary<string, Record> records = new Dictionary<string, Record>();

        /// <summary>Each user's mails by uid (Mail JSON: id, createdTime, content); locked with records.</summary>
        public readonly Dictionary<string, JArray> mails = new Dictionary<string, JArray>();

        /// <summary>The server config carried by every login reply.</summary>
        public JObject config = new JObject { ["googleplay_url"] = "market://details", ["ios_url"] = "itms-apps://app", ["min_version"] = "1", ["current_version"] = "4" };

        /// <summary>The folder whose files GET /assets/&lt;file&gt; serves.</summary>
        public string assetFolder = Path.Combine(AppContext.BaseDirectory, "RemoteBundles");

        HttpListener _listener;
        public string url { get; private set; }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Start(int port)
        {
            url = "http://127.0.0.1:" + port + "/";
            _listener = new HttpListener();
            _listener.Prefixes.Add(url);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            Console.WriteLine("[GameServer] listening on " + url);
        }

        public void Stop()
        {
            _listener.Close();
        }

        void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch (Exception) { return; }
                int code = 200;
                byte[] body;
                try
                {
                    body = Answer(ctx.Request, ref code);
                }
                catch (Exception e)
                {
                    code = 400;
                    body = Encoding.UTF8.GetBytes(e.Message);
                }
                try
                {
                    ctx.Response.StatusCode = code;
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
                catch (Exception e) when (e is ObjectDisposedException || e is HttpListenerException)
                {
                    Console.WriteLine("[GameServer] reply not sent (stopped or client gone): " + e.Message);
                }
            }
        }

        byte[] Answer(HttpListenerRequest request, ref int code)
        {
            string path = request.Url.AbsolutePath.Trim('/');
            if (request.HttpMethod == "GET" && path.StartsWith("assets/"))
            {
                string file = Path.Combine(assetFolder, Path.GetFileName(path));
                if (File.Exists(file))
                    return File.ReadAllBytes(file);
                code = 404;
                return Encoding.UTF8.GetBytes("no such asset");
            }
            JObject args = JObject.Parse(new StreamReader(request.InputStream).ReadToEnd());
            JObject reply;
            lock (records)
            {
                if (path == "login")
                    reply = Login((string)args["uid"], (string)args["device_id"]);
                else if (path == "save")
                    reply = Save((string)args["uid"], args["Data"]);
                else if (path == "verify")
                    reply = Verify((string)(args["transaction"] ?? args)["transactionId"]);
                else if (path == "mail/send")
                    reply = SendMail((JArray)args["to"], args["content"]);
                else if (path == "mail/fetch")
                    reply = new JObject { ["mails"] = MailsOf((string)args["uid"]) };
                else
                {
                    code = 404;
                    return Encoding.UTF8.GetBytes("no such call");
                }
            }
            return Encoding.UTF8.GetBytes(reply.ToString(Newtonsoft.Json.Formatting.None));
        }

        /// <summary>The record of the uid, else of the device, else a new one for the device.</summary>
        JObject Login(string uid, string deviceId)
        {
            Record record = null;
            if (!string.IsNullOrEmpty(uid))
                records.TryGetValue(uid, out record);
            if (record == null)
                foreach (var r in records.Values)
                    if (r.DeviceID == deviceId)
                        record = r;
            if (record == null)
            {
                long now = Now();
                record = new Record { Uid = string.IsNullOrEmpty(uid) ? Guid.NewGuid().ToString("N") : uid, DeviceID = deviceId, CreateTime = now, UpdateTime = now };
                records[record.Uid] = record;
            }
            return new JObject { ["User"] = UserOf(record), ["Data"] = record.Data, ["config"] = config };
        }

        /// <summary>Stores the data and raises the record's data version.</summary>
        JObject Save(string uid, JToken data)
        {
            if (string.IsNullOrEmpty(uid) || !records.TryGetValue(uid, out var record))
                throw new ArgumentException("unknown uid " + uid);
            record.Data = data;
            record.UpdateTime = Now();
            record.VerMap.TryGetValue("data", out long version);
            record.VerMap["data"] = version + 1;
            return new JObject { ["User"] = UserOf(record) };
        }

        /// <summary>"ok" only for a transaction that the app-store stand-in was paid for.</summary>
        static JObject Verify(string transactionId)
        {
            bool paid = AppStore.Store.paidPurchases.Exists(p => p.transactionId == transactionId);
            return new JObject { ["result"] = paid ? "ok" : "failed" };
        }

        /// <summary>Appends the mail, with a new id and time, to each recipient's mails.</summary>
        JObject SendMail(JArray to, JToken content)
        {
            foreach (string uid in to)
                MailsOf(uid).Add(new JObject { ["id"] = Guid.NewGuid().ToString("N"), ["createdTime"] = Now(), ["content"] = content });
            return new JObject();
        }

        JArray MailsOf(string uid)
        {
            if (!mails.TryGetValue(uid, out var list))
                mails[uid] = list = new JArray();
            return list;
        }

        JObject UserOf(Record r)
        {
            return new JObject { ["Uid"] = r.Uid, ["DeviceID"] = r.DeviceID, ["CreateTime"] = r.CreateTime, ["UpdateTime"] = r.UpdateTime, ["ServerTime"] = Now(), ["VerMap"] = JObject.FromObject(r.VerMap) };
        }

        static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
    }
}
