// Stand-in for the Unity engine (UnityEngine): real HTTP through System.Net.Http; the result lands on the frame loop.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    internal static class Http
    {
        internal static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        private bool m_IsDone;
        private byte[] m_Bytes = new byte[0];
        private string m_Error;
        private Texture2D m_Texture;

        public WWW(string url)
        {
            this.url = url;
            Send(new HttpRequestMessage(HttpMethod.Get, url));
        }

        public string url { get; private set; }
        public string error { get { return m_Error; } }
        public byte[] bytes { get { return m_Bytes; } }

        public Texture2D texture
        {
            get
            {
                if (m_Texture == null)
                {
                    m_Texture = new Texture2D(2, 2);
                    m_Texture.LoadImage(m_Bytes);
                }
                return m_Texture;
            }
        }

        public override bool keepWaiting { get { return !m_IsDone; } }

        private async void Send(HttpRequestMessage request)
        {
            byte[] body = null;
            string error = null;
            try
            {
                using (HttpResponseMessage response = await Http.client.SendAsync(request).ConfigureAwait(false))
                {
                    body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                error = e is TaskCanceledException ? "Request timeout" : e.Message;
            }
            EngineLoop.Post(() =>
            {
                m_Bytes = body ?? new byte[0];
                m_Error = error;
                m_IsDone = true;
            });
        }

        /// <summary>
        /// Empty: the request keeps running and its result still lands. Unity's Dispose aborts a
        /// download in progress.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
