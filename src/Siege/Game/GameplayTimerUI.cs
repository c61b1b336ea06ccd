using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The match clock dial beside the time label: its fill runs down over regulation time, then
    /// refills and runs down again in the overtime colour once sudden death starts.
    /// </summary>
    public class GameplayTimerUI : MonoBehaviour
    {
        public Image timerFill;
        public Color regulationColor = Color.white;
        public Color suddenDeathColor = Color.red;
        public RectTransform dial;
        public float suddenDeathPunch = 0.3f;
        public float suddenDeathPunchDuration = 0.5f;

        private GameSimulationContext context;
        private bool suddenDeath;

        public void Initialize(GameSimulationContext context)
        {
            this.context = context;
            suddenDeath = false;
            if (timerFill == null)
            {
                return;
            }
            timerFill.color = regulationColor;
            timerFill.fillAmount = 1f;
        }

        public void DoSuddenDeathAnimation()
        {
            suddenDeath = true;
            if (timerFill != null)
            {
                timerFill.color = suddenDeathColor;
                timerFill.fillAmount = 1f;
            }
            if (dial != null)
            {
                dial.DOPunchScale(Vector3.one * suddenDeathPunch, suddenDeathPunchDuration, 10, 1f);
            }
        }

        private void Update()
        {
            if (timerFill == null || context == null || context.ruleset == null || context.lockstepSimulation == null)
            {
                return;
            }

            float seconds = (float)context.lockstepSimulation.SimulationFrame / context.lockstepSimulation.SimulationFramesPerSecond;
            // Ruleset times are milliseconds; overtime is counted from the end of regulation.
            float periodStart = suddenDeath ? context.ruleset.MatchRuleset.TimeLimit / 1000f : 0f;
            float periodLength = (suddenDeath ? context.ruleset.MatchRuleset.OvertimeTimeLimit : context.ruleset.MatchRuleset.TimeLimit) / 1000f;
            if (periodLength <= 0f)
            {
                return;
            }

            timerFill.fillAmount = Mathf.Clamp01(1f - (seconds - periodStart) / periodLength);
        }
    }
}
