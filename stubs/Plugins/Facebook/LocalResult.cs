// Stand-in for the Facebook SDK (Facebook.Unity): signs in as one local account with no friends; app events and purchases are sent nowhere.
using UnityEngine;

namespace Facebook.Unity
{
    internal sealed class LocalResult : ILoginResult, IGraphResult
    {
        internal LocalResult(string rawResult, string error)
        {
            RawResult = rawResult;
            Error = error;
        }

        public string Error { get; private set; }

        public string RawResult { get; private set; }

        public bool Cancelled
        {
            get { return false; }
        }

        public Texture2D Texture
        {
            get { return null; }
        }
    }
}
