// Stand-in for Unity's UnityEngine.Networking.UnityWebRequest (the engine is not here): handed on to HttpClient,
// cookies off (the code sets the Cookie header itself), through the proxy named by LIBRARY_PROXY when it is set.
// https: the system's roots, and the certificate in the file named by LIBRARY_CERTIFICATE (the server stand-in's) when set.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        static readonly Dictionary<string, HttpClient> clients = new Dictionary<string, HttpClient>();

        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
        readonly string url, method;
        byte[] body;
        string contentType;
        CancellationTokenSource cancel;
        Dictionary<string, string> responseHeaders;
        long contentLength = -1;
        long received;
        volatile bool done, aborted;
        volatile bool networkError, httpError;
        volatile string errorText;
        int sentFrame;

        public DownloadHandler downloadHandler { get; set; }
        public int timeout { get; set; }
        public long responseCode { get; private set; } = -1;

        public bool isDone { get { return done && Time.frameCount > sentFrame; } }   // as in Unity: not in the frame that sent it
        public bool isNetworkError { get { return networkError; } }
        public bool isHttpError { get { return httpError; } }
        public string error { get { return errorText; } }

        public float downloadProgress
        {
            get
            {
                if (done)
                    return 1f;
                long length = Interlocked.Read(ref contentLength);
                return length > 0 ? Math.Min(1f, (float)Interlocked.Read(ref received) / length) : 0f;
            }
        }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        }

        public static UnityWebRequest Delete(string uri)
        {
            return new UnityWebRequest(uri, "DELETE");
        }

        public static UnityWebRequest Head(string uri)
        {
            return new UnityWebRequest(uri, "HEAD");
        }

        // The project posts only empty strings: no body.
        public static UnityWebRequest Post(string uri, string postData)
        {
            // postData is ignored here, where Unity escapes it and uploads it with Content-Type
            // application/x-www-form-urlencoded.
            return new UnityWebRequest(uri, "POST") { downloadHandler = new DownloadHandlerBuffer() };
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            UnityWebRequest request = new UnityWebRequest(uri, "POST") { downloadHandler = new DownloadHandlerBuffer() };
            request.body = formData.data;
            request.contentType = formData.headers["Content-Type"];
            return request;
        }

        /// <summary>
        /// Any name and value are accepted at any time here, while Unity throws for an invalid
        /// header name or once the request has been sent.
        /// </summary>
        public void SetRequestHeader(string name, string value)
        {
            requestHeaders[name] = value;
        }

        public string GetResponseHeader(string name)
        {
            Dictionary<string, string> headers = responseHeaders;
            string value;
            return headers != null && headers.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>
        /// Nothing stops a second call here, which sends the request again; Unity throws when a
        /// request that was already sent is sent again.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            UnityWebRequestAsyncOperation operation = new UnityWebRequestAsyncOperation(this);
            cancel = new CancellationTokenSource();
            if (timeout > 0)
                cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            HttpClient client = GetClient();
            sentFrame = Time.frameCount;
            Task.Run(() => Run(client, cancel.Token));
            return operation;
        }

        public void Abort()
        {
            if (done)
                return;
            aborted = true;
            if (cancel != null)
                cancel.Cancel();
            else
                Finish("Request aborted");
        }

        public void Dispose()
        {
            Abort();
            if (downloadHandler != null)
                downloadHandler.Dispose();
        }

        // The settings are read when a request is sent.
        static HttpClient GetClient()
        {
            string proxy = Environment.GetEnvironmentVariable("LIBRARY_PROXY") ?? "";
            string certificate = Environment.GetEnvironmentVariable("LIBRARY_CERTIFICATE") ?? "";
            lock (clients)
            {
                HttpClient client;
                if (!clients.TryGetValue(proxy + "|" + certificate, out client))
                {
                    HttpClientHandler handler = new HttpClientHandler { UseCookies = false, UseProxy = proxy != "" };
                    if (proxy != "")
                        handler.Proxy = new WebProxy(proxy);
                    if (certificate != "")
                        handler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => Trusted(cert, errors, certificate);
                    client = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
                    clients[proxy + "|" + certificate] = client;
                }
                return client;
            }
        }

        // Trusted by the system, or chained to the setting's certificate; the name must match either way.
        static bool Trusted(X509Certificate2 cert, SslPolicyErrors errors, string certificate)
        {
            if (errors != SslPolicyErrors.RemoteCertificateChainErrors)
                return errors == SslPolicyErrors.None;
            using (X509Chain chain = new X509Chain())
            {
                chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                chain.ChainPolicy.CustomTrustStore.Add(X509Certificate2.CreateFromPem(System.IO.File.ReadAllText(certificate)));
                return chain.Build(cert);
            }
        }

        async Task Run(HttpClient client, CancellationToken token)
        {
            DownloadHandler handler = downloadHandler;
            string reason = null;
            try
            {
                HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), url);
                if (body != null)
                {
                    message.Content = new ByteArrayContent(body);
                    message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                }
                foreach (KeyValuePair<string, string> header in requestHeaders)
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);

                using (HttpResponseMessage response = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token))
                {
                    Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers.Concat(response.Content.Headers))
                        headers[header.Key] = string.Join(", ", header.Value);
                    responseHeaders = headers;
                    responseCode = (long)response.StatusCode;
                    reason = response.ReasonPhrase;
                    Interlocked.Exchange(ref contentLength, response.Content.Headers.ContentLength ?? -1);

                    if (handler != null)
                    {
                        handler.Begin();
                        using (System.IO.Stream stream = await response.Content.ReadAsStreamAsync(token))
                        {
                            byte[] buffer = new byte[81920];
                            int count;
                            while ((count = await stream.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                            {
                                handler.ReceiveData(buffer, count);
                                Interlocked.Add(ref received, count);
                            }
                        }
                    }
                }
                if (aborted)
                    throw new OperationCanceledException();
                handler?.Complete();
                if (responseCode >= 400)
                {
                    httpError = true;
                    errorText = "HTTP/1.1 " + responseCode + " " + reason;
                }
                done = true;
            }
            catch (Exception e)
            {
                handler?.Abort();
                // Every failure other than an abort or a timeout becomes "Cannot connect to
                // destination host" here, whereas Unity reports distinct errors, such as failed
                // name resolution or a failed SSL connection.
                Finish(aborted ? "Request aborted" : e is OperationCanceledException ? "Request timeout" : "Cannot connect to destination host");
            }
        }

        void Finish(string message)
        {
            if (responseCode == -1)
                responseCode = 0;
            networkError = true;
            errorText = message;
            done = true;
        }
    }
}
