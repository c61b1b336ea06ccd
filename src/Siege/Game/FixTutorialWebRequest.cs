using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Asks the server to put the player's tutorial state right (Tutorial.None skips the
    /// tutorial). The tutorial fight starts only if the repaired state passes the check, so a
    /// state the server cannot repair does not loop.
    /// </summary>
    public class FixTutorialWebRequest : QueuedWebAPIRequest
    {
        private Tutorial fixedTutorial;

        public FixTutorialWebRequest()
        {
        }

        public void Send(Tutorial tutorial, int step)
        {
            fixedTutorial = tutorial;
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            request = CreateNewRequest(
                    string.Format(
                        serverPaths.APIUrl + "player/{0}/fixtutorial/{1}/{2}",
                        GameMaster.instance.pmc.sessionToken, (int)tutorial, step),
                    HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            TutorialUpdatePayload payload = JsonConvert.DeserializeObject<TutorialUpdatePayload>(resp.DataAsText);
            if (payload == null || payload.Player == null)
            {
                return;
            }
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            pmc.RefreshRemotePlayer(payload.Player);

            TutorialUI tutorialUI = TutorialUI.instance;
            if (tutorialUI == null || fixedTutorial == Tutorial.None)
            {
                return;
            }
            tutorialUI.RegisterPlayerModelCoordinator(pmc);
            if (new B17TutorialProvider().TutorialStateIsValid(GameMaster.instance.MetaRuleset, pmc.player, pmc.player.currentActiveTutorial, 0, GameMaster.instance.ClientTimeUTC()))
            {
                tutorialUI.CheckForTutorialFight();
            }
        }
    }
}
