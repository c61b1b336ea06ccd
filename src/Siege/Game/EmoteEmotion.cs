namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The emotes by index, as sent in PlayEmote actions.
    /// </summary>
    public enum EmoteEmotion
    {
        Angry,
        Cool,
        Cry,
        Grin,
        Laugh,
        Meh,
        Shocked,
        Sleeping,
        ThumbsUp,
        Tongue,
        Wink
    }
}
