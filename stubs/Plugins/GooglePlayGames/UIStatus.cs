// Stand-in for Google Play Games (GooglePlayGames): signs in as one local account with no friends; achievements are kept locally and no UI is shown.
namespace GooglePlayGames.BasicApi
{
    public enum UIStatus
    {
        Valid = 1,
        NotAuthorized = -3,
        UserClosedUI = -6
    }
}
