/*
 * Drives the visuals of a capture point unit: the flag material and team emitters, a row of
 * occupant markers, a health bar, an armor bar and icon, and sandbag groups that rise or sink with
 * armor. Init builds the markers from the unit's CapturePointEffect, starts neutral, turns the UI
 * around for a non-zero local player and sinks every sandbag. After that, Update mirrors
 * occupants, health and armor each frame, and TickEffect applies the owning team's colors. A
 * static toggle lets all instances hide their UI together, and each instance applies it in its own
 * Update.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    public class CapturePointEffectVisualizer : UnitEffectVisualizer
    {
        public MeshRenderer flagMesh; 
        public Material[] flagMaterials;  // first two are for team sides, the third is neutral
        public Transform uiTransform;
        public Image healthBar;
        public Image armorBackground;
        public Image armorBar;
        public Color[] armorBarColors;
        public Image armorIcon;
        /// <summary>
        /// Four sprites are read, from index 0 for the healthiest state to index 3 for the weakest.
        /// </summary>
        public Sprite[] armorIconLevels;
        public RectTransform markerRoot;
        public CapturePointOccupantMarker baseMarker;
        public float markerPadding;
        /// <summary>
        /// Group i is raised once the armor level reaches i, so groups fill from index 0 upward.
        /// </summary>
        public Transform[] sandbagRoots;
        public float sandbagsSinkDepth;
        /// <summary>
        /// One duration, in seconds, is used for both rising and sinking moves.
        /// </summary>
        public float sandbagsSinkDuration;
        public AnimationCurve sandbagsRiseCurve;
        public AnimationCurve sandbagsSinkCurve;

        Unit _unit;
        CapturePointEffect capturePointEffect;
        /// <summary>
        /// Slot i shows occupant i of the capture point effect. Slot 0 is baseMarker itself and the
        /// rest are clones.
        /// </summary>
        CapturePointOccupantMarker[] occupantMarkers;

        /// <summary>
        /// Armor levels run from -1 (no armor) to 3 (above three quarters). Both start at -1 to
        /// match the sunk sandbags that Init sets up.
        /// </summary>
        int nextArmorLevel = -1;
        int currentArmorLevel = -1;

        static bool visualizerDisableTrigger { get; set; } = false;
        /// <summary>
        /// Holds the last toggle value this instance applied, and is compared against the static
        /// trigger to detect a change.
        /// </summary>
        bool visualizersDisabled { get; set; } = false;

        public override void Init(Unit unit)
        {
            base.Init(unit);
            _unit = unit;

            capturePointEffect = unit.GetAlwaysUpdateEffect<CapturePointEffect>();
            RectTransform rect = baseMarker.GetComponent<RectTransform>();

            //instantiate occupant markers
            // setting up a new array for readability
            occupantMarkers = new CapturePointOccupantMarker[capturePointEffect.maxOccupants];
            // Total row width is one marker width plus padding per slot. For example, 3 slots of
            // 40 with padding 10 give 150.
            float markerFullWidth = capturePointEffect.maxOccupants * (rect.sizeDelta.x + markerPadding);
            for (int i = 0; i < capturePointEffect.maxOccupants; i++)
            {
                if (i == 0)
                {
                    occupantMarkers[0] = baseMarker;
                }
                else
                {
                    occupantMarkers[i] = Instantiate(baseMarker, markerRoot);
                }
                // Slots are spaced from the right edge to the left edge, then shifted to centre on
                // zero. With a width of 150 and 3 slots, x is 75, 0 and -75.
                var markerPosX = Mathf.Lerp(markerFullWidth, 0, i / (float)(capturePointEffect.maxOccupants - 1)) - markerFullWidth / 2;
                occupantMarkers[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(markerPosX, 0);
                occupantMarkers[i].SetIcon(-1); // set no icon
            }

            // This must follow marker creation, since SetNeutral tints every entry of
            // occupantMarkers.
            SetNeutral();

            // find which team this is for, choose which side of the flag marker is up
            int localIndex = GameCoordinator.instance.gameSimulationContext.simulationManager.localPlayerIndex;
            // The UI is laid out for player index 0; any other local player gets it turned around.
            if (localIndex != 0)
            {
                FlipUI();
            }

            // start with all sandbags sunk.
            for (int i = 0; i < sandbagRoots.Length; i++)
            {
                // This matches currentArmorLevel's starting value of -1, so no move starts until
                // armor appears.
                sandbagRoots[i].localPosition = Vector3.down * sandbagsSinkDepth;
            }
        }

        void FlipUI()
        {
            // The UI makes half a turn around the vertical axis. Each marker's x is then negated,
            // which mirrors the row order within the rotated frame.
            uiTransform.Rotate(Vector3.up, 180f);

            for (int i = 0; i < occupantMarkers.Length; i++)
            {
                RectTransform rect = occupantMarkers[i].GetComponent<RectTransform>();
                rect.anchoredPosition = new Vector2(-rect.anchoredPosition.x, 0);
            }
        }

        public override void RemoveEffect()
        {
            base.RemoveEffect();
        }


        public override void UpdateEffect(Unit unit, long accumulatedMilliseconds)
        {
            base.UpdateEffect(unit, accumulatedMilliseconds);
        }

        // Global toggle for turning off the capture point UI elements;
        // each visualizer picks up the change in its own Update.
        public static void SetVisualizersDisabled(bool setDisabled)
        {
            visualizerDisableTrigger = setDisabled;
        }

        public void Update()
        {
            if(visualizerDisableTrigger != visualizersDisabled) // when the toggle has changed since this visualizer last saw it
            {
                visualizersDisabled = visualizerDisableTrigger;

                if(visualizerDisableTrigger)
                {
                    // Hiding clears the fills and colors as well as deactivating the marker
                    // parents.
                    for (int i = 0; i < occupantMarkers.Length; i++)
                    {
                        occupantMarkers[i].SetFill(0);
                        occupantMarkers[i].fill.color = new Vector4(0,0,0,0);
                        occupantMarkers[i].transform.parent.gameObject.SetActive(false);
                    }

                    healthBar.transform.parent.gameObject.SetActive(false);
                    healthBar.fillAmount = 0;
                    healthBar.color = new Vector4(0, 0, 0, 0);

                    armorBackground.gameObject.SetActive(false);
                    armorIcon.color = new Vector4(0, 0, 0, 0);
                }
                else
                {
                    // Re-enabling only reactivates objects and whitens the armor icon. Fills and
                    // bars are rewritten by the refresh below in the same frame, while team tints
                    // come back only through TickEffect or SetNeutral.
                    for (int i = 0; i < occupantMarkers.Length; i++)
                    {
                        occupantMarkers[i].transform.parent.gameObject.SetActive(true);
                    }

                    healthBar.transform.parent.gameObject.SetActive(true);
                    armorIcon.color = new Vector4(1, 1, 1, 1);
                }
                
            }

            if(!visualizerDisableTrigger)
            {
                //check if occupant numbers and images match
                for (int i = 0; i < occupantMarkers.Length; i++)
                {
                    // occupants is indexed alongside the markers, so it must hold at least
                    // maxOccupants entries. An empty slot hides the icon and empties the fill.
                    if (capturePointEffect.occupants[i] != null)
                    {
                        occupantMarkers[i].SetIcon(capturePointEffect.occupants[i].unitStatsModifier.unitStats.unitId);
                        // Life fractions are in thousandths, so 500 fills the marker halfway.
                        float fillValue = capturePointEffect.occupants[i].unitLife.currentLifeFraction / 1000f;
                        occupantMarkers[i].SetFill(fillValue);
                    }
                    else
                    {
                        occupantMarkers[i].SetIcon(-1);
                        occupantMarkers[i].SetFill(0);
                    }
                }

                healthBar.fillAmount = _unit.unitLife.currentLifeFraction / 1000f;
                // The armor background is shown only while some armor remains; at zero the whole
                // armor bar is hidden.
                if(_unit.unitLife.currentArmorFraction > 0)
                {
                    armorBackground.gameObject.SetActive(true);
                    armorBar.fillAmount = _unit.unitLife.currentArmorFraction / 1000f;
                }
                else
                {
                    armorBackground.gameObject.SetActive(false);
                }

                // The icon follows the larger of life and armor. Life 600 with armor 800 gives 0.8
                // and sprite 0, while 200 and 0 give 0.2 and sprite 3. The checks are strict, so
                // exactly 0.75 falls to sprite 1.
                if(Mathf.Max(_unit.unitLife.currentLifeFraction, _unit.unitLife.currentArmorFraction) / 1000f > 0.75f)
                {
                    armorIcon.sprite = armorIconLevels[0];
                }
                else if(Mathf.Max(_unit.unitLife.currentLifeFraction, _unit.unitLife.currentArmorFraction) / 1000f > 0.5f)
                {
                    armorIcon.sprite = armorIconLevels[1];
                }
                else if(Mathf.Max(_unit.unitLife.currentLifeFraction, _unit.unitLife.currentArmorFraction) / 1000f > 0.25f)
                {
                    armorIcon.sprite = armorIconLevels[2];
                }
                else
                {
                    armorIcon.sprite = armorIconLevels[3];
                }

            }

            // Sandbags keep updating even while the UI is disabled.
            UpdateSandbags();
        }


        public override void TickEffect()
        {
            //If someone owns this thing
            if (capturePointEffect.teamIndex != -1)
            {
                //Change the flag to the correct team
                int flagMatIndex = (GameCoordinator.instance.teamMaterialIndex[capturePointEffect.teamIndex] == 0) ? (int)TeamPart.Team0 : (int)TeamPart.Team1;
                // The team's material index picks Team0 or Team1, and the other team's emitter is
                // deactivated. flagMaterials, teamColors and armorBarColors are all indexed with
                // that same TeamPart value.
                int emitterToDisable = (GameCoordinator.instance.teamMaterialIndex[capturePointEffect.teamIndex] == 0) ? (int)TeamPart.Team1 : (int)TeamPart.Team0;
                playOnTick[emitterToDisable].gameObject.SetActive(false);
                playOnTick[flagMatIndex].gameObject.SetActive(true);
                playOnTick[flagMatIndex].Play();
                flagMesh.sharedMaterial = flagMaterials[flagMatIndex];

                // also tinting the inner Circle markers and health bar
                for (int i = 0; i < occupantMarkers.Length; i++)
                {
                    occupantMarkers[i].SetColor(flagMatIndex);
                }
                healthBar.color = baseMarker.teamColors[flagMatIndex];
                armorBar.color = armorBarColors[flagMatIndex];
                armorIcon.color = baseMarker.teamColors[flagMatIndex];
            }

            else
            {
                // if no one owns it
                SetNeutral();
            }
        }

        // Sets the color to neutral.
        void SetNeutral()
        {
            // stop emissions
            for (int i = 0; i < playOnTick.Length; i++)
            {
                playOnTick[i].gameObject.SetActive(false);
            }

            flagMesh.sharedMaterial = flagMaterials[(int)TeamPart.Neutral];

            // also tinting the inner Circle marker
            for (int i = 0; i < occupantMarkers.Length; i++)
            {
                occupantMarkers[i].SetColor((int)TeamPart.Neutral);
            }
            healthBar.color = baseMarker.teamColors[(int)TeamPart.Neutral];
            // Unlike in TickEffect, the neutral armor bar takes its color from the marker team
            // colors rather than from armorBarColors.
            armorBar.color = baseMarker.teamColors[(int)TeamPart.Neutral];
            armorIcon.color = baseMarker.teamColors[(int)TeamPart.Neutral];
        }

        void UpdateSandbags()
        {
            float armorFraction = _unit.unitLife.currentArmorFraction / 1000f;
            // The checks are strict: armor above 750 thousandths is level 3, above 500 is level 2,
            // above 250 is level 1, any armor at all is level 0, and none is -1.
            if (armorFraction > 0.75f)
            {
                nextArmorLevel = 3;
            }
            else if (armorFraction > 0.5f)
            {
                nextArmorLevel = 2;
            }
            else if (armorFraction > 0.25f)
            {
                nextArmorLevel = 1;
            }
            else if (armorFraction > 0)
            {
                nextArmorLevel = 0;
            }
            else
            {
                nextArmorLevel = -1;
            }

            if (currentArmorLevel != nextArmorLevel)
            {
                // Stopping all coroutines means an older move cannot keep driving a group. Each
                // new move starts from the group's current position, so a reversal continues from
                // wherever it was interrupted.
                StopAllCoroutines();
                for (int i = 0; i < sandbagRoots.Length; i++)
                {
                    // Groups 0 through nextArmorLevel rise and the rest sink. For example, level 1
                    // raises groups 0 and 1, and level -1 sinks all of them.
                    if (nextArmorLevel > i - 1)
                    {
                        StartCoroutine(MoveSandbags(sandbagRoots[i], sandbagRoots[i].localPosition, Vector3.zero, sandbagsRiseCurve));
                    }
                    else
                    {
                        StartCoroutine(MoveSandbags(sandbagRoots[i], sandbagRoots[i].localPosition, Vector3.down * sandbagsSinkDepth, sandbagsSinkCurve));
                    }
                }

                currentArmorLevel = nextArmorLevel;
            }
        }

        protected IEnumerator MoveSandbags(Transform sandbagsRoot, Vector3 startPos, Vector3 endPos, AnimationCurve curve)
        {
            float riseDelta = 0.0f;
            // Time advances by frame delta in seconds, and the curve maps normalized time to the
            // lerp fraction. If the duration is zero or less, the loop is skipped and the group
            // snaps to its end.
            while (riseDelta < sandbagsSinkDuration)
            {
                riseDelta += Time.deltaTime;
                float t = Mathf.Clamp01(riseDelta / sandbagsSinkDuration);

                float lerpValue = curve.Evaluate(t);

                sandbagsRoot.localPosition = Vector3.Lerp(startPos, endPos, lerpValue);
                yield return null;
            }

            // This snaps to the exact end, since the last curve sample need not land on 1.
            sandbagsRoot.localPosition = endPos;
        }
    }
}
