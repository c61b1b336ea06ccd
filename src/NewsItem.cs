/*
 * Fills one news entry in a UI list with a headline, a date, body text, up to two action buttons,
 * reward counters, an optional chest and a clan or profile button. Setup first hides every
 * optional piece, then shows only those whose inputs are set. An image, from an explicit asset URL
 * or from a YouTube thumbnail built from a watch link, is loaded by FillImage through a news image
 * cache and sized to the parent list's width. OnEnable restarts that load when Setup ran while the
 * object was inactive. The clan or profile button sends a web request and passes the reply to the
 * main menu.
 */
using System;
using System.Collections;
using System.Globalization;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NewsItem : MonoBehaviour
{
	public Text HeadLine;
	public Text News;
	public Text Date;
	public Image ImageDisabler;
	public GameObject youtubeImage;
	public GameObject ButtonDisabler;
	public GameObject Button2Disabler;
	public Button ImageButton;
	public GameObject ClanInfoButtonDisabler;
	public Text Button;
	public Text Button2;


	public ChestUI chestRewardChestUI;
	public TextMeshProUGUI xpRewardText;
	public TextMeshProUGUI goldRewardText;
	public TextMeshProUGUI runeRewardText;
	public TextMeshProUGUI gemRewardText;
	public TextMeshProUGUI dustRewardText;

	/// <summary>
	/// Set by Setup only when the matching button text is non-empty, so without new text they keep
	/// whatever an earlier Setup call stored.
	/// </summary>
	private Action ButtonAction;
	private Action Button2Action;

	private string clanId;
	private string senderId;
	/// <summary>
	/// Set only when a YouTube link arrives without an image URL; OnEnable reads it to rebuild the
	/// thumbnail URL.
	/// </summary>
	private string videoLink;
	/// <summary>
	/// Kept so OnEnable can start the download if the object was inactive when Setup ran.
	/// </summary>
	private string imgURL;

	public void Setup(DateTime date, string headline, string news, string buttonDoTxt = null, string buttonText = null,
		Action buttonDo = null, string button2Text = null, Action button2Do = null, int xpReward = 0, int goldReward = 0,
		int gemReward = 0, int dustReward = 0, int runeReward = 0, string clanId = "", int chestId = 0, int prestigeTier = 0, string senderId = "", string imageURL = null)
	{
		// DateTime.MinValue means no date and clears the label; any other value uses the current
		// culture's short date pattern.
		Date.text = date == DateTime.MinValue ? string.Empty : date.ToString("d", CultureInfo.CurrentCulture);
		HeadLine.text = headline;
		News.text = news;
		imgURL = imageURL;
		this.clanId = clanId;
		this.senderId = senderId;

		// Every optional element is hidden first, so a reused item shows nothing left over from an
		// earlier Setup call.
		ButtonDisabler.SetActive(false);
		Button2Disabler.SetActive(false);
		ImageButton.interactable = false;

		xpRewardText.transform.parent.gameObject.SetActive(false);
		goldRewardText.transform.parent.gameObject.SetActive(false);
		gemRewardText.transform.parent.gameObject.SetActive(false);
		dustRewardText.transform.parent.gameObject.SetActive(false);
		runeRewardText.transform.parent.gameObject.SetActive(false);
		
		chestRewardChestUI.transform.parent.parent.gameObject.SetActive(false);
		
		// The primary button appears only with non-empty text, and only then is the image
		// clickable.
		if (!string.IsNullOrEmpty(buttonText))
		{
			ButtonDisabler.SetActive(true);
			Button.text = buttonText;
			ButtonAction = buttonDo;
			ImageButton.interactable = true;
		}
		if (!string.IsNullOrEmpty(button2Text))
		{
			Button2Disabler.SetActive(true);
			Button2.text = button2Text;
			Button2Action = button2Do;
		}
		// Each counter shows only for a nonzero amount, negatives included; "N0" adds group
		// separators and drops decimals, so 12500 becomes 12,500 under en-US.
		if (xpReward != 0)
		{
			xpRewardText.text = xpReward.ToString("N0");
			xpRewardText.transform.parent.gameObject.SetActive(true);
		}
		if (goldReward != 0)
		{
			goldRewardText.text = goldReward.ToString("N0");
			goldRewardText.transform.parent.gameObject.SetActive(true);
		}
		if (gemReward != 0)
		{
			gemRewardText.text = gemReward.ToString("N0");
			gemRewardText.transform.parent.gameObject.SetActive(true);
		}
		if (dustReward != 0)
		{
			dustRewardText.text = dustReward.ToString("N0");
			dustRewardText.transform.parent.gameObject.SetActive(true);
		}
		if (runeReward != 0)
		{
			runeRewardText.text = runeReward.ToString("N0");
			runeRewardText.transform.parent.gameObject.SetActive(true);
		}
		if (chestId != 0)
		{
			chestRewardChestUI.transform.parent.parent.gameObject.SetActive(true);
			// ReplaceChestUI returns the component to use from now on, so the field is reassigned
			// and later calls reach the returned instance.
			chestRewardChestUI = SpriteManager.instance.ReplaceChestUI(chestId, prestigeTier, chestRewardChestUI);
		}

		// Shown when either id is present; DoClanInfoButton uses the clan id first.
		ClanInfoButtonDisabler.SetActive(!string.IsNullOrEmpty(clanId) || !string.IsNullOrEmpty(senderId));

		// The image stays hidden until FillImage has a texture.
		ImageDisabler.gameObject.SetActive(false);
		
		// An explicit image URL takes precedence over a video link. The cache name is a slash plus
		// the URL after a fixed container prefix; Substring cuts by that prefix's length without
		// checking it.
		if (!string.IsNullOrEmpty(imgURL))
		{
			ImageDisabler.sprite = null;
			// Unity cannot start a coroutine on an inactive object, so in that case the load is
			// left to OnEnable.
			if(gameObject.activeInHierarchy)
				StartCoroutine(FillImage(imgURL, '/' + imgURL.Substring("https://assets.example/newsimages-container/".Length), false));
		}
		else if (!string.IsNullOrEmpty(buttonDoTxt) && buttonDoTxt.Contains("youtube.com"))
		{
			videoLink = buttonDoTxt;
			ImageDisabler.sprite = null;
			if(gameObject.activeInHierarchy)
			{
				// The video id is whatever follows the watch URL prefix: a link ending in
				// ?v=abc123 gives the thumbnail path vi/abc123/maxresdefault.jpg and the cache
				// name /abc123.jpg.
				string url = $"http://img.youtube.com/vi/{videoLink.Substring("https://www.youtube.com/watch?v=".Length)}/maxresdefault.jpg";
			
				StartCoroutine(FillImage(url, $"/{videoLink.Substring("https://www.youtube.com/watch?v=".Length)}.jpg"));
			}
				
		}
	}

	/// <summary>
	/// Restarts a load that Setup skipped on an inactive object or that disabling the object
	/// stopped; a non-null sprite means the image is already loaded.
	/// </summary>
	private void OnEnable()
	{
		if (ImageDisabler.sprite == null && !string.IsNullOrEmpty(imgURL))
			StartCoroutine(FillImage(imgURL, '/' + imgURL.Substring("https://assets.example/newsimages-container/".Length), false));
		else if (ImageDisabler.sprite == null && !string.IsNullOrEmpty(videoLink) && videoLink.Contains("youtube.com"))
		{
			string url = $"http://img.youtube.com/vi/{videoLink.Substring("https://www.youtube.com/watch?v=".Length)}/maxresdefault.jpg";
		
			StartCoroutine(FillImage(url, $"/{videoLink.Substring("https://www.youtube.com/watch?v=".Length)}.jpg"));
		}
	}

	/// <summary>
	/// Clears old news cache records, looks up imageName and downloads and caches it on a miss,
	/// then clears oversized records. On a failed download tex stays null and the image stays
	/// hidden.
	/// </summary>
	private IEnumerator FillImage(string imageURL, string imageName, bool isYoutube = true)
	{
		WebAPIRequest.ClearOldImageRecords("news");
		
		Texture2D tex = WebAPIRequest.LoadImageFromCache(imageName, "news");

		if (tex == null)
		{
			WWW www = new WWW(imageURL);

			yield return www;

			if (string.IsNullOrEmpty(www.error) && www.texture != null)
			{
				WebAPIRequest.SaveImageToCache(imageName, www.bytes, "news");
				tex = WebAPIRequest.LoadImageFromCache(imageName, "news");
			}
		}

		WebAPIRequest.ClearOversizedImageRecords("news");
		

		if (tex != null)
		{
			Sprite s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
			ImageDisabler.sprite = s;
			LayoutElement layoutElement = ImageDisabler.GetComponent<LayoutElement>();
			RectTransform dateTransform = transform.parent.GetComponent<RectTransform>();
			
			VerticalLayoutGroup verticalLayoutGroup = dateTransform.GetComponent<VerticalLayoutGroup>();

			// Usable width is the parent's rect width minus its VerticalLayoutGroup's left and
			// right padding.
			float width = dateTransform.rect.width - verticalLayoutGroup.padding.left - verticalLayoutGroup.padding.right;
			// Keeps the texture's aspect ratio: a 1280x720 image in a 600-wide column gets 600 *
			// 720 / 1280 = 337.5. The float cast avoids integer division, which would give 0.
			layoutElement.preferredHeight = width * (tex.height / (float)tex.width);

			ImageDisabler.gameObject.SetActive(true);
			// isYoutube defaults to true, so only thumbnails from video links show the YouTube
			// overlay.
			youtubeImage.SetActive(isYoutube);
		}
	}

	public void DoButton()
	{
		ButtonAction();
	}

	public void DoButton2()
	{
		Button2Action();
	}

	/// <summary>
	/// Does nothing if the main menu chain is missing. With a clan id it requests the clan info and
	/// scrolls to the clan page at once without waiting for the reply. Otherwise it requests the
	/// sender's public profile and hands the reply to OpenProfile.
	/// </summary>
	public void DoClanInfoButton()
	{
		if (GameMaster.instance != null && GameMaster.instance.pmc != null && GameMaster.instance.pmc.mainMenu != null)
		{
			if (!string.IsNullOrEmpty(clanId))
			{
				new ClanInfoWebRequest().Send(clanId, clanInfoPayload =>
				{
					GameMaster.instance.pmc.mainMenu.clanScreen.ShowClanInfo(clanInfoPayload);
				}, 0);
				GameMaster.instance.pmc.mainMenu.ScrollToClanPage();
			}
			else if (!string.IsNullOrEmpty(senderId))
			{
				new PublicProfileWebRequest().Send(senderId, OpenProfile);
			}
		}
		
	}

	/// <summary>
	/// Reply callback for the profile request; it rechecks the menu chain because the menu may be
	/// gone by the time the reply arrives.
	/// </summary>
	public void OpenProfile(PlayerProfile profile)
	{
		if (GameMaster.instance != null && GameMaster.instance.pmc != null && GameMaster.instance.pmc.mainMenu != null)
		{
			GameMaster.instance.pmc.mainMenu.playerProfileUI.Show(profile);
		}
	}
}
