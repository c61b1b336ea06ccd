/*
 * Splits the text into text elements (grapheme clusters), so an emoji made of several code points
 * is matched as one config entry. Each time text is set, the images from the last build are
 * destroyed and new ones are made. A matched emoji leaves one space in the label's text, and every
 * other element is copied as is. The component's own config is used first, then the
 * SpriteManager's shared one; with neither, the text is shown plain.
 */
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game.ui
{
    /// <summary>
    /// A label that shows text with its emoji drawn as sprites: the plain characters go to the
    /// label and each emoji found in the config gets an image from the pool.
    /// </summary>
    public class EmojiText : MonoBehaviour
    {
        public TextMeshProUGUI label;
        public Image emojiPrefab;
        public EmojiConfig config;

        private string _text = string.Empty;
        private readonly List<Image> emojiMesh = new List<Image>();

        public string text
        {
            get { return _text; }
            set
            {
                // Null becomes an empty string, so Rebuild always has a string to split.
                _text = value ?? string.Empty;
                Rebuild();
            }
        }

        public void ClearEmojiMesh()
        {
            foreach (Image image in emojiMesh)
            {
                if (image != null)
                {
                    Destroy(image.gameObject);
                }
            }
            emojiMesh.Clear();
        }

        void Rebuild()
        {
            ClearEmojiMesh();
            EmojiConfig emoji = config;
            if (emoji == null && SpriteManager.instance != null)
            {
                emoji = SpriteManager.instance.emojiConfig;
            }

            string plain = string.Empty;
            TextElementEnumerator elements = StringInfo.GetTextElementEnumerator(_text);
            while (elements.MoveNext())
            {
                string element = elements.GetTextElement();
                Sprite sprite = emoji != null ? emoji.GetSprite(element) : null;
                // Without a prefab, a matched emoji keeps its characters in the label.
                if (sprite != null && emojiPrefab != null)
                {
                    Image image = Instantiate(emojiPrefab, transform);
                    image.sprite = sprite;
                    emojiMesh.Add(image);
                    plain += " ";
                }
                else
                {
                    plain += element;
                }
            }

            if (label != null)
            {
                label.text = plain;
            }
        }
    }
}
