/*
 * One request is pointed at a local HttpListener, and the test reads the game log for the alert
 * that follows. Listen binds a free loopback port and answers each incoming context on a
 * background thread. SendTo swaps WebAPIRequest.serverPaths.APIUrl only around the Send call and
 * restores it in finally. The first test's count of six hits shows that retries keep the address
 * the request was sent with.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Xunit;

namespace Siege.Tests.Web
{
    /// <summary>
    /// A request to a server that fails it: one request, taken off to a local listener that
    /// answers 500 or never answers, while the rest of the game keeps its server. The timeout
    /// test waits out the request's real lifetime (REQUEST_LIFETIME, 20 s).
    /// </summary>
    [Collection("Engine")]
    public class FailingRequestTests : IClassFixture<OnlineGame>
    {
        readonly OnlineGame game;

        public FailingRequestTests(OnlineGame game)
        {
            this.game = game;
        }

        [Fact]
        public void ServerErrorIsRetriedFiveTimesThenOffersARestart()
        {
            // Incremented on the listener thread, hence Interlocked; the test thread reads it
            // after the alert.
            int requests = 0;
            using (HttpListener listener = Listen(context =>
            {
                Interlocked.Increment(ref requests);
                context.Response.StatusCode = 500;
                context.Response.Close();
            }, out string root))
            {
                // LogSince(mark) then sees only log lines written after this point.
                int mark = game.LogMark;
                SendTo(root, () => new SetKingdomWebRequest().Send(KingdomId.Poland));
                OnlineGame.RunUntil(() => game.LogSince(mark).Contains("Native alert: Server Status"));
                // One first attempt plus five retries, each answered 500.
                Assert.Equal(6, requests);
                Assert.Contains("[Try Again]", game.LogSince(mark));
            }
        }

        [Fact]
        public void RequestNeverAnsweredTimesOutIntoARestartOffer()
        {
            // The answer never closes the response, so the client is left to its own timeout.
            using (HttpListener listener = Listen(context => { }, out string root))
            {
                int mark = game.LogMark;
                Stopwatch clock = Stopwatch.StartNew();
                SendTo(root, () => new PurchaseGoldWebRequest().Send((GoldStoreItemId)1));
                OnlineGame.RunUntil(() => game.LogSince(mark).Contains("Native alert: Server Status"));
                // A window of 19 to 30 seconds around the 20 s lifetime allows for stepping and
                // scheduling delays.
                Assert.InRange(clock.Elapsed.TotalSeconds, 19, 30);
                Assert.Contains("Request Timed Out!", game.LogSince(mark));
            }
        }

        /// <summary>
        /// Sends one request with the API address of root, then puts the game's address back.
        /// </summary>
        static void SendTo(string root, Action send)
        {
            // Saved first so the finally block restores it even if send throws.
            string api = WebAPIRequest.serverPaths.APIUrl;
            WebAPIRequest.serverPaths.APIUrl = root;
            try
            {
                send();
            }
            finally
            {
                WebAPIRequest.serverPaths.APIUrl = api;
            }
        }

        static HttpListener Listen(Action<HttpListenerContext> answer, out string root)
        {
            // HttpListener prefixes must end in "/", which the trailing slash supplies.
            root = "http://127.0.0.1:" + OnlineGame.FreePort() + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(root);
            listener.Start();
            // Disposing the listener ends GetContext with one of the two caught exceptions, so the
            // thread ends quietly. As a background thread, it never holds the process open.
            new Thread(() =>
            {
                try
                {
                    while (listener.IsListening)
                    {
                        answer(listener.GetContext());
                    }
                }
                catch (HttpListenerException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            }) { IsBackground = true }.Start();
            return listener;
        }
    }
}
