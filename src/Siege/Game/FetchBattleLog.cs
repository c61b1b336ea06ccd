using System;
using BestHTTP;
using I2.Loc;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Downloads the full log of a finished battle for a replay.
    /// </summary>
    public class FetchBattleLog : WebAPIRequest
    {
        private Action<BattleLog> finishAction;

        public FetchBattleLog() : base()
        {
        }

        public void Send(string matchGUID, Action<BattleLog> finish)
        {
            finishAction = finish;
            errorBehavior = WebRequestErrorHandling.TimeoutRetry;
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "getbattlelog/{0}", matchGUID),
                HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            SendRequest();
        }

        /// <summary>
        /// As in GetBattleHeaderWebRequest, a missing log shows a floating message and the caller
        /// is not called back.
        /// </summary>
        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            if (resp.IsSuccess && !String.IsNullOrEmpty(resp.DataAsText))
            {
                BattleLog battleLog = JsonConvert.DeserializeObject<BattleLog>(resp.DataAsText);
                if (battleLog != null)
                {
                    finishAction(battleLog);
                    return;
                }
            }
            if (GameMaster.instance.pmc != null && GameMaster.instance.pmc.mainMenu != null)
            {
                GameMaster.instance.pmc.mainMenu.ShowFloatingText(ScriptLocalization.Get("ReplayUnavailable"), Color.white);
            }
        }
    }
}
