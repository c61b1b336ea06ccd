using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Swaps between mesh variants as health drops. Index 0 is the intact model and is the only one
    /// shown at first.
    /// </summary>
    public class DestructionLevelsUnitVisualizer : UnitVisualizer
    {
        public MeshRenderer[] destructionLevels;

        private int currentDamageLevel;

        public override void Init(Unit unit)
        {
            base.Init(unit);

            //Set up the invisible destruction levels
            if (destructionLevels != null && destructionLevels.Length > 1)
            {
                for (int i = 1; i < destructionLevels.Length; i++)
                {
                    // The extra levels copy the team material, so every level is tinted the same.
                    destructionLevels[i].material = teamRenderer.material;
                    destructionLevels[i].gameObject.SetActive(false);
                }
            }
        }

        /*
         * The health range is split evenly across the destruction levels; only the level
         * matching the current health is shown, so a model can break apart into smaller pieces as it is damaged.
         */

        public override void HandleHealthChange()
        {
            int nextDamageLevel = currentDamageLevel;
            float unitHealthFraction = unit.unitLife.currentLifeFraction / 1000f;
            // With 4 levels each takes 0.25. Health above 0.75 gives level 0, above 0.5 gives
            // level 1, above 0.25 gives level 2, and above 0 gives level 3.
            float healthFractionPerLevel = 1f / destructionLevels.Length;
            for (int i = 0; i < destructionLevels.Length; i++)
            {
                // If health is 0, no level matches, so the previous level stays visible.
                if (unitHealthFraction > healthFractionPerLevel * (destructionLevels.Length - (i + 1)))
                {
                    nextDamageLevel = i;
                    break;
                }
            }

            currentDamageLevel = nextDamageLevel;

            for (int i = 0; i < destructionLevels.Length; i++)
            {
                if (i == currentDamageLevel)
                {
                    destructionLevels[i].gameObject.SetActive(true);
                }
                else
                {
                    destructionLevels[i].gameObject.SetActive(false);
                }
            }
        }
    }
}
