// Stand-in for the Unity engine: WWW (a real HTTP request through System.Net.Http) and WWWForm.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>GET without data, POST (form url-encoded) with data; completes in the background.</summary>
    public sealed class WWW
    {
        /// <summary>
        /// Requests give up after 30 seconds here; Unity's WWW sets no such timeout.
        /// </summary>
        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseCookies = false }) { Timeout = TimeSpan.FromSeconds(30) };

        volatile bool done;
        string err;
        byte[] data = new byte[0];
        Dictionary<string, string> headers = new Dictionary<string, string>();
        string textCache;

        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            var sent = headers == null ? null : new Dictionary<string, string>(headers);
            Task.Run(() => Send(url, postData, sent));
        }

        async Task Send(string url, byte[] postData, Dictionary<string, string> reqHeaders)
        {
            try
            {
                var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null)
                {
                    req.Content = new ByteArrayContent(postData);
                    req.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                }
                if (reqHeaders != null)
                    foreach (var kv in reqHeaders)
                    {
                        if (req.Content != null && kv.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                        {
                            req.Content.Headers.Remove(kv.Key);
                            req.Content.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
                        }
                        else req.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
                    }
                using (var resp = await client.SendAsync(req).ConfigureAwait(false))
                {
                    var body = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    var h = new Dictionary<string, string>();
                    h["STATUS"] = "HTTP/" + resp.Version + " " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
                    foreach (var kv in resp.Headers.Concat(resp.Content.Headers)) h[kv.Key.ToUpperInvariant()] = string.Join(", ", kv.Value);
                    data = body;
                    headers = h;
                    err = resp.IsSuccessStatusCode ? null : (int)resp.StatusCode + " " + resp.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                err = e.InnerException != null && !(e is TaskCanceledException) ? e.InnerException.Message : e.Message;
                if (string.IsNullOrEmpty(err)) err = "Request failed";
            }
            done = true;
        }

        public bool isDone { get { return done; } }
        /// <summary>null on success, the status ("404 Not Found") or the exception message otherwise.</summary>
        public string error { get { return done ? err : null; } }
        public byte[] bytes { get { return done ? data : new byte[0]; } }
        public string text
        {
            get
            {
                if (!done) return "";
                if (textCache == null)
                {
                    textCache = Encoding.UTF8.GetString(data);
                    if (textCache.Length > 0 && textCache[0] == '\uFEFF') textCache = textCache.Substring(1);
                }
                return textCache;
            }
        }
        /// <summary>Upper-case keys, e.g. "SET-COOKIE".</summary>
        public Dictionary<string, string> responseHeaders { get { return done ? headers : new Dictionary<string, string>(); } }
        public Texture2D texture { get { var t = new Texture2D(8, 8); t.LoadImage(bytes); return t; } }
    }

    public sealed class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        /// <summary>The fields url-encoded: a=1&amp;b=x+y.</summary>
        public byte[] data
        {
            get { return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => WebUtility.UrlEncode(f.Key) + "=" + WebUtility.UrlEncode(f.Value)))); }
        }
    }
}
