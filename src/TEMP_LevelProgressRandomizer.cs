/*
 * Fills a level display with random sample data when the scene starts. Start picks one of ten
 * count ranges as the level and a random count inside it, then shows the 1-based level number, the
 * fill fraction and a "count / max" label, skipping any UI reference left unassigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class TEMP_LevelProgressRandomizer : MonoBehaviour
{
    private struct MinMaxLevel
    {
        public int minCount;
        public int maxCount;

        public MinMaxLevel(int min, int max)
        {
            minCount = min;
            maxCount = max;
        }
    }

    public Text levelText;
    public Slider progresSlider;
    public Text levelProgressText;

    /// <summary>
    /// The ranges are contiguous, so each one's minimum is one past the previous maximum.
    /// </summary>
    private MinMaxLevel[] levels = new MinMaxLevel[] {
        new MinMaxLevel(0, 20),
        new MinMaxLevel(21, 51),
        new MinMaxLevel(52, 102),
        new MinMaxLevel(103, 203),
        new MinMaxLevel(204, 504),
        new MinMaxLevel(505, 1005),
        new MinMaxLevel(1006, 2006),
        new MinMaxLevel(2007, 5007),
        new MinMaxLevel(5008, 10008),
        new MinMaxLevel(10009, 20009)
    };

    void Start()
    {
        int level = Random.Range(0, levels.Length);

        // The int overload of Random.Range excludes its maximum, so the +1 makes maxCount
        // reachable. Subtracting the minimum rebases the count. For the range 21 to 51, count
        // falls between 0 and 30 and maxCount is 30.
        int count = Random.Range(levels[level].minCount, levels[level].maxCount + 1) - levels[level].minCount;
        int maxCount = levels[level].maxCount - levels[level].minCount;

        if (levelText != null)
        {
            levelText.text = (level + 1).ToString();
        }
        if (progresSlider != null)
        {
            progresSlider.value = (float)count / maxCount;
        }
        if (levelProgressText != null)
        {
            levelProgressText.text = count.ToString("N0") + " / " + maxCount.ToString("N0");
        }
    }
}
