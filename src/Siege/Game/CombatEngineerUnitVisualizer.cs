/*
 * Swaps a combat engineer's animation mode, and which of a rifle and a tool is held or carried on
 * the back, to match the attack being started. The unit starts in the repair pose.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class CombatEngineerUnitVisualizer : UnitVisualizer
    {
        public GameObject rifleHand;
        public GameObject rifleBack;
        public GameObject toolHand;
        public GameObject toolBack;

        public override void Init(Unit unit)
        {
            base.Init(unit);

            // start with the rifle in hand.
            SetAttackMode((int)CombatEngineerAttackMode.RepairAttack);
        }

        public override void AttackStarted(int attackIndex, IUnitVisualizer otherUnit)
        {
            SetAttackMode(attackIndex);

            base.AttackStarted(attackIndex, otherUnit);
        }

        void SetAttackMode(int attackIndex)
        {
            // The primary attack holds the tool with the rifle on the back; the repair attack is
            // the reverse. Any other index leaves the current props and animation mode unchanged.
            if (attackIndex == (int)CombatEngineerAttackMode.PrimaryAttack)
            {
                modelAnimator.SetFloat(animModeHash, (float)CombatEngineerAnimationMode.Attack);

                rifleHand.SetActive(false);
                rifleBack.SetActive(true);
                toolHand.SetActive(true);
                toolBack.SetActive(false);
            }
            else if (attackIndex == (int)CombatEngineerAttackMode.RepairAttack)
            {
                modelAnimator.SetFloat(animModeHash, (float)CombatEngineerAnimationMode.Repair);

                rifleHand.SetActive(true);
                rifleBack.SetActive(false);
                toolHand.SetActive(false);
                toolBack.SetActive(true);
            }
        }


    }
}
