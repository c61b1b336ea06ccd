using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Monetization;

namespace Dalvodor.Siege.Game
{
/// <summary>
/// Single persistent instance that shows a rewarded video and calls queued callbacks once the ad
/// has been shown.
/// </summary>
public class AdsManager : MonoBehaviour
{
	/// <summary>
	/// only has 1 instance
	/// </summary>
	public static AdsManager instance;

	/// <summary>
	/// Whether ads are shown in test mode
	/// </summary>
	private bool testMode;

	/// <summary>
	/// The game id for our android app
	/// </summary>
	private string gameId = "GAME_ID_PLACEHOLDER";
	/// <summary>
	/// The placement id's to show the ad at
	/// </summary>
	private string placementId = "rewardedVideo";
	/// <summary>
	/// A default callBack
	/// </summary>
	private Action callBack = () => { };

	/// <summary>
	/// keeps the ads manager alive
	/// </summary>
	void Awake()
	{
		// A second copy destroys itself so that only the first instance survives scene loads.
		if (instance != null)
		{
			Destroy(gameObject);
			return;
		}

		DontDestroyOnLoad(this);

		instance = this;
	}

	/// <summary>
	/// starts the monetization feature
	/// </summary>
	void Start()
	{
		// Initialize the Monetization service if it is supported on
		// the running platform.
		if (Monetization.isSupported)
		{
			Monetization.Initialize(gameId, testMode);
		}
	}

	/// <summary>
	/// Shows an ad with the registered placementId
	/// </summary>
	public void ShowAd(Action adFinishedCallback)
	{
		// Register the function to be called when an ad finishes playing
		// To reward a player, do so from this function
		callBack += adFinishedCallback;
		// Wait for the ad to load
		StartCoroutine(WaitForAd());
	}

	/// <summary>
	/// Polls every frame until the placement is ready. No timeout is applied, so the coroutine can
	/// wait indefinitely.
	/// </summary>
	IEnumerator WaitForAd()
	{
		// Wait until the Monetization Service is initialized and the
		// requested placement is ready to show.
		while (!Monetization.IsReady(placementId))
		{
			yield return null;
		}

		ShowAdPlacementContent ad = null;
		ad = Monetization.GetPlacementContent(placementId) as ShowAdPlacementContent;

		if (ad != null)
		{
			ad.Show(AdFinished);
		}
        else
        {
			// If the content is not a show-ad placement, the callbacks are still invoked so the
			// caller is not left waiting.
			InvokeCallback();
        }
	}

	/// <summary>
	/// Called when the ad is done playing
	/// </summary>
	/// <param name="result"></param>
	void AdFinished(ShowResult result)
	{
		// Check the result property of the ShowAdPlacementContent to determine how to
		// reward the player.

		if (result == ShowResult.Finished || result == ShowResult.Failed)
		{
			// Failed is rewarded like Finished. Only a skipped ad drops the queued callbacks.
			InvokeCallback();
		}
		else
		{
			Debug.LogWarning("The player skipped the video - DO NOT REWARD!");

			//clears the callBack functions.
			callBack = () => { };
		}
	}

	/// <summary>
	/// Invokes the callback
	/// </summary>
	void InvokeCallback()
    {
		// Every callback queued by earlier ShowAd calls runs together here, then the queue is
		// reset.
		callBack.Invoke();
		// Clears the callback list
		callBack = () => { };
	}
}
}
