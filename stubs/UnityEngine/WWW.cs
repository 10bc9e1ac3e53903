// Stand-ins for Unity's WWW and WWWForm: file:// addresses are read from disk, http and https to this
// machine go through HttpClient, a host that a service on this machine stands in for (RegisterHost) is
// answered by that service, and other hosts cannot be reached; a coroutine that yields the WWW resumes
// once it is done.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            m_fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }

        public byte[] data
        {
            get { return Encoding.UTF8.GetBytes(string.Join("&", m_fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)))); }
        }
    }

    public sealed class WWW : IDisposable
    {
        /// <summary>
        /// A service on this machine that answers for a host of the network: given the method, the
        /// address and the body sent, it gives the status code (0 when the host cannot be reached)
        /// and the body of its answer.
        /// </summary>
        public delegate int HostService(string method, Uri address, byte[] body, out byte[] answer);

        private static readonly HttpClient ms_client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private static readonly Dictionary<string, HostService> ms_hosts = new Dictionary<string, HostService>(StringComparer.OrdinalIgnoreCase);
        private readonly Task m_task;
        private byte[] m_bytes = new byte[0];
        private string m_error;

        public string url { get; private set; }

        /// <summary>The host's part: requests to the host's name are answered by the service.</summary>
        public static void RegisterHost(string host, HostService service)
        {
            lock (ms_hosts)
            {
                ms_hosts[host] = service;
            }
        }

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            HostService service = null;
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                lock (ms_hosts)
                {
                    ms_hosts.TryGetValue(uri.Host, out service);
                }
            }
            if (service == null)
            {
                m_task = Task.Run(() => Fetch(postData, headers));
                return;
            }
            // A service on this machine answers at once.
            byte[] answer = null;
            int status;
            try
            {
                status = service(postData == null ? "GET" : "POST", uri, postData, out answer);
            }
            catch (IOException e)
            {
                status = 500;
                answer = Encoding.UTF8.GetBytes(e.Message);
            }
            m_bytes = answer ?? new byte[0];
            if (status == 0)
            {
                m_error = "Cannot connect to destination host";
            }
            else if (status < 200 || status > 299)
            {
                m_error = status + " " + new HttpResponseMessage((System.Net.HttpStatusCode)status).ReasonPhrase;
            }
            m_task = Task.CompletedTask;
        }

        private async Task Fetch(byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                Uri uri = new Uri(url);
                if (uri.IsFile)
                {
                    m_bytes = File.ReadAllBytes(uri.LocalPath);
                    return;
                }
                if (!uri.IsLoopback)
                {
                    // This machine has no network beyond itself.
                    m_error = "Cannot resolve destination host";
                    return;
                }
                HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                }
                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> h in headers)
                    {
                        if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                        {
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                }
                using (HttpResponseMessage response = await ms_client.SendAsync(request))
                {
                    m_bytes = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                m_error = e is FileNotFoundException || e is DirectoryNotFoundException ? "Couldn't open file " + url : e.Message;
            }
        }

        public bool isDone
        {
            get { return m_task.IsCompleted; }
        }

        private void Wait()
        {
            m_task.Wait();
        }

        public string error
        {
            get
            {
                Wait();
                return m_error;
            }
        }

        public byte[] bytes
        {
            get
            {
                Wait();
                return m_bytes;
            }
        }

        public string text
        {
            get { return new UTF8Encoding(false).GetString(bytes).TrimStart('\uFEFF'); }
        }

        public Texture2D texture
        {
            get
            {
                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(bytes);
                return tex;
            }
        }

        public void Dispose()
        {
        }
    }
}
