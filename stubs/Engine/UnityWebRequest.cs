/*
 * Stands in for the Unity engine's UnityWebRequest: real HTTP through HttpClient. The request
 * completes before SendWebRequest returns its operation, so a coroutine that yields on it resumes
 * the next frame.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Sends one HTTP request through a shared HttpClient. The factory methods fix the URL, method
    /// and body, and SetRequestHeader collects headers. SendWebRequest then sets result, error and
    /// downloadHandler.data.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient client = new HttpClient();

        private readonly string url;
        private readonly HttpMethod method;
        private readonly byte[] body;
        private readonly string contentType;
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        private UnityWebRequest(string url, HttpMethod method, byte[] body, string contentType)
        {
            this.url = url;
            this.method = method;
            this.body = body;
            this.contentType = contentType;
            downloadHandler = new DownloadHandler();
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, HttpMethod.Get, null, null);
        }

        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            return new UnityWebRequest(uri, HttpMethod.Post, Encoding.UTF8.GetBytes(postData), contentType);
        }

        public int timeout { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; private set; }

        public void SetRequestHeader(string name, string value)
        {
            headers[name] = value;
        }

        /// <summary>
        /// Unity sends in the background and fills result later, but this method blocks until a
        /// response or timeout arrives. A timeout of 0 here means 30 seconds, while Unity applies
        /// none.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            HttpRequestMessage message = new HttpRequestMessage(method, url);
            if (body != null)
            {
                message.Content = new ByteArrayContent(body);
                message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
            }
            foreach (KeyValuePair<string, string> header in headers)
                message.Headers.TryAddWithoutValidation(header.Key, header.Value);
            try
            {
                using (System.Threading.CancellationTokenSource cancel = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(timeout > 0 ? timeout : 30)))
                using (HttpResponseMessage response = client.Send(message, cancel.Token))
                {
                    downloadHandler.data = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                    error = response.IsSuccessStatusCode ? null : "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception exception) when (exception is HttpRequestException || exception is OperationCanceledException)
            {
                result = Result.ConnectionError;
                error = exception is OperationCanceledException ? "Request timeout" : "Cannot connect to destination host";
            }
            return new UnityWebRequestAsyncOperation { isDone = true };
        }

        public void Dispose()
        {
        }
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }

        public string text
        {
            get { return data == null ? null : Encoding.UTF8.GetString(data); }
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }
}
