/*
 * Animates a commando that carries explosives and can turn semi-transparent. Init reads fuse and
 * stealth timings in seconds from the unit's CommandoStat, selects explosive mode and tries to
 * stealth. Firing the explosive spawns a CommandoExplosiveVisualizer on the target, while
 * switching to the shotgun drops stealth. Taking damage drops stealth and starts a timer that
 * restores it if the unit is still alive and still has explosives; death cancels that timer.
 */
using System.Collections;
using UnityEngine;

namespace Dalvodor.Siege.Game {
    
    public class CommandoUnitVisualizer : UnitVisualizer
    {
        public CommandoExplosiveVisualizer explosivePrefab;

        public GameObject explosiveInHand;
        public GameObject smgInHand;

        // individual meshes that fade while stealthed
        public MeshRenderer[] stealthMeshes;

        private bool         _stealthOn;
        /// <summary>
        /// Seconds after damage before stealth is tried again.
        /// </summary>
        private float        stealthUnhideDuration;
        /// <summary>
        /// Alpha applied to the team and stealth mesh materials while stealthed, as a 0 to 1
        /// fraction converted from thousandths.
        /// </summary>
        private float        stealthAlpha;
        private Coroutine    reEnableStealthCoroutine;
        private float        explosiveDelay;

        public override void Init(Unit unit)
        {
            base.Init(unit);

            CommandoStat commandoStat = unit.unitStatsModifier.unitStats.titanStat as CommandoStat;
            // Stats are in milliseconds and thousandths, so a fuse of 2500 gives a 2.5 second
            // delay.
            explosiveDelay         = commandoStat.explosiveFuseDuration/1000f;
            stealthUnhideDuration  = commandoStat.stealthUnhideDuration/1000f;
            stealthAlpha           = commandoStat.stealthAlpha/1000f;

            SetAttackMode((int)CommandoAttackMode.Explosive);

            SetStealth(true);
        }

        private void SetAttackMode(int attackIndex)
        {
            // Shotgun mode always ends stealth, while explosive mode leaves stealth as it is.
            if ((CommandoAttackMode)attackIndex == CommandoAttackMode.Shotgun) 
            {
                modelAnimator.SetFloat(animModeHash, (float)CommandoAnimMode.SMG);

                explosiveInHand.SetActive(false);
                smgInHand.SetActive(true);

                SetStealth(false);
            } 
            else if ((CommandoAttackMode)attackIndex == CommandoAttackMode.Explosive) 
            {
                modelAnimator.SetFloat(animModeHash, (float)CommandoAnimMode.Explosive);

                explosiveInHand.SetActive(true);
                smgInHand.SetActive(false);
            }
        }

        public void SetStealth(bool stealthOn)
        {
            // Stealth turns on only when it is currently off and the attack still holds
            // explosives, and turns off only when it is currently on, so repeated calls change
            // nothing. Each Renderer.material access works on that renderer's own material
            // instance.
            if (stealthOn && !_stealthOn && (unit.unitAttack as CommandoAttack).hasExplosives)
            {
                _stealthOn = true;

                Color col = teamRenderer.material.GetColor(colorHash);
                col.a = stealthAlpha;
                teamRenderer.material.SetColor(colorHash, col);

                for (int i = 0; i < stealthMeshes.Length; i++)
                {
                    col = stealthMeshes[i].material.GetColor(colorHash);
                    col.a = stealthAlpha;
                    stealthMeshes[i].material.SetColor(colorHash, col);
                }

                // The health bar and shadows are hidden along with the fade and restored on
                // unstealth.
                hideHealthBar = true;
                HideShadows();
            }
            else if (!stealthOn && _stealthOn)
            {
                _stealthOn = false;

                Color col = teamRenderer.material.GetColor(colorHash);
                col.a = 1f;
                teamRenderer.material.SetColor(colorHash, col);

                for (int i = 0; i < stealthMeshes.Length; i++)
                {
                    col = stealthMeshes[i].material.GetColor(colorHash);
                    col.a = 1f;
                    stealthMeshes[i].material.SetColor(colorHash, col);
                }

                hideHealthBar = false;
                ShowShadows();
            }
        }

        public override void AttackStarted(int attackIndex, IUnitVisualizer otherUnit)
        {
            // Only the shotgun switches mode on attack start. Explosive mode is set in Init, and
            // the stealth attack switches to the shotgun when fired.
            if (attackIndex == (int) CommandoAttackMode.Shotgun)
            {
                SetAttackMode(attackIndex);
            }

            base.AttackStarted(attackIndex, otherUnit);
        }

        public override void FireAttack(int attackIndex, IUnitVisualizer otherUnit)
        {
            base.FireAttack(attackIndex, otherUnit);

            if (attackIndex == (int) CommandoAttackMode.Explosive)
            {
                if (explosiveInHand != null)
                {
                    explosiveInHand.SetActive(false);
                }  

                if (explosivePrefab != null)
                {
                    IUnityUnitVisualizer otherVisualizer = otherUnit as IUnityUnitVisualizer;
                    if (otherVisualizer != null)
                    {
                        CommandoExplosiveVisualizer exp = Instantiate(explosivePrefab);

                        // The explosive is placed on the target's edge facing the commando: the
                        // target position plus the target radius along the direction to the
                        // commando. A target at the origin, a commando at (10,0,0) and a radius of
                        // 1.5 give (1.5,0,0).
                        exp.transform.position = (otherVisualizer.transform.position + (transform.position - otherVisualizer.transform.position).normalized * otherVisualizer.unitRadius);
                        // World position is kept so the explosive follows the target; the
                        // explosive detaches itself before exploding.
                        exp.transform.SetParent(otherVisualizer.transform,true);

                        exp.ExplodeInSeconds(explosiveDelay);
                    }
                }
            } else if (attackIndex == (int) CommandoAttackMode.StealthAttack){
                // Firing the stealth attack moves to the shotgun, which also drops stealth.
                SetAttackMode((int) CommandoAttackMode.Shotgun);
            }

            
        }
        public override void HandleDamage()
        {
            // Each hit unstealths and restarts the wait, so repeated damage keeps the commando
            // visible until stealthUnhideDuration passes without a hit.
            SetStealth(false);
            if (reEnableStealthCoroutine != null)
                StopCoroutine(reEnableStealthCoroutine);
            
            if (unit != null && unit.Alive){
                var attack = unit.unitAttack as CommandoAttack;
                if (attack != null && attack.hasExplosives == true){
                    reEnableStealthCoroutine = StartCoroutine(ReEnableStealth());
                }
            }
            base.HandleDamage();
        }
        
        public override void HandleDeath(){
            // The timer is stopped first so a pending restealth cannot run on a dead commando.
            if (reEnableStealthCoroutine != null)
                StopCoroutine(reEnableStealthCoroutine);
            SetStealth(false);
            base.HandleDeath();
        }

        private IEnumerator ReEnableStealth()
        {
            yield return new WaitForSeconds(stealthUnhideDuration);

            // Abilities and movement abilities will unstealth commandoes, so recheck if stealth is still valid.
            if (unit != null && unit.Alive)
            {
                var attack = unit.unitAttack as CommandoAttack;
                if (attack != null && attack.hasExplosives == true){
                    SetStealth(true);
                }
            }
        }
    }
}
