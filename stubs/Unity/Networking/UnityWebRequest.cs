// Stand-in for the Unity engine (UnityEngine.Networking): real HTTP through System.Net.Http; the result lands on the frame loop.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UnityWebRequest
    {
        private readonly string m_Url;
        private UnityWebRequestAsyncOperation m_Operation;

        private UnityWebRequest(string url)
        {
            m_Url = url;
        }

        public string error { get; private set; }
        public bool isNetworkError { get; private set; }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri);
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null)
            {
                return m_Operation;
            }
            m_Operation = new UnityWebRequestAsyncOperation();
            Send();
            return m_Operation;
        }

        private async void Send()
        {
            string failure = null;
            bool networkError = false;
            try
            {
                using (HttpResponseMessage response = await UnityEngine.Http.client.GetAsync(m_Url).ConfigureAwait(false))
                {
                    // The body is read and dropped, and a failing status sets only error; unlike
                    // Unity, there is no downloadHandler, responseCode or isHttpError.
                    await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        failure = "HTTP/1.1 " + (long)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                networkError = true;
                failure = e is TaskCanceledException ? "Request timeout" : e.Message;
            }
            EngineLoop.Post(() =>
            {
                error = failure;
                isNetworkError = networkError;
                m_Operation.Complete();
            });
        }
    }
}
