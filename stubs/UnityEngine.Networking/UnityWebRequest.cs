// Stand-in for UnityEngine.Networking.UnityWebRequest, UnityWebRequestTexture and the download handlers (Unity is
// not here): real HTTP through HttpClient on a background task; the operation completes on the engine's thread
// at the start of the frame after the response. Host mapping: environment variable UNITY_HOST_MAP, e.g.
// "api.example.org=127.0.0.1:5050,192.168.1.10:4040=127.0.0.1:5050", sends requests for a listed host (or
// host:port) to the given address instead, over plain http.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using StandIn;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// HttpClient's default 100-second timeout applies to every request here and ends it with
        /// "Request timeout", while a UnityWebRequest by default has no timeout.
        /// </summary>
        static readonly HttpClient s_Http = new HttpClient();
        CancellationTokenSource m_Cancel;

        public string url { get; set; }
        public string method { get; set; } = "GET";
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        public bool isDone { get; private set; }

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        /// <summary>
        /// Each call sends the request anew in this stub; Unity throws InvalidOperationException
        /// when SendWebRequest is called a second time on the same request.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            m_Cancel = new CancellationTokenSource();
            var token = m_Cancel.Token;
            HttpRequestMessage request = null;
            try
            {
                request = new HttpRequestMessage(new HttpMethod(method ?? "GET"), MapHost(url));
            }
            catch (Exception e) { Finish(op, 0, null, "Cannot resolve destination host: " + e.Message); return op; }
            Task.Run(async () =>
            {
                try
                {
                    using (var response = await s_Http.SendAsync(request, token))
                    {
                        var data = await response.Content.ReadAsByteArrayAsync(token);
                        int code = (int)response.StatusCode;
                        Finish(op, code, data, code >= 400 ? "HTTP/1.1 " + code + " " + response.ReasonPhrase : null);
                    }
                }
                catch (TaskCanceledException) { Finish(op, 0, null, token.IsCancellationRequested ? "Request aborted" : "Request timeout"); }
                catch (Exception e) { Finish(op, 0, null, "Cannot connect to destination host: " + (e.InnerException ?? e).Message); }
            });
            return op;
        }

        // Completes on the engine's thread, with isNetworkError when there was no response.
        void Finish(UnityWebRequestAsyncOperation op, long code, byte[] data, string err) => Lifecycle.Post(() =>
        {
            responseCode = code;
            isNetworkError = code == 0;
            error = err;
            downloadHandler?.Receive(data ?? new byte[0]);
            isDone = true;
            op.Complete();
        });

        public void Dispose()
        {
            // Only cancels an unfinished request here; Unity's Dispose also disposes the attached
            // download handler, since disposeDownloadHandlerOnDispose defaults to true.
            if (!isDone) m_Cancel?.Cancel();
        }

        internal static string MapHost(string url)
        {
            var spec = Environment.GetEnvironmentVariable("UNITY_HOST_MAP");
            if (string.IsNullOrEmpty(spec) || !Uri.TryCreate(url, UriKind.Absolute, out var uri)) return url;
            foreach (var entry in spec.Split(','))
            {
                int eq = entry.IndexOf('=');
                if (eq < 0) continue;
                string from = entry.Substring(0, eq).Trim(), to = entry.Substring(eq + 1).Trim();
                if (!from.Equals(uri.Host + ":" + uri.Port, StringComparison.OrdinalIgnoreCase) && !from.Equals(uri.Host, StringComparison.OrdinalIgnoreCase)) continue;
                int colon = to.LastIndexOf(':');
                var mapped = new UriBuilder(uri) { Scheme = "http", Host = colon < 0 ? to : to.Substring(0, colon), Port = colon < 0 ? 80 : int.Parse(to.Substring(colon + 1)) };
                return mapped.Uri.AbsoluteUri;
            }
            return url;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
    }

    public class DownloadHandler : IDisposable
    {
        byte[] m_Data;
        public bool isDone { get; private set; }
        public byte[] data => m_Data;
        public string text => m_Data == null ? "" : Encoding.UTF8.GetString(m_Data);
        internal virtual void Receive(byte[] bytes) { m_Data = bytes; isDone = true; }
        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D m_Texture;
        public DownloadHandlerTexture() { }

        // Built from the downloaded image (ImageConversion.LoadImage); a 2x2 texture when it is not an image.
        public Texture2D texture
        {
            get
            {
                if (m_Texture == null && isDone)
                {
                    m_Texture = new Texture2D(2, 2);
                    ImageConversion.LoadImage(m_Texture, data);
                }
                return m_Texture;
            }
        }
    }
}
