/*
 * Shows a popup where the player picks between the character on the current login and another
 * character described by an AssociateSocialIDPayload for a platform. Show fills two side-by-side
 * slots indexed by ThisCharacter and OtherCharacter and hides the confirm button; picking a slot
 * records currentChoice and reveals it. ConfirmButtonClick passes the stored platform string to
 * SocialManager, either moving the social ID to the current player or associating the device with
 * the other character, and then closes.
 */
using I2.Loc;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.Game.ui;
using UnityEngine;
using UnityEngine.UI;

public class AssociateDeviceUI : MonoBehaviour
{
    /// <summary>
    /// Indices used by every per-character UI array and by BGColors, so each of those arrays needs
    /// at least two elements.
    /// </summary>
    private const int ThisCharacter     = 0;
    private const int OtherCharacter    = 1;
    private const int ChosenColor       = 0;
    private const int NotChosenColor    = 1;
    [SerializeField] public TextMeshProUGUI DescriptionText;
    [SerializeField] public Color[]         BGColors;
    public static AssociateDeviceUI instance;
    public PopupHandler disabler;
    public EmojiText[] Name;
    public TextMeshProUGUI[] TierLabel;
    public TextMeshProUGUI[] LevelText;
    public GameObject[] SelectButton;
    public Image[] Arrow;
    public Image[] CharBackground;
    public TextMeshProUGUI ChooseText;
    public GameObject ConfirmButton;
    /// <summary>
    /// Stays -1 until a slot is picked; ConfirmButtonClick with -1 matches no case and only closes.
    /// </summary>
    private int currentChoice = -1;
    private string platformString;

    /// <summary>
    /// Exposes the live popup through the static instance and starts it hidden.
    /// </summary>
    private void Awake()
    {
        instance = this;
        disabler.Hide();
    }
    
    public void Show(AssociateSocialIDPayload payload, string platform)
    {
        platformString = platform;
        var currentPlayer = GameMaster.instance.pmc.player;
        var currentTierText = string.Format(ScriptLocalization.Get("TierNumber"), currentPlayer.CappedDisplayTier());
        // Tiers from 9 upward use prestige names, e.g. Tier 11 reads the key PrestigeTier_2.
        if (currentPlayer.PlayerProgress.Tier >= 9)
        {
            currentTierText = ScriptLocalization.Get($"PrestigeTier_{currentPlayer.PlayerProgress.Tier - 9}");
        }

        var otherTierText = string.Format(ScriptLocalization.Get("TierNumber"), payload.OtherPlayerTier);
        // The payload tier is lowered by one before the same check, so OtherPlayerTier 12 gives 11
        // and reads PrestigeTier_2; below that, the raw payload value fills the TierNumber format.
        if (payload.OtherPlayerTier - 1 >= 9)
        {
            otherTierText = ScriptLocalization.Get($"PrestigeTier_{payload.OtherPlayerTier - 1 - 9}");
        }
        
        Name[ThisCharacter].text = currentPlayer.DisplayName;
        TierLabel[ThisCharacter].text = currentTierText;
        LevelText[ThisCharacter].text = currentPlayer.DisplayLevel().ToString();
        Name[OtherCharacter].text = payload.OtherPlayerName;
        TierLabel[OtherCharacter].text = otherTierText;
        LevelText[OtherCharacter].text = payload.OtherPlayerLevel.ToString();
        
        SelectButton[ThisCharacter].SetActive(true);
        SelectButton[OtherCharacter].SetActive(true);
        Arrow[ThisCharacter].gameObject.SetActive(false);
        Arrow[OtherCharacter].gameObject.SetActive(false);
        CharBackground[ThisCharacter].color = BGColors[NotChosenColor];
        CharBackground[OtherCharacter].color = BGColors[NotChosenColor];
        // The description key is built from the platform string, so each platform needs its own
        // ChooseCharacter localization entry.
        DescriptionText.text = ScriptLocalization.Get($"ChooseCharacter{platform}");
        ChooseText.gameObject.SetActive(true);
        ConfirmButton.SetActive(false);
        
        disabler.Show();
    }
    
    /// <summary>
    /// Selecting a slot hides its select button, shows its arrow, recolors both backgrounds and
    /// swaps the choose prompt for the confirm button; OtherCharButtonClick mirrors this for the
    /// other slot.
    /// </summary>
    public void CurrentCharButtonClick()
    {
        currentChoice                           = ThisCharacter;
        SelectButton[ThisCharacter].SetActive(false);
        Arrow[ThisCharacter].gameObject.SetActive(true);
        SelectButton[OtherCharacter].SetActive(true);
        Arrow[OtherCharacter].gameObject.SetActive(false);
        CharBackground[ThisCharacter].color     = BGColors[NotChosenColor];
        CharBackground[OtherCharacter].color    = BGColors[ChosenColor];
        Arrow[ThisCharacter].color              = BGColors[NotChosenColor];
        ChooseText.gameObject.SetActive(false);
        ConfirmButton.SetActive(true);
    }
    
    public void OtherCharButtonClick()
    {
        currentChoice                        = OtherCharacter;
        SelectButton[OtherCharacter].SetActive(false);
        Arrow[OtherCharacter].gameObject.SetActive(true);
        SelectButton[ThisCharacter].SetActive(true);
        Arrow[ThisCharacter].gameObject.SetActive(false);
        CharBackground[ThisCharacter].color  = BGColors[ChosenColor];
        CharBackground[OtherCharacter].color = BGColors[NotChosenColor];
        Arrow[OtherCharacter].color          = BGColors[NotChosenColor];
        ChooseText.gameObject.SetActive(false);
        ConfirmButton.SetActive(true);
    }

    public void ConfirmButtonClick()
    {
        // move platform id to current login
        switch (currentChoice)
        {
            case ThisCharacter:
                SocialManager.instance.MoveSocialIDToPlayer(platformString);
                break;
            case OtherCharacter:
                SocialManager.instance.AssociateDeviceUsingSocialID(platformString);
                break;
        }
        
        Close();
    }

    /// <summary>
    /// Backing out counts as keeping the current character: it confirms ThisCharacter, which moves
    /// the platform ID to the current player.
    /// </summary>
    public void BackButton()
    {
        currentChoice = ThisCharacter;
        ConfirmButtonClick();
        Close();
    }

    public void Close()
    {
        disabler.Hide();
    }
    
}
