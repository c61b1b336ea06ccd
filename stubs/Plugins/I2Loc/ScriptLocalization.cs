// Stand-in for I2 Localization (I2.Loc): holds no translations, so every term gives "" and the callers fall back.
namespace I2.Loc
{
    public static class ScriptLocalization
    {
        public static string Get(string Term)
        {
            return string.Empty;
        }
    }
}
