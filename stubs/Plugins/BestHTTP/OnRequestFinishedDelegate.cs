// Stand-in for BestHTTP: real HTTP through System.Net.Http; the callback runs on the engine stand-in's frame loop.
namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);
}
