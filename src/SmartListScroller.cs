/*
 * Shows a long leaderboard with a small pool of row objects. It creates only enough
 * LeaderboardEntryUI rows to fill the viewport plus a margin, and sizes the scroll content to the
 * height of the full data list. Whenever the first visible index changes, it moves the pooled rows
 * into place and refills them with the matching data. Initialize must run after Awake and before
 * scrolling. OnScroll ignores its argument and recomputes everything from the content position.
 * LeaderboardEntryData is the plain record each row displays.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Siege.Game;

public class LeaderboardEntryData
{
    public LeaderboardView lbViewType;
    public string name;
    public int victoryPoints;
    public string Id;
    public int rank;
    public Sprite image;
}

public class SmartListScroller : MonoBehaviour
{
    public LeaderboardEntryUI leaderboardEntryUIPrefab;
    public int extraLeaderboardUIEntryCount;
    public float itemHeight;
    public ScrollRect scrollRect;
    private List<LeaderboardEntryData> leaderboardData;

    private List<LeaderboardEntryUI> leaderboardEntryUIs;
    /// <summary>
    /// -1 means no rows have been placed yet, so the first DisplayNeededItems call always lays them
    /// out.
    /// </summary>
    private int lastKnownFirstItemIndex = -1;

    void Awake()
    {
        leaderboardEntryUIs = new List<LeaderboardEntryUI>();
    }

    int FirstShownItemIndex
    {
        get
        {
            if (leaderboardData == null)
            {
                return 0;
            }

            // The content's y offset divided by the row height gives the first row scrolled past,
            // less half the extra count; for example, y=430, height=100 and extra=4 give 4, then
            // 2.
            var first = Mathf.Max(0, (int) (scrollRect.content.localPosition.y / itemHeight));
            first = Mathf.Max(0, first - extraLeaderboardUIEntryCount / 2);
            return first;
        }
    }

    int LastShownItemIndex
    {
        get
        {
            if (leaderboardData == null)
            {
                return 0;
            }

            // Counts forward from the first index by the visible count, adds half the extra count,
            // and clamps to the last data index.
            var last = Mathf.Min(FirstShownItemIndex + VisibleNumberItemsRequired - 1, leaderboardData.Count - 1);
            last = Mathf.Min(leaderboardData.Count - 1, last + extraLeaderboardUIEntryCount / 2);
            return last;
        }
    }

    int VisibleNumberItemsRequired
    {
        get
        {
            if (leaderboardData == null)
            {
                return 0;
            }

            // Integer division of viewport height by row height, plus twice the extra count; a 600
            // viewport, 100 rows and extra=4 give 6+8=14, capped at the data count.
            int count = Mathf.RoundToInt(scrollRect.viewport.rect.height) / Mathf.RoundToInt(itemHeight) +
                         extraLeaderboardUIEntryCount * 2;
            return Mathf.Min(count, leaderboardData.Count);
        }
    }

    public void ClearContents()
    {
        lastKnownFirstItemIndex = -1;
        // Destroys every child of the content, not only the rows this class created.
        foreach (Transform t in scrollRect.content)
        {
            Destroy(t.gameObject);
        }

        leaderboardEntryUIs.Clear();
    }

    public void Initialize(List<LeaderboardEntryData> data, BattleScreenUI bScreen)
    {
        ClearContents();
        leaderboardData = data;

        SetupLeaderboardEntryUIs(bScreen);
        // The anchored position is saved and restored around the resize so changing the content
        // height doesn't shift the scroll.
        var pos = scrollRect.content.anchoredPosition;
        scrollRect.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, CalculateContenteight());
        scrollRect.content.anchoredPosition = pos;

        DisplayNeededItems();
    }

    public void OnScroll(Vector2 pos)
    {
        DisplayNeededItems();
    }

    private void DisplayNeededItems()
    {
        int curIndex = 0;

        // Skips all work while the first index is unchanged, so scrolling within a single row
        // costs nothing.
        if (lastKnownFirstItemIndex == FirstShownItemIndex)
        {
            return;
        }

        lastKnownFirstItemIndex = FirstShownItemIndex;

        for (int i = FirstShownItemIndex; i <= LastShownItemIndex; i++)
        {
            // Indices beyond the pooled row count are skipped rather than given new rows.
            if (curIndex > leaderboardEntryUIs.Count - 1)
            {
                continue;
            }

            var rt = leaderboardEntryUIs[curIndex].GetComponent<RectTransform>();

            leaderboardEntryUIs[curIndex].SetupItemData(leaderboardData[i], i);

            // Rows are stacked downward by centre; for example, row 3 at height 100 sits at
            // y=-350.
            rt.localPosition = new Vector2(0, -1 * (i * itemHeight) - itemHeight / 2);

            var pos = rt.anchoredPosition;
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,         itemHeight);
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, scrollRect.viewport.rect.width);
            rt.anchoredPosition = pos;
            curIndex++;
        }
    }

    private void SetupLeaderboardEntryUIs(BattleScreenUI battleScreen)
    {
        // Initialize calls this right after ClearContents, so there the list starts empty and only
        // the adding loop runs.
        while (leaderboardEntryUIs.Count > VisibleNumberItemsRequired)
        {
            leaderboardEntryUIs.RemoveAt(leaderboardEntryUIs.Count - 1);
        }

        while (leaderboardEntryUIs.Count < VisibleNumberItemsRequired)
        {
            var obj = Instantiate(leaderboardEntryUIPrefab);
            leaderboardEntryUIs.Add(obj);
            obj.GetComponent<RectTransform>().SetParent(scrollRect.content);
            obj.GetComponent<RectTransform>().localScale = Vector3.one;
            obj.GetComponent<RectTransform>().localPosition = Vector3.zero;
            obj.BattleScreenUi = battleScreen;
        }
    }

    private float CalculateContenteight()
    {
        return leaderboardData.Count * itemHeight;
    }
}
