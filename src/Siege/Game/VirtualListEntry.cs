using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A reused row object of a virtual list, filled from the data it is bound to.
    /// </summary>
    public class VirtualListEntry : MonoBehaviour
    {
        public VirtualEntryData data { get; protected set; }

        public virtual void SetupItemData(VirtualEntryData data)
        {
            this.data = data;
        }
    }
}
