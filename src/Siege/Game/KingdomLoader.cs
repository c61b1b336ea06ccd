/*
 * Loads the battle's kingdom scene additively, applies its fog, and later unloads it and restores
 * fixed fog defaults. LoadKingdoms starts the coroutine, which advances the loading bar and
 * registers the scene's KingdomAssetTracker with the coordinator. Depending on the coordinator's
 * type, it then waits for a minimum load time and a gate animation before reporting
 * KingdomsLoaded. UnloadKingdoms waits on the loadingKingdoms flag so it cannot unload while a
 * load is in progress.
 */
using System.Collections;
using System.Collections.Generic;
using Dalvodor.Siege;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Dalvodor.Siege.Game { 
public class KingdomLoader : MonoBehaviour
{
    private Scene firstKingdomScene;
    private bool[] playerSceneLoaded = new bool[2];

    private bool loadingKingdoms;
    private bool kingdomsLoaded;

    /// <summary>
    /// These are the fog values restored on unload; they are fixed initial values, not a snapshot
    /// of RenderSettings taken before loading.
    /// </summary>
    private bool defaultFog;
    private FogMode defaultFogMode = FogMode.Linear;
    private Color defaultFogColor = Color.white;
    private float defaultFogDensity;
    private float defaultFogStartDistance;
    private float defaultFogEndDistance = 1000.0f;

    public void LoadKingdoms(GameSimulationContext gameSimulationContext)
    {
        // The flag is set before the coroutine starts, so an UnloadKingdoms call made right away
        // already waits.
        loadingKingdoms = true;
        StartCoroutine(LoadKingdomsCoroutine(gameSimulationContext));
    }

    private IEnumerator LoadKingdomsCoroutine(GameSimulationContext gameSimulationContext)
    {
        float startTime = Time.unscaledTime;

        int startingSceneCount = SceneManager.sceneCount;

        int kingdomIndex = KingdomLogic.GetKingdomForProfilePair(gameSimulationContext.playerProfiles[0], gameSimulationContext.playerProfiles[1]);
        // Kingdom scenes are addressed by build index, offset by 5 from the kingdom number;
        // kingdom 2, for example, loads build index 7.
        int firstKingdomIndex = 5 + kingdomIndex;
        AsyncOperation loadFirstSceneOperation = SceneManager.LoadSceneAsync(firstKingdomIndex, LoadSceneMode.Additive);
        while (!loadFirstSceneOperation.isDone)
        {
            // Load progress from 0 to 1 moves the bar from 0.5 toward 0.75.
            LoadingUI.instance.ShowLoadPercent(0.5f + (loadFirstSceneOperation.progress / 4.0f));
            yield return null;
        }

        // An additively loaded scene is appended after the scenes already open, so the scene count
        // captured before loading is its index.
        firstKingdomScene = SceneManager.GetSceneAt(startingSceneCount);
        playerSceneLoaded[0] = true;

        GameObject[] rootObjects = firstKingdomScene.GetRootGameObjects();
        for (int i = 0; i < rootObjects.Length; i++)
        {
            KingdomAssetTracker kingdomAssetTracker = rootObjects[i].GetComponent<KingdomAssetTracker>();
            if (null != kingdomAssetTracker)
            {
                GameCoordinator.instance.kingdomAssetTracker = kingdomAssetTracker;
                // The first root object carrying a tracker is the one used; it is initialized for
                // both players, 0 and 1, and supplies the fog settings.
                kingdomAssetTracker.Initialize(0);
                kingdomAssetTracker.Initialize(1);

                RenderSettings.fog = kingdomAssetTracker.fog;
                RenderSettings.fogMode = kingdomAssetTracker.fogMode;
                RenderSettings.fogColor = kingdomAssetTracker.fogColor;
                RenderSettings.fogDensity = kingdomAssetTracker.fogDensity;
                RenderSettings.fogStartDistance = kingdomAssetTracker.fogStartDistance;
                RenderSettings.fogEndDistance = kingdomAssetTracker.fogEndDistance;

                break;
            }
        }
        yield return null;

        LocalGameCoordinator localCoordinator = GameCoordinator.instance as LocalGameCoordinator;
        TrainerGameCoordinator trainerCoordinator = GameCoordinator.instance as TrainerGameCoordinator;
        ReplayGameCoordinator replayCoordinator = GameCoordinator.instance as ReplayGameCoordinator;
        if (localCoordinator == null && trainerCoordinator == null && replayCoordinator == null)
        {
            // Coordinators other than the local, trainer and replay ones hold the loading screen
            // until five unscaled seconds have passed since the start, so timeScale cannot stretch
            // the wait. The bar is then finished and the gate animation is awaited.
            while (Time.unscaledTime < startTime + 5.0f)
            {
                LoadingUI.instance.ShowLoadPercent(0.75f + (loadFirstSceneOperation.progress / 4.0f));
                yield return null;
            }
            LoadingUI.instance.ShowLoadPercent(1.0f);
            LoadingUI.instance.StartGateClosingAnimation();
            yield return new WaitUntil(() => LoadingUI.instance.loadingDelayFinished);
        }
        else
        {
            LoadingUI.instance.EndGameGatesClosing();
        }

        GameCoordinator.instance.KingdomsLoaded();
        LoadingUI.instance.DoneInitialLoad();
        loadingKingdoms = false;
        kingdomsLoaded = true;
    }

    public IEnumerator UnloadKingdoms()
    {
        // If no load ever completed, nothing is unloaded and the fog is left untouched.
        yield return new WaitUntil(() => loadingKingdoms == false);
        if (kingdomsLoaded)
        {
            yield return SceneManager.UnloadSceneAsync(firstKingdomScene);

            RenderSettings.fog = defaultFog;
            RenderSettings.fogMode = defaultFogMode;
            RenderSettings.fogColor = defaultFogColor;
            RenderSettings.fogDensity = defaultFogDensity;
            RenderSettings.fogStartDistance = defaultFogStartDistance;
            RenderSettings.fogEndDistance = defaultFogEndDistance;
        }
    }
}

} // namespace
