/*
 * Drives the advanced-options row of a virtualized clan browser list. SetupItemData binds the row
 * to a BrowseClansUI that holds all filter state, registers the row back on it, and sizes the
 * entry by its collapsed flag. The refresh methods copy that shared state into labels and input
 * fields, while the button and input handlers forward to BrowseClansUI. Text is refreshed again
 * one frame after setup and after each enable, so values show correctly when a recycled row
 * reappears.
 */
using System.Collections;
using System.Globalization;
using I2.Loc;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Siege.Game;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// List item data that carries the BrowseClansUI owning the filters, handed to the row in
/// SetupItemData.
/// </summary>
public class AdvancedOptionsEntry : VirtualEntryData
{
    public BrowseClansUI BrowseClansUi;
}

public class AdvancedOptionsUI : VirtualListEntry
{
    public GameObject expandedOptionsDisplay;
    public Text minMembersLabel;
    public Text maxMembersLabel;
    public InputField minMembersInput;
    public InputField maxMembersInput;
    public Text minScoreLabel;
    public Text maxScoreLabel;
    public InputField minScoreInput;
    public InputField maxScoreInput;
    public TextMeshProUGUI showHideLabel;
    public TextMeshProUGUI canJoinLabel;
    public TextMeshProUGUI locationText;
    public TextMeshProUGUI sortLabel;
    public BrowseClansUI browseClansUI { get; set; }
    
    /// <summary>
    /// Entry heights for the virtual list layout; which one applies follows
    /// BrowseClansUI.optionsCollapsed.
    /// </summary>
    public float collapsedHeight;
    public float expandedHeight;
    
