/*
 * Login progress: not logged in, logging in, logged in.
 */
namespace Dalvodor.Siege.Game
{
    public enum LoginState
    {
        NotLoggedIn,
        LoggingIn,
        LoggedIn
    }
}
