namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// How a web request reacts to a timeout or a failed response (see WebAPIRequest.HandleResponse).
    /// </summary>
    public enum WebRequestErrorHandling
    {
        None,
        TimeoutRetry,
        TimeoutRetryErrorRetry,
        TimeoutRetryErrorRestart,
        ErrorRestart,
        ClanChatRetry
    }
}
