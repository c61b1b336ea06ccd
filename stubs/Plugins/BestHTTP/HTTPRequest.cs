// Stand-in for BestHTTP: real HTTP through System.Net.Http; the callback runs on the engine stand-in's frame loop.
using System;
using System.Collections.Generic;

namespace BestHTTP
{
    public sealed class HTTPRequest
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            Callback = callback;
            ConnectTimeout = TimeSpan.FromSeconds(20);
            Timeout = TimeSpan.FromSeconds(60);
        }

        public Uri Uri { get; private set; }

        public HTTPMethods MethodType { get; private set; }

        internal OnRequestFinishedDelegate Callback { get; private set; }

        public TimeSpan ConnectTimeout { get; set; }

        public TimeSpan Timeout { get; set; }

        internal List<KeyValuePair<string, string>> Fields
        {
            get { return fields; }
        }

        /// <summary>
        /// Form fields go out as an application/x-www-form-urlencoded body, or in the query of a GET.
        /// </summary>
        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        /// <summary>
        /// Sends the request in the background; the callback runs at the start of a later frame,
        /// with a null response if the server could not be reached or the request timed out.
        /// </summary>
        public HTTPRequest Send()
        {
            HTTPManager.SendRequest(this);
            return this;
        }
    }
}
