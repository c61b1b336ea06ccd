/*
 * Adapts a map-placed DestructibleObject to the unit visualizer interfaces. Init stores the unit
 * and its team material index. EstablishExistingVisualizerConnection, which needs Init first,
 * records the object id, looks up the scene object in the kingdom asset tracker's
 * destructibleObjects, and initializes that object with the unit. Only death and health changes
 * are forwarded; the other callbacks do nothing, and several properties return null or fixed
 * values.
 */
using UnityEngine;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class DestructibleObjectUnitVisualizer : MonoBehaviour, IUnitVisualizer, IUnityUnitVisualizer
    {
        public Unit unit;

        public int objectId { get; set; }
        public int TeamSide;

        private DestructibleObject visualizer;

        private Transform effectTransform; //model position to display effects at opposed to transform.position
        public Transform effectParentTransform
        {
            get { return effectTransform; }
        }

        //For Shaking the Visualizer of the unit
        public Transform shakeTransform
        {
            get { return null; }
        }

        public Quaternion visualizerRotation
        {
            // This reads the looked-up object's transform, so it needs the connection to be set
            // up.
            get { return visualizer.transform.rotation;  }
        }

        public Renderer unitTeamRenderer
        {
            get { return null; }
        }

        public float unitRadius
        {
            // spRadius is in thousandths, so 1500 gives 1.5.
            get { return unit.spRadius / 1000f; }
        }

        public float unitMilliManaCost
        {
            get { return -1f; }
        }

        public bool isTitan
        {
            get { return false; }
        }

        private CapturePointEffect capturePointEffect;

        public void Init(Unit unit)
        {
            this.unit = unit;
            // Here teamMaterialIndex is indexed by player index.
            TeamSide = GameCoordinator.instance.teamMaterialIndex[unit.playerIndex];
        }

        public void EstablishExistingVisualizerConnection(int objectNumber)
        {
            objectId = objectNumber;

            capturePointEffect = unit.GetAlwaysUpdateEffect<CapturePointEffect>();
            SetVisualizer();
        }

        public void SetVisualizer()
        {
            var objs = GameCoordinator.instance.kingdomAssetTracker.destructibleObjects;
            // objectId indexes destructibleObjects directly, so it must be a valid index into that
            // collection.
            visualizer = objs[objectId];
            effectTransform = visualizer.destructionEffectPositioner;

            visualizer.Initialize(unit);
        }

        public void HandleDamage()
        {
        }

        public void HandleDeath()
        {
            // This requires SetVisualizer to have run, since visualizer is used directly.
            visualizer.DisplayDeath();
        }

        public void HandleHealthChange()
        {
            if (visualizer != null)
            {
                // Life is passed as a 0 to 1 fraction; before the connection exists, the change is
                // ignored.
                visualizer.DisplayDamage(unit.unitLife.currentLifeFraction / 1000f);
            }
        }

        public void HandleTeamChange(int newTeamIndex)
        {

        }

        public void HandleForcedMovement(long duration)
        {
        }

        public void HandleAttackSpeedChange(long multiplier)
        {
        }

        void Update()
        {

        }

        public void OnEffectVisualizerAdded(UnitEffectVisualizer visualizer)
        {

        }

        public void OnEffectVisualizerRemoved(UnitEffectVisualizer visualizer)
        {

        }
        
        public void PlayCelebration(bool winner)
        {

        }

        public void SetAnimationMode(int mode)
        {

        }

        public void HideUnit()
        {

        }

        public void UnhideUnit()
        {
        }

        public void HandleUnspawn()
        {

        }

        /// <summary>
        /// These explicit implementations return this component's own transform and game object.
        /// </summary>
        Transform IUnityUnitVisualizer.transform
        {
           get { return transform; }
        }

        GameObject IUnityUnitVisualizer.gameObject
        {
            get { return gameObject; }
        }
    }
}
