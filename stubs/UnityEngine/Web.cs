// Stands in for Unity's WWW and WWWForm: real HTTP through HttpClient, started at once and polled through isDone.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace UnityEngine
{
    public class WWWForm
    {
        internal List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
    }

    public class WWW
    {
        static readonly HttpClient client = new HttpClient();
        readonly Task task;
        byte[] body;
        string failure;

        public WWW(string url) : this(url, (WWWForm)null) { }
        public WWW(string url, WWWForm form)
        {
            HttpRequestMessage request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (form != null) request.Content = new FormUrlEncodedContent(form.fields);
            task = Send(request);
        }

        async Task Send(HttpRequestMessage request)
        {
            try
            {
                using HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false);
                body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e) { failure = e.Message; }
        }

        public bool isDone => task.IsCompleted;
        public byte[] bytes => isDone ? body ?? new byte[0] : new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);
        public string error => isDone ? failure : null;

        public static string EscapeURL(string s) => HttpUtility.UrlEncode(s);
        public static string UnEscapeURL(string s) => HttpUtility.UrlDecode(s);
    }
}
