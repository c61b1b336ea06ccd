/*
 * Loads unit visualizer prefabs from Resources on request and instantiates them, and does the same
 * for unit effect visualizers from a prefab array. Both arrays are indexed directly by unit or
 * effect identifier. LoadUnitResources must therefore run for a unit before CreateVisualizer is
 * asked for it, or CreateVisualizer throws.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
public class ResourceLoadingUnitVisualizerFactory : MonoBehaviour, IUnitVisualizerFactory
{
	public Color deathColor;
	public Color[] damageColor;
	public Color[] towerFlashColor;
	public Material unspawnMaterial;
	public Material nullMaterial;
	public string[] unitVisualizerPrefabPaths;
	public GameObject[] unitEffectVisualizers;

	private GameObject[] unitVisualizers;
	void Awake()
	{
		// One cache slot per configured path; each slot stays null until LoadUnitResources fills
		// it.
		unitVisualizers = new GameObject[unitVisualizerPrefabPaths.Length];
	}
	
	public IUnitVisualizer CreateVisualizer(int unitIdentifier, Unit unit, int playerIndex)
	{
		GameObject unitVisualizer = unitVisualizers[unitIdentifier];
		if (null == unitVisualizer)
		{
			throw new System.Exception("Tried to intantiate a unit of type " + unitIdentifier + ", but no visualizer was preloaded for that unit");
		}
		
		// The visualizer is spawned at the unit's simulation position with no rotation, then bound
		// to the unit through Init.
		IUnitVisualizer visualizer = GameObject.Instantiate(unitVisualizer, unit.Position.ToVector3(), Quaternion.identity).GetComponent<IUnitVisualizer>();
		visualizer.Init(unit);
		return visualizer;
	}
	
	public void LoadUnitResources(int unitIdentifier)
	{
		ProjectileVisualizerFactory projectileVisualizerFactory = GameCoordinator.instance.gameSimulationContext.projectileVisualizerFactory as ProjectileVisualizerFactory;
		// Fills projectile pools for both decks on every call; existing pools are left unchanged.
		projectileVisualizerFactory.InitializePools();

		this.unitVisualizers[unitIdentifier] = Resources.Load<GameObject>(this.unitVisualizerPrefabPaths[unitIdentifier]);
		if (null == unitVisualizers[unitIdentifier])
		{
			throw new System.Exception("Tried to load the resource for Unit " + Names.UnitNames[unitIdentifier] + ", but got a null resource, the path was \"" + unitVisualizerPrefabPaths[unitIdentifier] + "\"");
		}
	}

	public IUnitEffectVisualizer CreateEffectVisualizer(GameConstants.UnitEffectId effectIdentifier, Unit unit)
	{
		// The unit has been hit and lit up but it may have died right after.
		// Don't instantiate a visualizer with no unit since we'll just create it again.
		if (unit.unitVisualizer == null)
		{
			return null;
		}

		// An effect with no prefab assigned yields no visualizer instead of an error.
		if(unitEffectVisualizers[(int)effectIdentifier] == null)
		{
			return null;
		}

		IUnitEffectVisualizer visualizer = GameObject.Instantiate(unitEffectVisualizers[(int)effectIdentifier], unit.Position.ToVector3(), Quaternion.identity).GetComponent<IUnitEffectVisualizer>();
		visualizer.Init(unit);
		return visualizer;
	}
}
}
