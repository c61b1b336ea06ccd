/*
 * Moves an offline battle along by polling once per engine tick. Watch hooks OnFrame to
 * EngineLoop.Tick, and the three static fields carry the run's phase from one frame to the next:
 * waiting for the menus, then for the battle's end, then for the quit delay. The hook stays until
 * OnFrame removes it just before quitting.
 */
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Start
{
    /// <summary>
    /// The offline run's player at the device: once both seats' menus are up it taps Battle, as the
    /// battle screen's button does, and once the battle is over it writes the result and quits.
    /// The battle itself runs as the game runs it; no card is played for either seat.
    /// </summary>
    public static class LocalBattleRun
    {
        const float SecondsBeforeBattle = 1f;
        const float SecondsAfterBattle = 3f;

        /// <summary>
        /// Below zero means both menus have not yet been seen ready. The first frame that finds
        /// them ready stores its unscaled time, which timeScale does not change.
        /// </summary>
        static float menusReadyAt = -1f;
        static bool battleRequested;
        static float battleOverAt = -1f;

        public static void Watch()
        {
            EngineLoop.Tick += OnFrame;
        }

        static void OnFrame()
        {
            LocalGameCoordinator coordinator = GameCoordinator.instance as LocalGameCoordinator;
            if (coordinator == null || GameMaster.instance == null)
            {
                return;
            }
            if (!battleRequested)
            {
                if (!GameMaster.instance.ReadyToJoinBattle || !MenusBuilt(coordinator.pmcPlayer0) || !MenusBuilt(coordinator.pmcPlayer1))
                {
                    return;
                }
                if (menusReadyAt < 0f)
                {
                    menusReadyAt = Time.unscaledTime;
                    Debug.Log("Both seats' menus are built; tapping Battle");
                }
                // Example: menus ready at 10.2 s, so the first frame at 11.2 s or later taps
                // Battle.
                if (Time.unscaledTime - menusReadyAt >= SecondsBeforeBattle)
                {
                    // This is set before the tap, so later frames skip this branch and the tap
                    // happens once.
                    battleRequested = true;
                    coordinator.pmcPlayer0.mainMenu.battleScreen.StartBattle();
                }
                return;
            }

            GameSimulationContext context = coordinator.gameSimulationContext;
            if (battleOverAt < 0f)
            {
                // The context can still be null right after the tap, so it is checked on every
                // frame.
                if (context == null || !context.gameComplete)
                {
                    return;
                }
                battleOverAt = Time.unscaledTime;
                string result = context.winner == WinningPlayer.Draw ? "a draw" : "won by " + context.winner;
                Debug.Log("Battle over after " + context.GameTimeSpan.TotalSeconds + " s of play: " + result
                    + " (" + context.gameCompletedReason + ", destruction points " + context.playerDestructionPoints[0] + " to " + context.playerDestructionPoints[1] + ")");
                return;
            }
            if (Time.unscaledTime - battleOverAt >= SecondsAfterBattle)
            {
                // The handler is unhooked first, so no later frame runs it again while the game
                // quits.
                EngineLoop.Tick -= OnFrame;
                Application.Quit();
            }
        }

        static bool MenusBuilt(PlayerModelCoordinator pmc)
        {
            return pmc != null && pmc.player != null && pmc.mainMenu != null && pmc.gameplayUI != null;
        }
    }
}
