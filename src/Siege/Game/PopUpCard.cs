using DG.Tweening;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A card flying out of the shop's card popup, with the sequence that moves it.
    /// </summary>
    public class PopUpCard
    {
        public GameObject go;
        public Sequence moveSequence;
    }
}
