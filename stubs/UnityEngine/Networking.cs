// Stand-in for Unity's UnityWebRequest: real HTTP GET through System.Net on a worker thread.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public string url { get; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }
        public float downloadProgress { get; private set; }

        public UnityWebRequest(string url, DownloadHandler downloadHandler)
        {
            this.url = url;
            this.downloadHandler = downloadHandler;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, new DownloadHandler());

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation();
            new Thread(() =>
            {
                try
                {
                    using (var response = (HttpWebResponse)WebRequest.Create(url).GetResponse())
                    using (var body = response.GetResponseStream())
                    {
                        var buffer = new byte[8192];
                        var received = new MemoryStream();
                        int n;
                        while ((n = body.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            received.Write(buffer, 0, n);
                            if (response.ContentLength > 0) downloadProgress = (float)received.Length / response.ContentLength;
                        }
                        downloadHandler?.Receive(received.ToArray(), url);
                        downloadProgress = 1f;
                        result = Result.Success;
                    }
                }
                catch (WebException e) when (e.Response is HttpWebResponse response)
                {
                    result = Result.ProtocolError;
                    error = $"HTTP/1.1 {(int)response.StatusCode} {response.StatusDescription}";
                }
                catch (Exception e)
                {
                    result = Result.ConnectionError;
                    error = e.Message;
                }
                operation.isDone = true;
            }) { IsBackground = true }.Start();
            return operation;
        }

        /// <summary>
        /// Does nothing in this stub; Unity's Dispose releases the request and its handlers.
        /// </summary>
        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class DownloadHandler
    {
        byte[] data;
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
        internal virtual void Receive(byte[] body, string url) => data = body;
    }

    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string path;
        public DownloadHandlerFile(string path) { this.path = path; }
        internal override void Receive(byte[] body, string url)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, body);
        }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D texture;
        /// <summary>
        /// Keeps the raw response bytes and names the texture after the URL's file name without
        /// decoding the image, whereas Unity's texture handler decodes it into pixel data.
        /// </summary>
        internal override void Receive(byte[] body, string url) => texture = new Texture2D { bytes = body, name = Path.GetFileName(new Uri(url).AbsolutePath) };
        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, new DownloadHandlerTexture());
    }
}
