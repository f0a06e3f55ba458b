// Stand-in for Unity's web requests (UnityEngine.WWW, WWWForm and UnityEngine.Networking), done for real
// over HTTP. With STUB_SERVER=http://127.0.0.1:PORT set, a request for a host ending in ".example" goes
// to that address instead, path and query kept.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using StbImageSharp;

namespace UnityEngine {
    public class WWW : IDisposable {
        internal static readonly HttpClient client = new HttpClient();
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        readonly Task download;
        int downloaded;

        // Starts downloading in the background at once.
        public WWW(string url) {
            download = Task.Run(() => Download(Route(url)));
        }

        public bool isDone { get { return download.IsCompleted; } }
        public int bytesDownloaded { get { return Volatile.Read(ref downloaded); } }
        public byte[] bytes { get; private set; }
        public string error { get; private set; }

        async Task Download(string url) {
            try {
                using (HttpResponseMessage response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancel.Token)) {
                    if (!response.IsSuccessStatusCode) {
                        error = (int)response.StatusCode + " " + response.ReasonPhrase;
                        return;
                    }
                    var received = new MemoryStream();
                    Stream stream = await response.Content.ReadAsStreamAsync(cancel.Token);
                    byte[] buffer = new byte[81920];
                    int read;
                    while ((read = await stream.ReadAsync(buffer, cancel.Token)) > 0) {
                        received.Write(buffer, 0, read);
                        Interlocked.Add(ref downloaded, read);
                    }
                    bytes = received.ToArray();
                }
            }
            catch (Exception e) {
                error = e.Message;
            }
        }

        public void Dispose() {
            cancel.Cancel();
        }

        public static string EscapeURL(string s) {
            return HttpUtility.UrlEncode(s);
        }

        internal static string Route(string url) {
            string server = Environment.GetEnvironmentVariable("STUB_SERVER");
            var uri = new Uri(url);
            return !string.IsNullOrEmpty(server) && uri.Host.EndsWith(".example", StringComparison.OrdinalIgnoreCase) ? server.TrimEnd('/') + uri.PathAndQuery : url;
        }
    }

    // Sent as a URL-encoded form.
    public class WWWForm {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }
    }
}

namespace UnityEngine.Networking {
    public class UnityWebRequest : IDisposable {
        readonly HttpMethod method;
        readonly WWWForm form;
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        Task sending;

        internal UnityWebRequest(string url, HttpMethod method, WWWForm form, DownloadHandler downloadHandler) {
            this.url = url;
            this.method = method;
            this.form = form;
            this.downloadHandler = downloadHandler;
        }

        public string url { get; set; }
        /// <summary>
        /// This is stored but never read, so the request goes out the same either way; in Unity it
        /// turns HTTP/1.1 chunked transfer encoding on or off.
        /// </summary>
        public bool chunkedTransfer { get; set; }
        public DownloadHandler downloadHandler { get; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone { get { return sending != null && sending.IsCompleted; } }
        public bool isHttpError { get { return responseCode >= 400; } }
        public bool isNetworkError { get; private set; }

        public static UnityWebRequest Get(string uri) {
            return new UnityWebRequest(uri, HttpMethod.Get, null, new DownloadHandler());
        }

        public static UnityWebRequest Post(string uri, WWWForm formData) {
            return new UnityWebRequest(uri, HttpMethod.Post, formData, new DownloadHandler());
        }

        /// <summary>
        /// Calling this again here starts a second send on the same request; Unity throws an
        /// InvalidOperationException once a request has been sent.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest() {
            sending = Task.Run(Send);
            return new UnityWebRequestAsyncOperation(this);
        }

        async Task Send() {
            try {
                using (var message = new HttpRequestMessage(method, WWW.Route(url))) {
                    if (form != null) {
                        message.Content = new FormUrlEncodedContent(form.fields);
                    }
                    using (HttpResponseMessage response = await WWW.client.SendAsync(message, cancel.Token)) {
                        responseCode = (long)response.StatusCode;
                        downloadHandler.data = await response.Content.ReadAsByteArrayAsync(cancel.Token);
                        if (isHttpError) {
                            error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                        }
                    }
                }
            }
            catch (Exception e) {
                isNetworkError = true;
                error = cancel.IsCancellationRequested ? "Request aborted" : e.Message;
            }
        }

        public void Abort() {
            cancel.Cancel();
        }

        public void Dispose() {
            cancel.Dispose();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation {
        readonly UnityWebRequest request;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request) {
            this.request = request;
        }

        public override bool isDone { get { return request.isDone; } }
    }

    public class DownloadHandler {
        internal byte[] data;

        public string text { get { return data == null ? null : Encoding.UTF8.GetString(data); } }
    }

    public class DownloadHandlerTexture : DownloadHandler {
        // Decodes the PNG or JPEG downloaded; the texture keeps its size.
        public static Texture2D GetContent(UnityWebRequest www) {
            // Only the width and height reach the Texture2D and the decoded pixels are dropped,
            // whereas Unity's texture holds the image.
            ImageResult image = ImageResult.FromMemory(www.downloadHandler.data);
            return new Texture2D(image.Width, image.Height);
        }
    }

    public static class UnityWebRequestTexture {
        public static UnityWebRequest GetTexture(string uri) {
            return new UnityWebRequest(uri, HttpMethod.Get, null, new DownloadHandlerTexture());
        }
    }
}
