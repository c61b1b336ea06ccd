using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A chest picture: closed and open images that can be greyed out, and that the rules may
    /// replace with downloaded art.
    /// </summary>
    public class ChestUI : MonoBehaviour
    {
        public Image closedImage;
        public Image openImage;
        public Image[] otherImages;
        public Material grayscaleMaterial;

        public bool isGray { get; private set; }

        public void SetGrayscale(bool gray)
        {
            isGray = gray;
            Material material = gray ? grayscaleMaterial : null;
            if (closedImage != null)
            {
                closedImage.material = material;
            }
            if (openImage != null)
            {
                openImage.material = material;
            }
            if (otherImages != null)
            {
                foreach (Image image in otherImages)
                {
                    image.material = material;
                }
            }
        }

        /// <summary>
        /// Uses the chest's override art when GameMaster has already cached it.
        /// </summary>
        public void CheckForChestOverride(ChestContentsRarityRule rule)
        {
            SetOverride(closedImage, rule.CloseImageOverrideUrl);
            SetOverride(openImage, rule.OpenImageOverrideUrl);
        }

        void SetOverride(Image image, string url)
        {
            if (image == null || string.IsNullOrEmpty(url))
            {
                return;
            }
            Texture2D texture = WebAPIRequest.LoadImageFromCache(url, WebAPIRequest.CHEST_OVERRIDES_FOLDER);
            if (texture != null)
            {
                image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
        }
    }
}
