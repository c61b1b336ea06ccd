using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dalvodor.Siege.Game.ui
{
    /// <summary>
    /// The emoji an EmojiText can draw: each text element with its sprite.
    /// </summary>
    [Serializable]
    public class EmojiConfig
    {
        public List<string> emoji = new List<string>();
        public List<Sprite> sprites = new List<Sprite>();

        public Sprite GetSprite(string textElement)
        {
            int index = emoji.IndexOf(textElement);
            return index >= 0 && index < sprites.Count ? sprites[index] : null;
        }
    }
}