    public override void SetupItemData(VirtualEntryData data)
    {
        base.SetupItemData(data);

        // The cast yields null for any other data type, and the next line then throws, so this row
        // must only be given AdvancedOptionsEntry data.
        var optionsData = data as AdvancedOptionsEntry;
        browseClansUI                            = optionsData.BrowseClansUi;
        // Registering this row lets BrowseClansUI reach the visible container; when a recycled row
        // is set up again, the newest row replaces the earlier one.
        browseClansUI.advancedOptionsContainer   = this;
        // Height is set before refreshing so the list lays the entry out at the collapsed or
        // expanded size.
        data.EntryHeight                         = browseClansUI.optionsCollapsed ? collapsedHeight : expandedHeight;
        
        RefreshUI();
        
        // Unity cannot start a coroutine on an inactive object, so the one-frame follow-up refresh
        // is only scheduled while the row is active.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(DelayedUpdate());
        }
    }
    /// <summary>
    /// Runs on every activation; the text refresh waits one frame and does nothing until
    /// SetupItemData has assigned browseClansUI.
    /// </summary>
    private void OnEnable()
    {
        StartCoroutine(TextDelayedUpdate());
    }

    IEnumerator TextDelayedUpdate()
    {
        yield return null;
        RefreshTextComponents();
    }
    
    IEnumerator DelayedUpdate()
    {
        yield return null;
        RefreshUI();
    }

    private void RefreshUI()
    {
        RefreshTextComponents();
        expandedOptionsDisplay.gameObject.SetActive(!browseClansUI.optionsCollapsed);
    }

    /// <summary>
    /// Localization keys are built from enum integer values, so sortOrder 2 reads the key
    /// SortOrder2 and recruitmentSearch 1 reads RecruitmentSearch1.
    /// </summary>
    private void RefreshTextComponents()
    {
        if (browseClansUI == null) { return; }
        showHideLabel.text = ScriptLocalization.Get(browseClansUI.optionsCollapsed ? "More" : "Less");
        sortLabel.text = ScriptLocalization.Get($"SortOrder{(int)browseClansUI.sortOrder}");
        minMembersLabel.text = browseClansUI.minMembers.ToString();
        minMembersInput.text = browseClansUI.minMembers.ToString();
        minMembersInput.GetComponent<InputField>().text = minMembersInput.text;
        maxMembersLabel.text = browseClansUI.maxMembers.ToString();
        maxMembersInput.text = browseClansUI.maxMembers.ToString();
        maxMembersInput.GetComponent<InputField>().text = maxMembersInput.text;

        // A threshold of int.MaxValue is shown as more than the previous threshold, e.g. entries
        // 50000 then int.MaxValue display as >50,000 where the culture groups with commas, since
        // N0 uses current-culture separators and no decimals. This branch reads index minus one,
        // so it relies on no int.MaxValue entry sitting at index 0.
        if (SharedConstants.clanScoreSearchThresholds[browseClansUI.minScoreIndex] == int.MaxValue)
        {
            minScoreLabel.text = $">{SharedConstants.clanScoreSearchThresholds[browseClansUI.minScoreIndex-1].ToString("N0")}";
            minScoreInput.text = $">{SharedConstants.clanScoreSearchThresholds[browseClansUI.minScoreIndex-1].ToString("N0")}";
        }
        else
        {
            minScoreLabel.text = SharedConstants.clanScoreSearchThresholds[browseClansUI.minScoreIndex].ToString("N0");
            minScoreInput.text = SharedConstants.clanScoreSearchThresholds[browseClansUI.minScoreIndex].ToString("N0");
        }
        minScoreInput.GetComponent<InputField>().text = minScoreInput.text;
        
        if (SharedConstants.clanScoreSearchThresholds[browseClansUI.maxScoreIndex] == int.MaxValue)
        {
            maxScoreLabel.text = $">{SharedConstants.clanScoreSearchThresholds[browseClansUI.maxScoreIndex-1].ToString("N0")}";
            maxScoreInput.text = $">{SharedConstants.clanScoreSearchThresholds[browseClansUI.maxScoreIndex-1].ToString("N0")}";
        }
        else
        {
            maxScoreLabel.text = SharedConstants.clanScoreSearchThresholds[browseClansUI.maxScoreIndex].ToString("N0");
            maxScoreInput.text = SharedConstants.clanScoreSearchThresholds[browseClansUI.maxScoreIndex].ToString("N0");
        }
        maxScoreInput.GetComponent<InputField>().text = maxScoreInput.text;
        
        canJoinLabel.text = ScriptLocalization.Get($"RecruitmentSearch{(int)browseClansUI.recruitmentSearch}");
        locationText.text = ScriptLocalization.Get(browseClansUI.locationString);
    }

    /// <summary>
    /// Toggles the shared collapsed flag, then resizes the entry and the whole list container when
    /// item data is bound, so the list can reposition the rows below it.
    /// </summary>
    public void OnShowAdvancedPress()
    {
        browseClansUI.optionsCollapsed = !browseClansUI.optionsCollapsed;
        if (data != null)
        {
            data.EntryHeight = browseClansUI.optionsCollapsed ? collapsedHeight : expandedHeight;
            browseClansUI.SetContainerHeight(browseClansUI.CalculateContentHeight());
        }
        
        if (expandedOptionsDisplay != null)
        {
            expandedOptionsDisplay.gameObject.SetActive(!browseClansUI.optionsCollapsed);
            showHideLabel.text = ScriptLocalization.Get(browseClansUI.optionsCollapsed ? "More" : "Less");
            browseClansUI.ForceDisplayRefresh();
        }

        RefreshUI();
    }

    /// <summary>
    /// This handler and the button handlers below only forward to BrowseClansUI, which owns the
    /// filter values and their limits.
    /// </summary>
    public void OnClansICanJoinPress()
    {
        browseClansUI.OnClansICanJoinPress();
    }

    public void OnSortIncrememntPress()
    {
        browseClansUI.OnSortIncrememntPress();
    }
    
    public void OnMinMemberIncrementPress()
    {
        browseClansUI.OnMinMemberIncrementPress();
    }
    
    public void OnMinMemberDecrementPress()
    {
        browseClansUI.OnMinMemberDecrementPress();
    }
    
    /// <summary>
    /// A failed parse leaves the value 0, which is still forwarded, so empty or non-numeric input
    /// sends 0 to BrowseClansUI.
    /// </summary>
    public void OnMinPlayersSet(string text)
    {
        int.TryParse(text, out var newMinPlayers);
        browseClansUI.OnMinPlayersSet(newMinPlayers);
    }
    public void OnMaxPlayersSet(string text)
    {
        int.TryParse(text, out var newMaxPlayers);
        browseClansUI.OnMaxPlayersSet(newMaxPlayers);
    }
    /// <summary>
    /// Reverses the display format of RefreshTextComponents: any text containing '&gt;' becomes
    /// int.MaxValue, and otherwise current-culture group separators are accepted, so 50,000 parses
    /// to 50000; unparsable text forwards 0.
    /// </summary>
    public void OnMinScoreSet(string text)
    {
        int newMinScore;
        if (text.Contains(">"))
        {
            newMinScore = int.MaxValue;
        }
        else
        {
            int.TryParse(text, NumberStyles.Integer | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out newMinScore);
        }

        browseClansUI.OnMinScoreSet(newMinScore);
    }
    public void OnMaxScoreSet(string text)
    {
        int newMaxScore;
        if (text.Contains(">"))
        {
            newMaxScore = int.MaxValue;
        }
        else
        {
            int.TryParse(text, NumberStyles.Integer | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out newMaxScore);
        }
        browseClansUI.OnMaxScoreSet(newMaxScore);
    }
    
    public void OnMaxMemberIncrementPress()
    {
        browseClansUI.OnMaxMemberIncrementPress();
    }
    
    public void OnMaxMemberDecrementPress()
    {
        browseClansUI.OnMaxMemberDecrementPress();
    }
    
    public void OnMinScoreIncrementPress()
    {
        browseClansUI.OnMinScoreIncrementPress();
    }
    public void OnMinScoreDecrementPress()
    {
        browseClansUI.OnMinScoreDecrementPress();
    }
    public void OnMaxScoreIncrementPress()
    {
        browseClansUI.OnMaxScoreIncrementPress();
    }
    public void OnMaxScoreDecrementPress()
    {
        browseClansUI.OnMaxScoreDecrementPress();
    }

    public void OnLocationPress()
    {
        browseClansUI.OnLocationPress();
    }
}
