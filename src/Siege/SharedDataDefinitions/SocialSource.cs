/*
 * Names two social platforms; Facebook, the first, is the default value.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum SocialSource
    {
        Facebook,
        GooglePlay
    }
}
