using System;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A named clip for the AudioManager's dictionary; UI code plays it by name.
    /// </summary>
    [Serializable]
    public class AudioIndex
    {
        public string name;
        public AudioClip clip;
        public float volume = 1f;
    }
}
