/*
 * Shows one row of a virtualized contribution list: the list hands each recycled row a
 * ContributeEntry, and SetupItemData unpacks it into Initialize, which fills the labels and tints
 * the backgrounds.
 */
using Dalvodor.Siege.Game;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    public class ContributeEntry : VirtualEntryData
    {
        public int rank;
        public string content;
        public int runePoints;
        public bool showCheck;
        public Color color;
    }

    public class RuneInfoListEntryUI : VirtualListEntry
    {

        public GameObject checkContainer, runePointContainer;
        public TextMeshProUGUI rankLabel;
        public ui.EmojiText contentLabel;
        public TextMeshProUGUI runePointAmountLabel;
        public Image [] backgroundImages;

        public override void SetupItemData(VirtualEntryData data)
        {
            base.SetupItemData(data);
            // The data must be a ContributeEntry; any other type yields null here, and reading its
            // fields then throws.
            ContributeEntry ce = data as ContributeEntry;
            Initialize(ce.rank, ce.content, ce.runePoints, ce.showCheck, ce.color);
        }

        public void Initialize(int rank, string content, int runePoints, bool showCheck, Color color)
        {

            // Exactly one of the check mark and the point amount is visible. The point label is
            // still filled in even while it is hidden.
            checkContainer.SetActive(showCheck);
            runePointContainer.SetActive(!showCheck);
            rankLabel.text = rank.ToString("N0");
            contentLabel.text = content;
            runePointAmountLabel.text = runePoints.ToString("N0");
            foreach (Image image in backgroundImages)
                image.color = color;
        }
    }
}
