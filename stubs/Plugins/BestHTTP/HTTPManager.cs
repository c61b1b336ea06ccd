// Stand-in for BestHTTP: real HTTP through System.Net.Http; the callback runs on the engine stand-in's frame loop.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    public static class HTTPManager
    {
        static readonly ConcurrentDictionary<TimeSpan, HttpClient> clients = new ConcurrentDictionary<TimeSpan, HttpClient>();

        /// <summary>
        /// Nothing needs preparing ahead: a client per connect timeout is made on first use.
        /// </summary>
        public static void Setup()
        {
        }

        static HttpClient ClientFor(TimeSpan connectTimeout)
        {
            // Cookies are never stored or sent here, because UseCookies is false; BestHTTP keeps a
            // cookie jar and uses it by default.
            return clients.GetOrAdd(connectTimeout, timeout => new HttpClient(new SocketsHttpHandler
            {
                ConnectTimeout = timeout > TimeSpan.Zero ? timeout : System.Threading.Timeout.InfiniteTimeSpan,
                AutomaticDecompression = DecompressionMethods.All,
                UseCookies = false
            })
            {
                Timeout = System.Threading.Timeout.InfiniteTimeSpan
            });
        }

        internal static void SendRequest(HTTPRequest request)
        {
            HttpRequestMessage message = BuildMessage(request);
            HttpClient client = ClientFor(request.ConnectTimeout);
            TimeSpan timeout = request.Timeout > TimeSpan.Zero ? request.Timeout : System.Threading.Timeout.InfiniteTimeSpan;
            Task.Run(async () =>
            {
                HTTPResponse response = null;
                using (CancellationTokenSource cancel = new CancellationTokenSource(timeout))
                {
                    try
                    {
                        using (HttpResponseMessage answer = await client.SendAsync(message, cancel.Token).ConfigureAwait(false))
                        {
                            byte[] data = await answer.Content.ReadAsByteArrayAsync(cancel.Token).ConfigureAwait(false);
                            response = new HTTPResponse((int)answer.StatusCode, answer.ReasonPhrase, data);
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure here, a timeout included, only leaves the response null and
                        // keeps no reason for it. BestHTTP also passes null in that case, but it
                        // records the request's state and exception.
                        response = null;
                    }
                    finally
                    {
                        message.Dispose();
                    }
                }
                OnRequestFinishedDelegate callback = request.Callback;
                if (callback != null)
                    EngineLoop.Post(() => callback(request, response));
            });
        }

        static HttpRequestMessage BuildMessage(HTTPRequest request)
        {
            List<KeyValuePair<string, string>> fields = request.Fields;
            if (request.MethodType == HTTPMethods.Get)
            {
                Uri uri = request.Uri;
                if (fields.Count > 0)
                {
                    StringBuilder query = new StringBuilder(uri.Query.Length > 1 ? uri.Query.Substring(1) + "&" : string.Empty);
                    for (int i = 0; i < fields.Count; i++)
                    {
                        if (i > 0)
                            query.Append('&');
                        query.Append(Uri.EscapeDataString(fields[i].Key)).Append('=').Append(Uri.EscapeDataString(fields[i].Value ?? string.Empty));
                    }
                    UriBuilder builder = new UriBuilder(uri) { Query = query.ToString() };
                    uri = builder.Uri;
                }
                return new HttpRequestMessage(HttpMethod.Get, uri);
            }
            HttpRequestMessage post = new HttpRequestMessage(HttpMethod.Post, request.Uri);
            post.Content = new FormUrlEncodedContent(fields);
            return post;
        }
    }
}
