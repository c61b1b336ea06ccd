/*
 * Serializable record that pairs a social source, id and display name with the in-game name and a
 * profile picture sprite.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using System;

namespace Dalvodor.Siege.Game
{
    [Serializable]
    public class SocialUserProfile
    {
        public SocialSource source;
        public string socialId;
        public string socialName;
        public string gameName;
        public Sprite profilePic;
    }
}
