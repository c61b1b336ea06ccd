using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The boot splash with its progress bar. Progress only moves forward; the splash goes away once
    /// progress reaches 1 and every scene load it was handed has finished.
    /// </summary>
    public class SplashLoadingUI : MonoBehaviour
    {
        public static SplashLoadingUI instance;

        public GameObject splashRoot;
        public Image progressFill;

        public List<AsyncOperation> asyncLoads = new List<AsyncOperation>();
        public bool tempHide;

        private float progress;

        /// <summary>
        /// Survives the switch to the menu scene, as GameMaster does. Scene 0 loads again on a
        /// restart, and its new splash takes over from the old one.
        /// </summary>
        void Awake()
        {
            if (instance != null && instance != this)
            {
                Destroy(instance.gameObject);
            }
            instance = this;
            DontDestroyOnLoad(gameObject);
        }

        void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        public void ShowInitialLoad(float newProgress, string stage)
        {
            Debug.Log("Loading " + (int)(newProgress * 100) + "%: " + stage);
            progress = Mathf.Max(progress, Mathf.Clamp01(newProgress));
            if (progressFill != null)
            {
                progressFill.fillAmount = progress;
            }
        }

        void Update()
        {
            asyncLoads.RemoveAll(load => load == null || load.isDone);
            bool finished = progress >= 1f && asyncLoads.Count == 0;
            if (splashRoot != null)
            {
                bool show = !finished && !tempHide;
                if (splashRoot.activeSelf != show)
                {
                    splashRoot.SetActive(show);
                }
            }
        }
    }
}
