using System.Collections.Generic;
using UnityEngine;
using System.Collections;

using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// This class acts as a central object to coordinate the many different parts that are involved in running a battle.
	/// This class can serves as the parent for all other game-related classes that are specific to the game, although many scripts 
	/// are still accessed statically. Since each battle is represented by a loaded scene, this class is a persistent object within
	/// the scene and carries over all the various components that are needed to run a battle.
	/// </summary>
	public class GameCoordinator : MonoBehaviour
	{
		public static GameCoordinator instance;

		#region Configuration

		public string sceneName;
		public string[] playerIds;
		public GameObject logObject;
		public GameObject unitVisualizerFactory;
		public GameObject projectileVisualizerFactory;
		public GameObject spellVisualizerFactory;

		public KingdomLoader kingdomLoader;
		public KingdomAssetTracker kingdomAssetTracker;
		#endregion

		#region Run-time components
		public IGameUI gameUI { get; set; }
		public GameSimulationContext gameSimulationContext;
		#endregion

		/// <summary>
		/// Whether objects whose position is found by reading the simulation model are interpolated between simulation steps to
		/// Smooth motion in those object's corresponding visualizers.
		/// </summary>
		public bool doPositionSmoothing = true;

		public int[] teamMaterialIndex = {0, 1};

		protected float lastFrameFractionalMillisecond;
		public float lastFrameAdvanceTime { get; protected set; }
		public float beforeLastFrameAdvanceTime { get; protected set; }
		protected long lastFrameNumber;

		/// <summary>
		/// This is the time interpolation that represents how close to the next simulation frame the most recent 
		/// frame was rendered. Objects with position smoothing enabled will use this value to interpolate between 
		/// simulation positions for rendering.
		/// </summary>
		protected float currentFrameInterpolationT = 1;

		/// <summary>
		/// Time scale for the battle - Use this to debug slow-mo battles
		/// </summary>
		protected float gameTimeMultiplier = 1;

		public ILog log { get; private set; }

		private GameCoordinator previousInstance;

		private void Awake()
		{
			// The last coordinator to wake becomes the static instance, and destroying it hands
			// the reference back to the one it replaced (offline, the scene's own).
			previousInstance = instance;
			instance = this;
			
			log = logObject.GetComponent<ILog>();
			gameTimeMultiplier = 1;
		}

		private void OnDestroy()
		{
			instance = previousInstance;
		}

		#region Battle Flow Methods

		/// <summary>
		/// This starts the flow of the battle events and updates the GameUI with the correct state.
		/// </summary>
		virtual public void StartBattle()
		{
			if (gameSimulationContext != null)
			{
				// Starting an already running game does nothing, so this can be called more than
				// once.
				if (!gameSimulationContext.gameRunning)
				{
					gameSimulationContext.StartGame();

					if (TutorialUI.instance != null)
					{
						TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialFirstMatch, TutorialUI.TutorialAction.None);
					}

					if (TutorialUI.instance != null)
					{
						TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialSecondMatch, TutorialUI.TutorialAction.None);
					}
				}
			}
		}

		
		public virtual void OnBattleCompleted()
		{
			if ((null != GameMaster.instance) && (null != GameMaster.instance.pmc) && (null != GameMaster.instance.pmc.gameplayUI))
			{
				GameMaster.instance.pmc.gameplayUI.OnContextRemoved();
			}

			// Stays -1 when the winner is neither player, so every surviving unit gets the losing
			// celebration.
			int winningPlayerIndex = -1;
			if (gameSimulationContext.winner == WinningPlayer.Player0)
			{
				winningPlayerIndex = 0;
			}
			else if (gameSimulationContext.winner == WinningPlayer.Player1)
			{
				winningPlayerIndex = 1;
			}

			// Only living units with a visualizer celebrate; defeated units and other simulants
			// are skipped.
			gameSimulationContext.lockstepSimulation.Process(delegate(ILockstepSimulant sim)
			{
				Unit unit = sim as Unit;
				if (unit != null && unit.unitVisualizer != null && unit.Alive)
				{
					unit.unitVisualizer.PlayCelebration(unit.playerIndex == winningPlayerIndex);
				}
			});
		}

		public virtual void OnShowPlayerEmote(int playerIndex, int emoteIndex)
		{

		}

		public virtual void AddAllCards()
		{

		}

		/// <summary>
		/// Exits the battle and returns to the Main Menu. This has the effect of unloading the Scene associated with this battle.
		/// </summary>
		virtual public void LeaveBattle()
		{
			if (gameSimulationContext != null)
			{
				if(gameSimulationContext.simulationManager != null)
				{
					gameSimulationContext.simulationManager.PauseGame();
				}
				// The context is dropped right after pausing, so Update returns early from the
				// next frame and the simulation is not advanced during unloading.
				gameSimulationContext = null;
			}

			GameMaster.instance.pmc.gameplayUI.OnContextRemoved();

			if (GameMaster.instance.pmc.mainMenu != null) {
				GameMaster.instance.pmc.mainMenu.battleScreen.replayPopup.RefreshShareButtons ();
			}

			StartCoroutine(UnloadCoroutine());
		}

		IEnumerator UnloadCoroutine()
		{
			Coroutine coroutine = StartCoroutine(kingdomLoader.UnloadKingdoms());

			// Waits until every arena has unloaded before the menu scene is loaded.
			yield return coroutine;

			if (GameMaster.instance != null)
			{
				GameMaster.instance.GoBackToMenuScene();
				Debug.Log("**Loading Main Menu: " + Time.time);
			}
		}
		#endregion

		#region running the fixed step loop

		protected virtual void Update()
		{
			if (gameSimulationContext == null)
			{
				return;
			}

			if (gameSimulationContext.gameComplete)
			{
				return;
			}

			if (gameSimulationContext.simulationManager == null)
			{
				return;
			}

			// Both timestamps must be set before a step duration can be measured, so the first two
			// simulation steps render with the previous T value instead of dividing by an unknown
			// duration.
			if (lastFrameAdvanceTime != 0
				&& beforeLastFrameAdvanceTime != 0)
			{
				float simulationStepDuration = lastFrameAdvanceTime - beforeLastFrameAdvanceTime;
				float timeSinceLastSimStep = Time.realtimeSinceStartup - lastFrameAdvanceTime;
				// Measures how far into the next step this render frame is, using the last
				// observed step length. Example: a 0.1 s step and 0.05 s since it ran give T =
				// 0.5; clamping holds T at 1 when the next step is late.
				currentFrameInterpolationT = Mathf.Clamp(timeSinceLastSimStep / simulationStepDuration, 0, 1);
			}

			// Calculate the amount of game time that had passed since the last frame, so that we can send the correct number through lockstep and have the game update smoothly.
			float currentFrameFractionalMilliseconds = (Time.deltaTime + lastFrameFractionalMillisecond) * gameTimeMultiplier *
			                                                 gameSimulationContext.ruleset.MatchRuleset.GameSpeedMultiplier / 1000;

			// Truncates toward zero, so with a positive frame time each step hands the simulation
			// at most the real elapsed milliseconds and never more; the dropped fraction is
			// carried into the next frame instead of being lost.
			int currentFrameWholeMilliseconds = (int)(currentFrameFractionalMilliseconds * 1000);

			// we need to make sure that when we round, we record the stuff that we discarded to be recorded in the next frame.
			lastFrameFractionalMillisecond = (currentFrameFractionalMilliseconds - currentFrameWholeMilliseconds / 1000.0f);

			gameSimulationContext.simulationManager.ProcessElapsedTime(currentFrameWholeMilliseconds);

			// A new simulation frame restarts interpolation at 0 so visualizers begin again from
			// the previous simulated position. This runs after ProcessElapsedTime, so a frame
			// produced this Update is seen immediately.
			if (gameSimulationContext.lockstepSimulation.SimulationFrame != lastFrameNumber)
			{
				lastFrameNumber = gameSimulationContext.lockstepSimulation.SimulationFrame;
				beforeLastFrameAdvanceTime = lastFrameAdvanceTime;
				lastFrameAdvanceTime = Time.realtimeSinceStartup;
				currentFrameInterpolationT = 0.0f;
			}

			// The game is ended only once while it is still running, even though the bad state
			// stays flagged on later frames.
			if (gameSimulationContext.simulationManager.badStateDetected)
			{
				if (gameSimulationContext.gameRunning)
				{
					gameSimulationContext.EndGameSimulation(BattleCompletedReason.BadState);
				}
			}
		}
		
		#endregion


		#region interpolated position getters
		public Vector3 GetInterpolatedUnitPosition(Unit unit)
		{
			if (doPositionSmoothing)
			{
				return Vector3.Lerp(unit.lastSimulationPosition.ToVector3(), unit.Position.ToVector3(), currentFrameInterpolationT);
			}

			return unit.Position.ToVector3();
		}

		public float GetInterpolatedUnitRotation(Unit unit)
		{ 
			if(doPositionSmoothing)
			{
				// Rotation is stored in thousandths of a degree; LerpAngle takes the shorter way
				// around so a turn from 359 to 1 degrees does not spin the long way.
				return Mathf.LerpAngle(unit.lastSimulationRotation / 1000.0f, unit.Rotation / 1000.0f, currentFrameInterpolationT);
			}

			return unit.Rotation / 1000.0f;
		
		}

		public Vector3 GetInterpolatedProjectilePosition(Projectile projectile)
		{
			if (doPositionSmoothing)
			{
				return Vector3.Lerp(projectile.lastSimulationPosition.ToVector3(), projectile.Position.ToVector3(), currentFrameInterpolationT);
			}

			return projectile.Position.ToVector3();
		}

		public float GetInterpolatedPlayZonePosition(int playerIndex)
		{
			// Spawn limits are integers in thousandths of a world unit, converted here to floats.
			float postPlayZonePosition = (float)gameSimulationContext.GetFieldSpawnMaxY(playerIndex) / 1000;

			if (gameSimulationContext.PlayZoneChanging(playerIndex))
			{
				float prePlayZonePosition = ((float)gameSimulationContext.GetPreviousSpawnMaxY(playerIndex) / 1000);
				return Mathf.Lerp(prePlayZonePosition, postPlayZonePosition, currentFrameInterpolationT);
			}

			return postPlayZonePosition;
		}
		#endregion


		/// <summary>
		/// The Kingdoms are Loaded by the KingdomLoader and the Towers are created after that.
		/// </summary>
		public void LoadKingdoms()
		{
			if (null != kingdomLoader)
			{
				kingdomLoader.LoadKingdoms(gameSimulationContext);
			}
			else
			{
				// With no loader there is nothing to wait for, so the castle and tower setup runs
				// at once.
				KingdomsLoaded();
			}
		}

		/// <summary>
		/// Runs after the arenas are in place; castles and towers are created before destructibles,
		/// and the navigation blockers are read afterwards so the asset tracker gets the full set.
		/// </summary>
		virtual public void KingdomsLoaded()
		{
			gameSimulationContext.CreateCastlesAndTowers();
			gameSimulationContext.CreateDestructibles();

			kingdomAssetTracker.navigationBlockers = gameSimulationContext.NavigationBlockers;
		}
	}
}
