// Stands in for Unity's UnityWebRequest (UnityEngine.Networking): real HTTP over HttpClient. The
// request is sent on SendWebRequest; its operation completes (isDone, completed on the main thread)
// once the response is in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public partial class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";

        /// <summary>
        /// SendAsync sets only Success, ProtocolError and ConnectionError. DataProcessingError,
        /// which Unity gives when the download handler fails, never occurs here.
        /// </summary>
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        private static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler { UseCookies = false }) { Timeout = Timeout.InfiniteTimeSpan };

        /// <summary>
        /// Not Unity's: URL prefixes the host or a test points elsewhere on this machine, e.g.
        /// "http://localhost:8080" to the server stand-in's port. The request keeps its own url.
        /// </summary>
        public static readonly Dictionary<string, string> urlRedirects = new Dictionary<string, string>();

        private readonly Dictionary<string, string> _requestHeaders = new Dictionary<string, string>();
        private Dictionary<string, string> _responseHeaders;

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public bool useHttpContinue { get; set; } = true;
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; } = Result.InProgress;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        internal UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        /// <summary>A form post: the string is sent URL-escaped as application/x-www-form-urlencoded.</summary>
        public static UnityWebRequest Post(string uri, string form)
        {
            var data = string.IsNullOrEmpty(form) ? new byte[0] : Encoding.UTF8.GetBytes(EscapeURL(form));
            var upload = new UploadHandlerRaw(data) { contentType = "application/x-www-form-urlencoded" };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        public static UnityWebRequest Put(string uri, string bodyData)
        {
            return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(bodyData ?? string.Empty)));
        }

        /// <summary>URL-escapes UTF-8 text: letters, digits and -_.!~*'() stay, a space becomes '+'.</summary>
        public static string EscapeURL(string s)
        {
            if (s == null)
            {
                return null;
            }
            var builder = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                char c = (char)b;
                if (b < 128 && (char.IsLetterOrDigit(c) || "-_.!~*'()".IndexOf(c) >= 0))
                {
                    builder.Append(c);
                }
                else if (c == ' ')
                {
                    builder.Append('+');
                }
                else
                {
                    builder.Append('%').Append(b.ToString("x2"));
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Any name is stored, replacing an earlier value. Unity throws for a null or empty name,
        /// and once the request has been sent.
        /// </summary>
        public void SetRequestHeader(string name, string value)
        {
            _requestHeaders[name] = value;
        }

        /// <summary>The response's headers by name, or null before a response has come in.</summary>
        public Dictionary<string, string> GetResponseHeaders()
        {
            return _responseHeaders;
        }

        /// <summary>
        /// Each call sends the request again with a new operation. Unity throws if a request is
        /// sent a second time.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation();
            SendAsync().ContinueWith(task => operation.Finish(), TaskScheduler.Default);
            return operation;
        }

        [Obsolete("Use SendWebRequest()")]
        public UnityWebRequestAsyncOperation Send()
        {
            return SendWebRequest();
        }

        private async Task SendAsync()
        {
            var target = url;
            foreach (var redirect in urlRedirects)
            {
                if (target.StartsWith(redirect.Key, StringComparison.OrdinalIgnoreCase))
                {
                    target = redirect.Value + target.Substring(redirect.Key.Length);
                    break;
                }
            }

            using (var cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource())
            {
                try
                {
                    var message = new HttpRequestMessage(new HttpMethod(method), target);
                    message.Headers.ExpectContinue = useHttpContinue && uploadHandler != null;
                    if (uploadHandler != null)
                    {
                        message.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
                        message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType ?? (_requestHeaders.TryGetValue("Content-Type", out var type) ? type : "application/octet-stream"));
                    }
                    foreach (var header in _requestHeaders)
                    {
                        if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }

                    using (var response = await Client.SendAsync(message, cancel.Token).ConfigureAwait(false))
                    {
                        var body = await response.Content.ReadAsByteArrayAsync(cancel.Token).ConfigureAwait(false);
                        var headers = new Dictionary<string, string>();
                        foreach (var header in response.Headers.Concat(response.Content.Headers))
                        {
                            headers[header.Key] = string.Join(", ", header.Value);
                        }
                        _responseHeaders = headers;
                        responseCode = (long)response.StatusCode;
                        downloadHandler?.ReceiveData(body);
                        if (responseCode >= 400)
                        {
                            result = Result.ProtocolError;
                            error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                        }
                        else
                        {
                            result = Result.Success;
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    result = Result.ConnectionError;
                    error = "Request timeout";
                }
                catch (HttpRequestException e)
                {
                    result = Result.ConnectionError;
                    error = "Cannot connect to destination host (" + e.Message + ")";
                }
                catch (Exception e)
                {
                    result = Result.ConnectionError;
                    error = e.Message;
                }
            }
        }

        /// <summary>
        /// Only calls the handlers' empty Dispose methods. Unlike Unity, it does not abort a
        /// request in flight, which still finishes and writes its result.
        /// </summary>
        public void Dispose()
        {
            uploadHandler?.Dispose();
            downloadHandler?.Dispose();
        }
    }

    /// <summary>The operation SendWebRequest returns; it completes when the response is in.</summary>
    public partial class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal void Finish()
        {
            Complete();
        }
    }
}
