using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Siege.Tests.Web
{
    /// <summary>
    /// The client against the server stand-in on a copy of data/ in a folder of its own, with the
    /// rules of one of its files changed.
    /// </summary>
    public abstract class ChangedRulesGame : IDisposable
    {
        readonly string rules = Directory.CreateTempSubdirectory("siege-rules").FullName;
        public readonly OnlineGame Game;

        protected ChangedRulesGame(string fileName, Action<JObject> change)
        {
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(StartedGame.Data(fileName))))
            {
                File.Copy(file, Path.Combine(rules, Path.GetFileName(file)));
            }
            string path = Path.Combine(rules, fileName);
            JObject changed = JObject.Parse(File.ReadAllText(path));
            change(changed);
            File.WriteAllText(path, changed.ToString());
            Game = new OnlineGame(false, rules);
        }

        public void Dispose()
        {
            Game.Dispose();
            Directory.Delete(rules, true);
        }
    }
}
