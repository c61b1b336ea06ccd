/*
 * Plays the two-phase reward animation that follows a battle on a full-screen overlay. Initialize
 * takes snapshots of the player's free chest slot, champion chest counters, victory points, gold
 * and rune points, and puts the animated rects back to the layout recorded in Awake. It must run
 * before those player values change, because AnimateRewards later counts up from the snapshots.
 * AnimateEndGame lifts up to three objective shields and an optional reward chest from the
 * end-game screen onto the overlay, then calls ExitBattle. AnimateRewards flies the shields, rune
 * point icons and chest into the battle screen; each phase is one DOTween sequence whose steps
 * catch their own exceptions, hide the overlay and end the reward sequence.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine.SceneManagement;
namespace Dalvodor.Siege.Game{

    public class VictoryRewardUI : MonoBehaviour
    {
        /// <summary>
        /// Changed only by ShowUI and HideUI, and set to match whether the overlay object is active
        /// after each of them actually changes it.
        /// </summary>
        public bool visible { get; private set; }
        /// <summary>
        /// Index of the first empty entry in CurrentChests, found by Initialize, or -1 when every
        /// slot holds a chest; AnimateRewards uses it to pick the battle screen slot the reward
        /// chest flies into.
        /// </summary>
        public int openChestSlot { get; set; }
        /// <summary>
        /// Copied from the player in Initialize; this class only stores it for the battle screen
        /// side.
        /// </summary>
        public int ChampionChestCount { get; set; }
        public int ChampionChestRarityBump { get; set; }
        /// <summary>
        /// Starts at the player's value from Initialize and goes up by one as each shield lands in
        /// AnimateRewards, just before RefreshChampionChest(true) runs.
        /// </summary>
        public int ChampionChestPoints { get; set; }
        /// <summary>
        /// The pre-battle value is shown on the label first, and DoVictoryPointChange is later
        /// called with it so the count-up starts from here.
        /// </summary>
        public int prevVictoryPoints { get; set; }
        /// <summary>
        /// The header is reset to this pre-battle gold, which is also the base that any one-time
        /// challenge reward gold is added onto.
        /// </summary>
        public int prevGoldAmount { get; set; }
        /// <summary>
        /// Consumed by AnimateEndGame, which zeroes the objectives for a friendly battle and clears
        /// the flag so the next battle starts unset.
        /// </summary>
        public bool inFriendlyBattle { get; set; }
        /// <summary>
        /// Both flags can be false together; they choose the challenge progress win or loss
        /// animation, and in tutorial matches a missing victory hides the overlay early.
        /// </summary>
        public bool victory { get; set; }
        public bool defeat { get; set; }
        /// <summary>
        /// Season plus permanent rune points at Initialize. AnimateRewards subtracts it from the
        /// current total to get the gain, then adds each icon's share back as it lands, so once all
        /// icons land it equals the new total.
        /// </summary>
        public int runePoints { get; set; }

        /// <summary>
        /// Faded in to black in AnimateEndGame and back out at the start of AnimateRewards.
        /// </summary>
        public Image dimmer;
        public CanvasGroup loadingText;
        public CanvasGroup towerLeftShield;
        public CanvasGroup towerRightShield;
        public CanvasGroup castleShield;
        /// <summary>
        /// One instance is spawned per rune point icon; each is destroyed runeDestroyDelay seconds
        /// after its flight is scheduled to end, which leaves time for its particles to finish.
        /// </summary>
        public RectTransform runePrefab;
        public float runeDestroyDelay;

        public ChestUI chestUI;
        /// <summary>
        /// Duration and curves for the first phase, in which shields and chest move from the
        /// end-game screen into their resting layout.
        /// </summary>
        public float endGameMoveDuration;
        public AnimationCurve endGameMoveEase;
        /// <summary>
        /// The chest's X and Y use separate curves, so its path can arc instead of following a
        /// straight line.
        /// </summary>
        public AnimationCurve endGameChestYMoveEase;
        public AnimationCurve endGameChestXMoveEase;

        /// <summary>
        /// Duration and eases for the second phase, in which shields, rune icons and chest fly into
        /// the battle screen.
        /// </summary>
        public float battleScreenMoveDuration;
        public AnimationCurve battleScreenMoveEase;
        public AnimationCurve battleScreenScaleEase;
        public Ease battleScreenMoveEaseX;
        public Ease battleScreenMoveEaseY;
        public Ease battleChestToSlot;
        /// <summary>
        /// The sizeDelta every shield shrinks to while it flies into the champion chest shield.
        /// </summary>
        public Vector2 shieldTargetScale;
        /// <summary>
        /// These three helper rects are briefly reparented to measure where a battle screen element
        /// sits, expressed in this overlay's coordinate space.
        /// </summary>
        public RectTransform shieldTargetRect;
        public RectTransform chestTargetRect;
        public RectTransform runePointTargetRect;
        
        /// <summary>
        /// Layout recorded in Awake and restored by Initialize, since both phases move and resize
        /// these rects. The castle keeps its sizeDelta, while the chest keeps its localScale.
        /// </summary>
        RectTransform towerLeftShieldRect;
        Vector2 towerLeftShieldStartPos;
        Vector3 towerLeftShieldStartSize;
        RectTransform towerRightShieldRect;
        Vector2 towerRightShieldStartPos;
        Vector3 towerRightShieldStartSize;
        RectTransform castleShieldRect;
        Vector2 castleShieldStartPos;
        Vector2 castleShieldStartSize;
        RectTransform chestUIRect;
        Vector2 chestUIStartPos;
        Vector3 chestUIStartSize;

        /// <summary>
        /// Set by AnimateEndGame, which may force it to 0, and read by AnimateRewards, so the
        /// end-game phase must run before the reward phase for the same battle.
        /// </summary>
        int objectivesComplete;
        /// <summary>
        /// True when AnimateEndGame moved a reward chest onto the overlay; AnimateRewards flies
        /// that chest into openChestSlot only when this is set.
        /// </summary>
        bool chestReceived;
        
        /// <summary>
        /// Records the authored positions and sizes once, before any animation moves these rects;
        /// Initialize relies on these values to undo the previous run.
        /// </summary>
        void Awake(){
            towerLeftShieldRect = towerLeftShield.GetComponent<RectTransform>();
            towerLeftShieldStartPos = towerLeftShieldRect.anchoredPosition;
            towerLeftShieldStartSize = towerLeftShieldRect.sizeDelta;

            towerRightShieldRect = towerRightShield.GetComponent<RectTransform>();
            towerRightShieldStartPos = towerRightShieldRect.anchoredPosition;
            towerRightShieldStartSize = towerRightShieldRect.sizeDelta;

            castleShieldRect = castleShield.GetComponent<RectTransform>();
            castleShieldStartPos = castleShieldRect.anchoredPosition;
            castleShieldStartSize = castleShieldRect.sizeDelta;

            chestUIRect = chestUI.GetComponent<RectTransform>();
            chestUIStartPos = chestUIRect.anchoredPosition;
            chestUIStartSize = chestUIRect.localScale;
        }

        /// <summary>
        /// If the overlay is destroyed while shown, the scroll lock is released here. Each link of
        /// the GameMaster chain is checked, so nothing happens if any of them is missing.
        /// </summary>
        void OnDestroy() {
            if (GameMaster.instance != null && GameMaster.instance.pmc != null && GameMaster.instance.pmc.mainMenu != null){
                GameMaster.instance.pmc.mainMenu.SetScrollLock(false, -40);
            }
        }

        /// <summary>
        /// Prepares the overlay for a new battle. It resets every rect and the dimmer that the last
        /// run changed, then snapshots the player values that the reward phase will later count up
        /// from.
        /// </summary>
        public void Initialize(Player player){
            //Reset anchors and scales that were modified in the animation
            towerLeftShieldRect.anchoredPosition = towerLeftShieldStartPos;
            towerLeftShieldRect.sizeDelta = towerLeftShieldStartSize;
            towerRightShieldRect.anchoredPosition = towerRightShieldStartPos;
            towerRightShieldRect.sizeDelta = towerRightShieldStartSize;
            castleShieldRect.anchoredPosition = castleShieldStartPos;
            castleShieldRect.sizeDelta = castleShieldStartSize;
            chestUIRect.anchoredPosition = chestUIStartPos;
            chestUIRect.localScale = chestUIStartSize;
            dimmer.color = new Color(0f, 0f, 0f, 0f);

            // Finds the first null slot. For example, slots [chest, null, null, chest] give 1; a
            // full set leaves -1.
            openChestSlot = -1;
            for (int i = 0; i < player.PlayerProgress.CurrentChests.Length; i++){
                if (player.PlayerProgress.CurrentChests[i] == null){
                    openChestSlot = i;
                    break;
                }
            }
            ChampionChestPoints = player.ChampionChestPoints;
            ChampionChestCount = player.ChampionChestCount;
            ChampionChestRarityBump = player.ChampionChestRarityBump;
            prevVictoryPoints = player.PlayerProgress.VictoryPoints;
            prevGoldAmount = player.PlayerProgress.Gold;

            // Baseline for the rune point gain that AnimateRewards calculates; permanent points
            // are included, so either kind of gain counts.
            runePoints = player.Season.RunePoints + player.PlayerProgress.PermanentRunePoints;
            // Initialize leaves the overlay hidden, so ShowUI has to be called separately before
            // the animation can be seen.
            HideUI();
        }

        /// <summary>
        /// Builds the first phase: dim the screen, swap the end-game screen's shields and chest for
        /// this overlay's copies at the same spots, move them into the resting layout, then exit
        /// the battle. It also fixes objectivesComplete and chestReceived for AnimateRewards.
        /// </summary>
        public void AnimateEndGame(EndGameUI endGameUI, int playerObjectivesComplete, int chestId){
            try{
                // Everything starts hidden; only the shields and chest earned below are made
                // visible again.
                towerLeftShield.alpha = 0;
                towerRightShield.alpha = 0;
                castleShield.alpha = 0;
                chestUI.gameObject.SetActive(false);
                objectivesComplete = playerObjectivesComplete;

                Sequence seq = DOTween.Sequence();

                //Do a dim fade in
                dimmer.color = new Color(0f, 0f, 0f, 0f);
                // The fade is appended first, so the shield moves inserted at 0.03 to 0.09 seconds
                // play while the screen is still darkening.
                Tweener dimmerFade = dimmer.DOFade(1, 0.5f);
                seq.Append(dimmerFade);

                //Initialize variables
                RectTransform endGameUIRect = endGameUI.GetComponent<RectTransform>();

                //Championships chest cannot be rewarded when you are in a queue period
                if (GameMaster.instance.pmc != null && GameMaster.instance.pmc.player.ChampionChestCount < 1){
                    // A NextChampionChest time that is still ahead of client UTC time zeroes the
                    // objectives; a time that has passed leaves the count as it was received.
                    if ((GameMaster.instance.pmc.player.NextChampionChest - GameMaster.instance.ClientTimeUTC()).TotalSeconds > 0){
                        objectivesComplete = 0;
                    }
                }
                // In a friendly battle the objectives are dropped whatever the earlier check
                // decided.
                if (inFriendlyBattle){
                    objectivesComplete = 0; //Only user rewards
                    inFriendlyBattle = false;
                }

                // Shields are shown only for a relay-coordinated game with at least one objective.
                // Every other case falls to the else branch and zeroes the count, so
                // AnimateRewards takes its no-shield path.
                if (objectivesComplete > 0 && GameCoordinator.instance as BattleRelayGameCoordinator != null) {
                    //SHIELDS
                    RectTransform endGameTowerLeftRect = endGameUI.playerTowerLeft.GetComponent<RectTransform>();
                    RectTransform endGameTowerRightRect = endGameUI.playerTowerRight.GetComponent<RectTransform>();
                    RectTransform endGameCastleRect = endGameUI.playerCastle.GetComponent<RectTransform>();

                    // Reparenting first makes the anchoredPosition values read next relative to
                    // endGameUIRect, and the overlay shields start from those values.
                    endGameTowerLeftRect.SetParent(endGameUIRect);
                    endGameTowerRightRect.SetParent(endGameUIRect);
                    endGameCastleRect.SetParent(endGameUIRect);

                    towerLeftShieldRect.anchoredPosition = endGameTowerLeftRect.anchoredPosition;
                    towerLeftShieldRect.localRotation = endGameTowerLeftRect.localRotation;

                    towerRightShieldRect.anchoredPosition = endGameTowerRightRect.anchoredPosition;
                    towerRightShieldRect.localRotation = endGameTowerRightRect.localRotation;

                    castleShieldRect.anchoredPosition = endGameCastleRect.anchoredPosition;
                    // The castle copies its size, while the towers copy their rotation; the towers
                    // are turned back to zero rotation by the DORotate tweens below.
                    castleShieldRect.sizeDelta = endGameCastleRect.sizeDelta;

                    // Reaching this point means at least one objective, so the left tower shield
                    // is always shown; the originals are hidden so that only the overlay copies
                    // can be seen.
                    towerLeftShield.alpha = 1;
                    endGameTowerLeftRect.gameObject.SetActive(false);
                    endGameTowerRightRect.gameObject.SetActive(false);
                    endGameCastleRect.gameObject.SetActive(false);

                    // The resting x depends on the count. With a start x of -200, one objective
                    // centres the shield at 0, two put it at -100, and three put it at -200. The
                    // right tower mirrors this, so the shields stay spread evenly.
                    Vector2 towerLeftEndValue = new Vector2(0, towerLeftShieldStartPos.y);
                    if (objectivesComplete > 1) {
                        towerLeftEndValue = new Vector2(towerLeftShieldStartPos.x * 0.5f, towerLeftShieldStartPos.y);
                    }
                    if (objectivesComplete > 2) {
                        towerLeftEndValue = towerLeftShieldStartPos;
                    }
                    Tweener towerLeftMove = towerLeftShieldRect.DOAnchorPos(towerLeftEndValue, endGameMoveDuration).SetEase(endGameMoveEase);
                    Tweener towerLeftRotate = towerLeftShieldRect.DORotate(Vector3.zero, endGameMoveDuration).SetEase(endGameMoveEase);
                    // Start times are staggered at 0.03, 0.06 and 0.09 seconds for the left tower,
                    // castle and right tower.
                    seq.Insert(0.03f, towerLeftMove);
                    seq.Insert(0.03f, towerLeftRotate);

                    if (objectivesComplete > 1) {
                        towerRightShield.alpha = 1;
                        Vector2 towerRightEndValue = new Vector2(towerRightShieldStartPos.x * 0.5f, towerRightShieldStartPos.y);
                        if (objectivesComplete > 2) {
                            towerRightEndValue = towerRightShieldStartPos;
                        }
                        // The castle shield appears and moves only when all three objectives are
                        // complete.
                        if (objectivesComplete > 2) {
                            castleShield.alpha = 1;
                            Tweener castleMove = castleShieldRect.DOAnchorPos(castleShieldStartPos, endGameMoveDuration).SetEase(endGameMoveEase);
                            Tweener castleScale = castleShieldRect.DOSizeDelta(castleShieldStartSize, endGameMoveDuration).SetEase(endGameMoveEase);
                            seq.Insert(0.06f, castleMove);
                            seq.Insert(0.06f, castleScale);
                        }
                        Tweener towerRightMove = towerRightShieldRect.DOAnchorPos(towerRightEndValue, endGameMoveDuration).SetEase(endGameMoveEase);
                        Tweener towerRightRotate = towerRightShieldRect.DORotate(Vector3.zero, endGameMoveDuration).SetEase(endGameMoveEase);
                        seq.Insert(0.09f, towerRightMove);
                        seq.Insert(0.09f, towerRightRotate);
                    }
                }
                else{
                    objectivesComplete = 0;
                }

                // Any non-zero chestId means a chest was awarded, but the sprite is chosen from
                // endGameUI.rewardChestId.
                if (chestId != 0) {
                    //Chest
                    RectTransform endGameChestRect = endGameUI.chestUI.GetComponent<RectTransform>();

                    endGameChestRect.SetParent(endGameUIRect);
                    chestReceived = true;
                    chestUI.gameObject.SetActive(true);
                    // ReplaceChestUI returns the chest component to use from now on, and the field
                    // is reassigned. That is why chestUIRect is fetched again, and why
                    // AnimateRewards moves the replacement.
                    chestUI = SpriteManager.instance.ReplaceChestUI(endGameUI.rewardChestId, 0, chestUI);
                    chestUIRect = chestUI.GetComponent<RectTransform>();
                    chestUIRect.anchoredPosition = endGameChestRect.anchoredPosition;
                    chestUIRect.localScale = endGameChestRect.localScale;
                    endGameChestRect.gameObject.SetActive(false);

                    // The chest moves from where it sat on the end-game screen back to its
                    // position and scale recorded in Awake.
                    Tweener chestMoveX = chestUIRect.DOAnchorPosX(chestUIStartPos.x, endGameMoveDuration).SetEase(endGameChestXMoveEase);
                    Tweener chestMoveY = chestUIRect.DOAnchorPosY(chestUIStartPos.y, endGameMoveDuration).SetEase(endGameChestYMoveEase);
                    Tweener chestScale = chestUIRect.DOScale(chestUIStartSize, endGameMoveDuration).SetEase(endGameMoveEase);

                    // When shields are on screen, Join starts the chest with the last shield move
                    // inserted. When there are none, Append makes it wait until the dim fade is
                    // over.
                    if (objectivesComplete > 0){
                        seq.Join(chestMoveX);
                        seq.Join(chestMoveY);
                    }
                    else{
                        seq.Append(chestMoveX);
                        seq.Join(chestMoveY);
                    }
                    seq.Join(chestScale);
                }
                else {
                    chestReceived = false;
                }
                
                // The closing callback runs after every move. In the first or second tutorial
                // match a non-victory hides the overlay; otherwise the overlay stays up for
                // AnimateRewards while the battle exits and replay headers reload.
                loadingText.alpha = 0;
                seq.AppendCallback(() => {
                    try{
                        if (TutorialUI.instance != null){
                            if (TutorialUI.activeTutorial == Tutorial.TutorialFirstMatch || TutorialUI.activeTutorial == Tutorial.TutorialSecondMatch){
                                if (!victory){
                                    HideUI();
                                }
                            }
                        }
                        Debug.Log("**Calling Exit Battle: " + Time.time);
                        endGameUI.ExitBattle();
                        GameMaster.instance.pmc.mainMenu.battleScreen.replayPopup.LoadReplayHeaders();
                    }
                    catch(Exception e){
                        Debug.LogWarning(string.Format("VictoyRewardException Y {0}", e));
                        HideUI();
                    }
                });

                seq.Play();
            }
            catch (Exception ex){
                Debug.LogWarning(string.Format("VictoyRewardException Z {0}", ex));
                HideUI();
            }
        }

        /// <summary>
        /// Builds the second phase: fade out the dim, fly the shields into the champion chest
        /// shield and split the rune point gain across flying icons, move the chest into its slot,
        /// then run the victory point and gold count-ups and end the reward sequence. It reads
        /// objectivesComplete, chestReceived and chestUI as AnimateEndGame left them.
        /// </summary>
        public void AnimateRewards(BattleScreenUI battleScreenUI){
            try{
                Debug.Log("**Animating Rewards: " + Time.time);
                Sequence seq = DOTween.Sequence();

                bool showingChallengeProgress = false;
                // On tier page 4, when challenge progress is visible, its shield and rune icons
                // become the targets. The pending win, loss and open flags are also set there for
                // the challenge UI.
                if (GameMaster.instance.pmc.mainMenu.currentTierPage == 4 && ChallengesUI.instance.challengeProgressUI.gameObject.activeInHierarchy){
                    showingChallengeProgress = true;
                    if (victory) {
                        ChallengesUI.instance.challengeProgressUI.victoryPending = true;
                    } else if (defeat){
                        ChallengesUI.instance.challengeProgressUI.lossPending = true;
                    }
                    ChallengesUI.instance.challengeProgressUI.openPending = true;
                    ChallengesUI.instance.ShowChallengeProgress(false);
                }

                bool runePointsAwarded = false;
                Vector2 runePointTargetAnchoredPosition = Vector2.zero;
                Player player = GameMaster.instance.pmc.player;
                // Gain since Initialize. For example, a baseline of 40 and a current total of 47
                // give 7; a gain of zero or less shows no rune icons at all.
                int runePointGain = player.Season.RunePoints + player.PlayerProgress.PermanentRunePoints - runePoints;
                if (player != null && runePointGain > 0) { //Rune Point Animations
                    runePointsAwarded = true;

                    RectTransform runePointIcon = battleScreenUI.runePointIcon;
                    if (showingChallengeProgress) {
                        ChallengesUI.instance.challengeProgressUI.ShowRunePoints();
                        runePointIcon = ChallengesUI.instance.challengeProgressUI.runePointsIcon;

                        if (objectivesComplete <= 0){
                            ChallengesUI.instance.challengeProgressUI.championChestProgressUI.gameObject.SetActive(false);
                        }
                    }

                    // Canvas layout is forced up to date first. The target is then dropped into
                    // the icon at a zero offset and moved back with its world position kept, so
                    // its anchoredPosition becomes the icon's position in this overlay.
                    Canvas.ForceUpdateCanvases();
                    runePointTargetRect.SetParent(runePointIcon);
                    runePointTargetRect.anchoredPosition = Vector2.zero;
                    runePointTargetRect.SetParent(transform, true);
                    runePointTargetAnchoredPosition = runePointTargetRect.anchoredPosition;

                    //Refresh rune point label to previous value so it doesnt change upon visibility of BattleScreenUI
                    battleScreenUI.RefreshRunePoints(runePoints, false);
                }
                else{ //Do not want to show the points at all
                    // With no gain, the challenge progress rune counter is switched off rather
                    // than animated.
                    if (showingChallengeProgress){
                        ChallengesUI.instance.challengeProgressUI.runePointsUI.gameObject.SetActive(false);
                    }
                }

                //Fade out dimmer
                Tweener dimmerFade = dimmer.DOFade(0f, 0.5f);
                seq.Append(dimmerFade);

                // The label and header are put back to their pre-battle values, so the count-ups
                // appended later visibly start from there.
                battleScreenUI.victoryPointAmtLabel.text = prevVictoryPoints.ToString("N0");
                HeaderStatAnimationUI.instance.SetGoldUI(prevGoldAmount);

                // The gain is split into shares, with the remainder carried by the last one. With
                // 2 objectives and a gain of 7, the shares are 3 and 4. With no objectives and a
                // gain of 10, three icons carry 3, 3 and 4. With no objectives and a gain of 3 or
                // less, each icon carries 1.
                int runePointsPerObjective = 0;
                int runePointsLastObjective = 0;
                if (objectivesComplete <= 0 && runePointGain <= 3){
                    runePointsPerObjective = 1;
                    runePointsLastObjective = 1;
                }
                else if (objectivesComplete <= 0){
                    runePointsPerObjective = runePointGain / 3;
                    runePointsLastObjective = runePointGain - runePointsPerObjective * 2;
                }
                else{
                    runePointsPerObjective = runePointGain / objectivesComplete;
                    runePointsLastObjective = runePointGain - runePointsPerObjective * (objectivesComplete - 1);
                }

                //Animate Shields into ChampionChest
                if (objectivesComplete > 0) {
                    // The shields fly to the battle screen's champion chest shield, or to the
                    // challenge progress one when that view is showing.
                    RectTransform endProgressRect = battleScreenUI.championChestShield;
                    if (showingChallengeProgress) {
                        ChallengesUI.instance.challengeProgressUI.ShowChampionChestProgress();
                        endProgressRect = ChallengesUI.instance.challengeProgressUI.championChestShield;
                    }

                    Canvas.ForceUpdateCanvases();
                    // The measurement takes the target's anchoredPosition within the shield's
                    // parent, then converts it into this overlay's space with the world position
                    // kept.
                    shieldTargetRect.SetParent(endProgressRect.parent);
                    shieldTargetRect.anchoredPosition = endProgressRect.anchoredPosition;
                    shieldTargetRect.SetParent(transform, true);
                    Vector2 shieldTargetPosition = shieldTargetRect.anchoredPosition;

                    // The right tower always leaves at 0.5 seconds and the castle at 0.75, so the
                    // left tower leaves last: at 0.5, 0.75 or 1 second for one, two or three
                    // objectives.
                    float towerLeftMoveWait = 0.5f;
                    if (objectivesComplete > 1){
                        towerLeftMoveWait = 0.75f;
                    }
                    if (objectivesComplete > 2){
                        towerLeftMoveWait = 1f;
                    }
                    // On landing, the shield hides, adds one champion chest point and refreshes
                    // the battle screen chest progress.
                    Tweener towerLeftMove = towerLeftShieldRect.DOAnchorPos(shieldTargetPosition, battleScreenMoveDuration).SetEase(battleScreenMoveEase).OnComplete(
                        delegate
                        {
                            try{
                                towerLeftShield.alpha = 0;
                                ChampionChestPoints++;
                                battleScreenUI.RefreshChampionChest(true);
                            }
                            catch(Exception e){
                                Debug.LogWarning(string.Format("VictoyRewardException -4 {0}", e));
                                HideUI();
                                battleScreenUI.EndVictoryRewardSequence();
                            }
                        });
                    seq.Insert(towerLeftMoveWait, towerLeftMove);

                    // Join starts the shrink together with the move that was just inserted.
                    Tweener towerLeftScale = towerLeftShieldRect.DOSizeDelta(shieldTargetScale, battleScreenMoveDuration).SetEase(battleScreenScaleEase);
                    seq.Join(towerLeftScale);

                    // Counts the rune points still in flight. Each icon adds its share when it is
                    // scheduled and subtracts it when it lands, so the count returns to 0 after
                    // every icon has landed.
                    BattleScreenUI.pendingRunePoints = 0;
                    if (runePointsAwarded){
                        RectTransform runePointUI = Instantiate(runePrefab, transform);
                        // The left tower's icon carries the remainder share only when it is the
                        // single objective.
                        BattleScreenUI.pendingRunePoints += (objectivesComplete == 1) ? runePointsLastObjective : runePointsPerObjective;
                        runePointUI.anchoredPosition = towerLeftShieldRect.anchoredPosition;
                        // One sibling index below the shield draws the icon behind the shield, so
                        // the icon shows once the shield moves away.
                        runePointUI.SetSiblingIndex(towerLeftShieldRect.GetSiblingIndex() - 1);
                        Tweener runePointMove = runePointUI.DOAnchorPos(runePointTargetAnchoredPosition, battleScreenMoveDuration).SetEase(battleScreenMoveEase).OnComplete(
                            delegate
                            {
                                try{
                                    runePointUI.GetComponentInChildren<Image>().enabled = false;
                                    runePointUI.GetComponentInChildren<ParticleSystem>().Stop();
                                    runePoints += (objectivesComplete == 1) ? runePointsLastObjective : runePointsPerObjective;
                                    battleScreenUI.RefreshRunePoints(runePoints, true);
                                    BattleScreenUI.pendingRunePoints -= (objectivesComplete == 1) ? runePointsLastObjective : runePointsPerObjective;
                                }
                                catch(Exception e){
                                    Debug.LogWarning(string.Format("VictoyRewardException -3 {0}", e));
                                    HideUI();
                                    battleScreenUI.EndVictoryRewardSequence();
                                }
                            });
                        seq.Join(runePointMove);

                        // The lifetime matches this icon's start time plus its flight, plus
                        // runeDestroyDelay so its particles can finish.
                        Destroy(runePointUI.gameObject, towerLeftMoveWait + battleScreenMoveDuration + runeDestroyDelay);
                    }

                    if (objectivesComplete > 1){
                        Tweener towerRightMove = towerRightShieldRect.DOAnchorPos(shieldTargetPosition, battleScreenMoveDuration).SetEase(battleScreenMoveEase).OnComplete(
                            delegate
                            {
                                try{
                                    towerRightShield.alpha = 0;
                                    ChampionChestPoints++;
                                    battleScreenUI.RefreshChampionChest(true);
                                }
                                catch(Exception e){
                                    Debug.LogWarning(string.Format("VictoyRewardException -2 {0}", e));
                                    HideUI();
                                    battleScreenUI.EndVictoryRewardSequence();
                                }
                            });
                        // The right tower's icon below carries the remainder share when exactly
                        // two objectives are complete.
                        seq.Insert(0.5f, towerRightMove);

                        Tweener towerRightScale = towerRightShieldRect.DOSizeDelta(shieldTargetScale, battleScreenMoveDuration).SetEase(battleScreenScaleEase);
                        seq.Join(towerRightScale);

                        if (runePointsAwarded){
                            BattleScreenUI.pendingRunePoints += (objectivesComplete == 2) ? runePointsLastObjective : runePointsPerObjective;
                            RectTransform runePointUI = Instantiate(runePrefab, transform);
                            runePointUI.anchoredPosition = towerRightShieldRect.anchoredPosition;
                            runePointUI.SetSiblingIndex(towerRightShieldRect.GetSiblingIndex() - 1);
                            Tweener runePointMove = runePointUI.DOAnchorPos(runePointTargetAnchoredPosition, battleScreenMoveDuration).SetEase(battleScreenMoveEase).OnComplete(
                                delegate
                                {
                                    try{
                                        runePointUI.GetComponentInChildren<Image>().enabled = false;
                                        runePointUI.GetComponentInChildren<ParticleSystem>().Stop();
                                        runePoints += (objectivesComplete == 2) ? runePointsLastObjective : runePointsPerObjective;
                                        battleScreenUI.RefreshRunePoints(runePoints, true);
                                        BattleScreenUI.pendingRunePoints -= (objectivesComplete == 2) ? runePointsLastObjective : runePointsPerObjective;
                                    }
                                    catch(Exception e){
                                        Debug.LogWarning(string.Format("VictoyRewardException-1 {0}", e));
                                        HideUI();
                                        battleScreenUI.EndVictoryRewardSequence();
                                    }
                                });
                            seq.Join(runePointMove);
                            // Uses 0.5 seconds because that is the fixed start time of the right
                            // tower move that this icon joins.
                            Destroy(runePointUI.gameObject, 0.5f + battleScreenMoveDuration + runeDestroyDelay);
                        }

                        if (objectivesComplete > 2){
                            Tweener castleMove = castleShieldRect.DOAnchorPos(shieldTargetPosition, battleScreenMoveDuration).SetEase(battleScreenMoveEase).OnComplete(
                                delegate
                                {
                                    try{
                                        castleShield.alpha = 0;
                                        ChampionChestPoints++;
                                        battleScreenUI.RefreshChampionChest(true);
                                    }
                                    catch(Exception e){
                                        Debug.LogWarning(string.Format("VictoyRewardException 0 {0}", e));
                                        HideUI();
                                        battleScreenUI.EndVictoryRewardSequence();
                                    }
                                });
                            // The castle leaves at 0.75 seconds, and its icon carries the
                            // remainder share when all three objectives are complete.
                            seq.Insert(0.75f, castleMove);

                            Tweener castleScale = castleShieldRect.DOSizeDelta(shieldTargetScale, battleScreenMoveDuration).SetEase(battleScreenScaleEase);
                            seq.Join(castleScale);

                            if (runePointsAwarded){
                                BattleScreenUI.pendingRunePoints += (objectivesComplete == 3) ? runePointsLastObjective : runePointsPerObjective;
                                RectTransform runePointUI = Instantiate(runePrefab, transform);
                                runePointUI.anchoredPosition = castleShieldRect.anchoredPosition;
                                runePointUI.SetSiblingIndex(castleShieldRect.GetSiblingIndex() - 1);
                                Tweener runePointMove = runePointUI.DOAnchorPos(runePointTargetAnchoredPosition, battleScreenMoveDuration).SetEase(battleScreenMoveEase).OnComplete(
                                    delegate
                                    {
                                        try{
                                            runePointUI.GetComponentInChildren<Image>().enabled = false;
                                            runePointUI.GetComponentInChildren<ParticleSystem>().Stop();
                                            runePoints += (objectivesComplete == 3) ? runePointsLastObjective : runePointsPerObjective;
                                            battleScreenUI.RefreshRunePoints(runePoints, true);
                                            BattleScreenUI.pendingRunePoints -= (objectivesComplete == 3) ? runePointsLastObjective : runePointsPerObjective;
                                        }
                                        catch(Exception e){
                                            Debug.LogWarning(string.Format("VictoyRewardException 1 {0}", e));
                                            HideUI();
                                            battleScreenUI.EndVictoryRewardSequence();
                                        }
                                    });
                                seq.Join(runePointMove);
                                Destroy(runePointUI.gameObject, 0.75f + battleScreenMoveDuration + runeDestroyDelay);
                            }
                        }
                    }
                }
                else {
                    // Without shields there is no champion chest progress to show, so the battle
                    // screen's pending update is cancelled before any rune icons are built.
                    battleScreenUI.CancelPendingChampionChestUpdate();

                    if (runePointsAwarded){
                        // At most three icons are built, each starting where a shield would have
                        // rested. A gain of 1 uses the centre; a gain of 2 uses the half-spread
                        // tower spots; a gain of 3 or more uses left tower, castle, then right
                        // tower.
                        int points = Math.Min(runePointGain, 3);
                        for (int i = 0; i < points; i++){
                            bool isLastPoint = (i == points - 1);
                            Vector2 runePointStartAnchoredPosition = Vector2.zero;
                            switch (i){
                                case 0:
                                    if (runePointGain > 2) {
                                        runePointStartAnchoredPosition = towerLeftShieldStartPos;
                                    } else if (runePointGain > 1) {
                                        runePointStartAnchoredPosition = new Vector2(towerLeftShieldStartPos.x * 0.5f, towerLeftShieldStartPos.y);
                                    } else {
                                        runePointStartAnchoredPosition = new Vector2(0f, towerLeftShieldStartPos.y);
                                    }
                                    break;
                                case 1:
                                    //Rune Point value 3 goes in order of TowerLeft, Castle then TownRight
                                    if (runePointGain > 2){
                                        runePointStartAnchoredPosition = castleShieldStartPos;
                                    }
                                    else{
                                        runePointStartAnchoredPosition = new Vector2(towerRightShieldStartPos.x * 0.5f, towerRightShieldStartPos.y);
                                    }
                                    break;
                                case 2:
                                    runePointStartAnchoredPosition = towerRightShieldStartPos;
                                    break;
                            }

                            // Only the final icon carries the remainder share, so the shares still
                            // add up to the whole gain.
                            BattleScreenUI.pendingRunePoints += (isLastPoint) ? runePointsLastObjective : runePointsPerObjective;
                            RectTransform runePointUI = Instantiate(runePrefab, transform);
                            runePointUI.anchoredPosition = runePointStartAnchoredPosition;

                            Image runePointImage = runePointUI.GetComponentInChildren<Image>();
                            // Icons begin transparent and fade in over 0.4 seconds from 0.5
                            // seconds, because no shield was there to cover them.
                            runePointImage.color = new Color(1, 1, 1, 0);
                            Tweener alphaFade = runePointImage.DOColor(Color.white, 0.4f);
                            seq.Insert(0.5f, alphaFade);

                            Tweener runePointMove = runePointUI.DOAnchorPos(runePointTargetAnchoredPosition, battleScreenMoveDuration).SetEase(battleScreenMoveEase).OnComplete(
                                delegate
                                {
                                    try{
                                        runePointUI.GetComponentInChildren<Image>().enabled = false;
                                        runePointUI.GetComponentInChildren<ParticleSystem>().Stop();
                                        runePoints += (isLastPoint) ? runePointsLastObjective : runePointsPerObjective;
                                        battleScreenUI.RefreshRunePoints(runePoints, true);
                                        BattleScreenUI.pendingRunePoints -= (isLastPoint) ? runePointsLastObjective : runePointsPerObjective;
                                    }
                                    catch(Exception e){
                                        Debug.LogWarning(string.Format("VictoyRewardException 2 {0}", e));
                                        HideUI();
                                        battleScreenUI.EndVictoryRewardSequence();
                                    }
                                });
                            // Flights start at 0.5, 0.75 and 1 second for icons 0, 1 and 2, and
                            // each destroy time follows the same offset.
                            float waitTime = 0.5f + i * 0.25f;
                            seq.Insert(waitTime, runePointMove);

                            Destroy(runePointUI.gameObject, waitTime + battleScreenMoveDuration + runeDestroyDelay);
                        }
                    }
                }

                // The slot's chest position is measured with the same reparenting trick, using the
                // slot chosen by Initialize.
                if (chestReceived) {
                    chestTargetRect.SetParent(battleScreenUI.chests[openChestSlot].chestParent);
                    chestTargetRect.anchoredPosition = battleScreenUI.chests[openChestSlot].chestUI.GetComponent<RectTransform>().anchoredPosition;
                    chestTargetRect.SetParent(transform, true);

                    // When the X move ends, the overlay chest is hidden and the real slot is
                    // initialized, so the chest seems to settle into the slot.
                    Tweener chestMoveX = chestUIRect.DOAnchorPosX(chestTargetRect.anchoredPosition.x, battleScreenMoveDuration).SetEase(battleScreenMoveEaseX).OnComplete(
                        delegate
                        {
                            try{
                                chestUI.gameObject.SetActive(false);
                                battleScreenUI.InitializeChestSlot(openChestSlot, true);
                            }
                            catch(Exception e){
                                Debug.LogWarning(string.Format("VictoyRewardException 3 {0}", e));
                                HideUI();
                                battleScreenUI.EndVictoryRewardSequence();
                            }
                        });
                    // Append starts the chest only after every shield and icon move above has
                    // finished.
                    seq.Append(chestMoveX);
                    Tweener chestMoveY = chestUIRect.DOAnchorPosY(chestTargetRect.anchoredPosition.y, battleScreenMoveDuration).SetEase(battleScreenMoveEaseY);
                    seq.Join(chestMoveY);
                    // The chest scales to match the slot's own chest, so it does not jump in size
                    // when the swap happens.
                    Tweener chestScale = chestUIRect.DOScale(battleScreenUI.chests[openChestSlot].chestUI.transform.localScale, battleScreenMoveDuration).SetEase(battleScreenMoveEaseY);
                    seq.Join(chestScale);
                }

                // After the shields and chest, the victory point label counts up from the
                // pre-battle value.
                seq.AppendCallback(() => {
                    try{
                        battleScreenUI.DoVictoryPointChange(prevVictoryPoints);
                    }
                    catch(Exception e){
                        Debug.LogWarning(string.Format("VictoyRewardException 4 {0}", e));
                        HideUI();
                        battleScreenUI.EndVictoryRewardSequence();
                    }
                });

                //Gold Animation
                float increaseDuration = battleScreenUI.GetGoldIncreaseDuration(prevGoldAmount);
                if (increaseDuration > 0) {
                    seq.AppendInterval(0.5f);
                    seq.AppendCallback(() => {
                        try{
                            // The target is the pre-battle gold plus any pending one-time
                            // challenge reward, including the gold in each of its chest payloads.
                            // For example, 1000 plus a reward of 50 with payloads of 20 and 30
                            // gives 1100.
                            int goldToBeAdded = 0;
                            if (ChallengeProgressUI.pendingOneTimeReward != null)
                            {
                                goldToBeAdded += ChallengeProgressUI.pendingOneTimeReward.GoldAwarded;
                                if(ChallengeProgressUI.pendingOneTimeReward.ChestPayloads != null)
                                {
                                    foreach(ChestOpenPayload chestOpenPayload in ChallengeProgressUI.pendingOneTimeReward.ChestPayloads)
                                    {
                                        goldToBeAdded += chestOpenPayload.Reward.Gold;
                                    }
                                }
                            }
                            battleScreenUI.DoGoldIncrease(prevGoldAmount + goldToBeAdded);
                        }
                        catch(Exception e){
                            Debug.LogWarning(string.Format("VictoyRewardException 5 {0}", e));
                            HideUI();
                            battleScreenUI.EndVictoryRewardSequence();
                        }
                    });
                    // The interval keeps the closing callback from running until the gold count-up
                    // has had its full duration.
                    seq.AppendInterval(increaseDuration);
                }
                else{ //Gold didnt change, so we need to clean up the update pending flag
                    battleScreenUI.pendingHeaderUpdate = false;
                }

                // The last step hides the challenge progress rune and champion displays, plays the
                // challenge win or loss, ends the battle screen sequence and hides the overlay.
                seq.AppendCallback(() => {
                    try{
                        if (showingChallengeProgress){
                            ChallengesUI.instance.challengeProgressUI.HideChampionChestProgress();
                            ChallengesUI.instance.challengeProgressUI.HideRunePoints();

                            if (victory) {
                                ChallengesUI.instance.challengeProgressUI.AnimateWin();
                            } else if (defeat) {
                                ChallengesUI.instance.challengeProgressUI.AnimateLoss();
                            }
                        }

                        Debug.Log("endvictorysequencestart");
                        battleScreenUI.EndVictoryRewardSequence();
                        Debug.Log("endvictorysequenceend");
                        HideUI();
                    }
                    catch(Exception e){
                        Debug.LogWarning(string.Format("VictoyRewardException 6 {0}", e));
                        HideUI();
                        battleScreenUI.EndVictoryRewardSequence();
                    }
                });

                seq.Play();
            }
            catch(Exception ex){
                Debug.LogWarning(string.Format("VictoyRewardException 7 {0}", ex));
                HideUI();
            }
        }

        /// <summary>
        /// The tier animation wait flag is set on every call. The scroll lock and activation happen
        /// only when the object is inactive, so repeated calls do not lock the scroll twice.
        /// </summary>
        public void ShowUI(){
            TierUI.tierChangeAnimationWait = true;
            if(!gameObject.activeSelf) {
                GameMaster.instance.pmc.mainMenu.SetScrollLock(true, -40);
                gameObject.SetActive(true);
                visible = true;
            }
        }

        /// <summary>
        /// Mirrors ShowUI: the wait flag is always cleared, while the object is deactivated and the
        /// scroll lock released only if it was active. Many error paths call this, so repeated
        /// calls have to leave the state unchanged.
        /// </summary>
        public void HideUI(){
            TierUI.tierChangeAnimationWait = false;
            if(gameObject.activeSelf) {
                gameObject.SetActive(false);
                visible = false;
                GameMaster.instance.pmc.mainMenu.SetScrollLock(false, -40);
            }
        }
    }
}
