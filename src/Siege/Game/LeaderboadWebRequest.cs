/*
 * Fetches leaderboard rows from the server and hands them to LeaderboardUI, optionally to a
 * caller's callback first. Send either posts the player's friend IDs or builds a GET path from the
 * view, the filter and a location code. The shared handler parses the reply as a JSON array and
 * routes it by the stored view. LastSeasonLeaderboadWebRequest does the same for last season's
 * fixed endpoint.
 */
using System;
using BestHTTP;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class LeaderboadWebRequest : WebAPIRequest
    {
		/// <summary>
		/// The view and callback are stored by Send, and the response handler reads them to route
		/// the data.
		/// </summary>
		LeaderboardView lbView;
		LeaderboardFilter lbFilter;
		Action<JArray, LeaderboardView> callback = null;

        public LeaderboadWebRequest()
        {

        }

		public void Send(LeaderboardView view, LeaderboardFilter filter, Player p, Action<JArray, LeaderboardView> callback = null)
        {
			lbView = view;
			lbFilter = filter;
			this.callback = callback;

			// The Friends view ignores the filter and player and takes the POST path in
			// SendFriendLB.
			if (view == LeaderboardView.Friends)
			{
				SendFriendLB();
			}
			else
			{
				
				// View and filter go in as their integer enum values, and the trailing segment is
				// filled by the switch below.
				string uri = string.Format(serverPaths.APIUrl + "leaderboards/{0}/{1}/", (int)lbView, (int)lbFilter);
				switch (filter)
				{
					case LeaderboardFilter.Country:
						// A missing or empty code becomes the literal "null" segment, so the path
						// always has all three parts.
						if (string.IsNullOrEmpty(p.Info.CountryCode)) uri += "null";
						else uri += p.Info.CountryCode;
						break;

					case LeaderboardFilter.Regional:
						if (string.IsNullOrEmpty(p.Info.ContinentCode)) uri += "null";
						else uri += p.Info.ContinentCode;
						break;

					default:
						uri += "null";
						break;
				}

				request = CreateNewRequest(uri, HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);
				SendRequest();
			}
		}

		public void SendFriendLB()
		{
			request = CreateNewRequest(string.Format(serverPaths.APIUrl + "leaderboards/friends/{0}", GameMaster.instance.pmc.sessionToken), HTTPMethods.Post, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);
			// The friend ID list is sent as a JSON array in the "friends" form field, and the
			// session token goes in the path.
			AddPostData(request, "friends", JsonConvert.SerializeObject(SocialManager.instance.GetFriendIDs()));
			SendRequest();   
		}

        void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
			// An empty body returns early, so neither the callback nor the UI hears about the
			// request.
			if (string.IsNullOrEmpty(resp.DataAsText))
				return;
			
			JArray lbData = JArray.Parse(resp.DataAsText);

			if (callback != null)
			{
				// The caller's callback runs before the UI gets the same array and view.
				callback(lbData, lbView);
			}

			if (lbView == LeaderboardView.Friends)
			{
				LeaderboardUI.instance.GotFriendLeaderboardData(lbData, lbView);
			}
            else
            {
				LeaderboardUI.instance.GotLeaderboardData(lbData, lbView);
			}

        }
    }

	/// <summary>
	/// Loads last season's leaderboard from a fixed path with no parameters. It passes the parsed
	/// array only to LeaderboardUI and ignores empty replies.
	/// </summary>
	public class LastSeasonLeaderboadWebRequest : WebAPIRequest
	{
		public LastSeasonLeaderboadWebRequest()
		{

		}

		public void Send()
		{

			string uri = string.Format(serverPaths.APIUrl + "leaderboards/lastseason");

			request = CreateNewRequest(uri, HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);
			SendRequest();

		}

		void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			if (string.IsNullOrEmpty(resp.DataAsText))
				return;

			JArray lbData = JArray.Parse(resp.DataAsText);

			LeaderboardUI.instance.GotLastSeasonData(lbData);

		}
	}

}
