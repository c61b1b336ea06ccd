// Stand-in for BestHTTP: real HTTP through System.Net.Http; the callback runs on the engine stand-in's frame loop.
using System.Text;

namespace BestHTTP
{
    public sealed class HTTPResponse
    {
        readonly byte[] data;
        string dataAsText;

        internal HTTPResponse(int statusCode, string message, byte[] data)
        {
            StatusCode = statusCode;
            Message = message;
            this.data = data ?? new byte[0];
        }

        public int StatusCode { get; private set; }

        public string Message { get; private set; }

        public bool IsSuccess
        {
            get { return (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304; }
        }

        public string DataAsText
        {
            get
            {
                if (dataAsText == null)
                    dataAsText = Encoding.UTF8.GetString(data);
                return dataAsText;
            }
        }
    }
}
