using System;
using I2.Loc;
using Newtonsoft.Json.Linq;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Picks the current language out of a message sent as a JSON object keyed by language code
    /// ({"en": "...", "fr": "..."}); English, then the first entry, when the language is missing.
    /// Any other text is returned as it is.
    /// </summary>
    public static class ExtractLocalizedMessage
    {
        public static string Extract(string message)
        {
            if (string.IsNullOrEmpty(message) || !message.TrimStart().StartsWith("{"))
            {
                return message;
            }

            JObject languages;
            try
            {
                languages = JObject.Parse(message);
            }
            catch (Exception)
            {
                return message;
            }

            string code = LocalizationManager.CurrentLanguageCode;
            JToken text;
            if (!string.IsNullOrEmpty(code) && languages.TryGetValue(code, out text))
            {
                return text.ToString();
            }
            if (languages.TryGetValue("en", out text))
            {
                return text.ToString();
            }
            foreach (var pair in languages)
            {
                return pair.Value.ToString();
            }
            return string.Empty;
        }
    }
}
