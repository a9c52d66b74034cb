// Stand-in for UnityEngine.Networking: UnityWebRequest with real HTTP (System.Net.Http) on a background task.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        /// <summary>The body as UTF-8 text (null before it arrives).</summary>
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public class UploadHandler
    {
        public byte[] data { get; protected set; }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    /// <summary>Send() starts the request on a task; responseCode and downloadHandler.data are filled in before isDone turns true
    /// (responseCode stays 0 when no answer came).</summary>
    public class UnityWebRequest
    {
        sealed class Operation : AsyncOperation
        {
            internal UnityWebRequest r;
            public override bool isDone => r.isDone;
        }

        static readonly HttpClient http = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        readonly string url, method;
        Task task;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public bool isDone => task != null && task.IsCompleted;

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public AsyncOperation Send()
        {
            if (task != null) throw new InvalidOperationException("UnityWebRequest has already been sent");
            // A request made while the network is not reachable ends as a connection error.
            bool reachable = EngineHost.internetReachability != NetworkReachability.NotReachable;
            task = Task.Run(() => Run(reachable));
            return new Operation { r = this };
        }

        async Task Run(bool reachable)
        {
            try
            {
                if (!reachable) throw new HttpRequestException("network not reachable");
                using var req = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler?.data != null) req.Content = new ByteArrayContent(uploadHandler.data);
                foreach (var h in headers)
                    if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value))
                    {
                        req.Content ??= new ByteArrayContent(new byte[0]);
                        req.Content.Headers.Remove(h.Key);
                        req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                using var res = await http.SendAsync(req).ConfigureAwait(false);
                var body = await res.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (downloadHandler != null) downloadHandler.data = body;
                responseCode = (long)res.StatusCode;
            }
            catch (Exception e)
            {
                // A failed request is only logged as a warning here, and its responseCode stays 0.
                // Unity logs nothing for a failed request and reports the failure through the
                // request's error properties instead.
                Debug.LogWarning("UnityWebRequest " + method + " " + url + ": " + (e.InnerException ?? e).Message);
            }
        }
    }
}
