// Stand-in for BestHTTP: real HTTP through System.Net.Http; the callback runs on the engine stand-in's frame loop.
namespace BestHTTP
{
    public enum HTTPMethods : byte
    {
        Get,
        Post
    }
}
