/*
 * A donate button that fires once on release and repeats while held. After one second of unscaled
 * time held, Update donates every frame while donation buttons are active and the message id
 * matches the one recorded at press.
 */
using UnityEngine;
using I2.Loc;
using UnityEngine.EventSystems;

namespace Dalvodor.Siege.Game
{
	public class DonateButtonUI : MonoBehaviour, IPointerUpHandler, IPointerDownHandler, IPointerExitHandler
	{
        public DonationRequestMessageUI donationUI;
        bool pointerDown = false;
        /// <summary>
        /// Large sentinel, so the hold check cannot pass before a press records the real time.
        /// </summary>
        float lastPress = 10000000f;
        float holdDelay = 1f;
        string pressDownId;

        public void OnPointerDown(PointerEventData e)
        {
            pressDownId = donationUI.id;
            pointerDown = true;
            lastPress = Time.unscaledTime;
        }

        public void OnPointer()
        {
            if(lastPress + holdDelay < Time.unscaledTime 
                && DonationRequestMessageUI.DonationButtonsActive
                && pressDownId == donationUI.id)
            {
                donationUI.DonatePress();
            }
        }

        public void OnPointerUp(PointerEventData e)
        {
            if (!pointerDown)
                return;

            donationUI.DonatePress();
            lastPress = 10000000f;
            pointerDown = false;
        }

        public void OnPointerExit(PointerEventData e)
        {
            // Leaving the button cancels the hold without a donate on release.
            pointerDown = false;
        }

        void Update()
        {
            if (pointerDown)
                OnPointer();
        }
    }
}
