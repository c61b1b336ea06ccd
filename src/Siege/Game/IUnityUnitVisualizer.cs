using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The scene side of a unit visualizer, for effect and spell visuals that attach to it.
    /// </summary>
    public interface IUnityUnitVisualizer
    {
        Transform transform { get; }
        GameObject gameObject { get; }
        Transform effectParentTransform { get; }
        Transform shakeTransform { get; }
        Quaternion visualizerRotation { get; }
        Renderer unitTeamRenderer { get; }
        float unitRadius { get; }
        void OnEffectVisualizerAdded(UnitEffectVisualizer visualizer);
        void OnEffectVisualizerRemoved(UnitEffectVisualizer visualizer);
    }
}
