/*
 * Spawns decals and persistent smoke and breaks small destructible objects; Awake stores it in the
 * static instance that spawners call. Decals and smoke at a z beyond the waterline are skipped
 * whenever a WaterlineManager exists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class DestructionManager : MonoBehaviour
	{
		public enum DecalType
		{
			ScorchMark,
			Crater
		}
		
		public static DestructionManager instance;
		
		List<ParticleSystem> persistentSmoke = new List<ParticleSystem>();
		
		public DecalPool[] decalPools;

		public ParticleSystem persistentSmokePrefab;
		public int maxPersistentSmokeCount;

		void Awake ()
		{
			instance = this;
		}

		public void SpawnDecal(DecalType decalType, Vector3 position, float size)
		{
			if ( WaterlineManager.instance != null && position.z > WaterlineManager.instance.destructionWaterline )
				return;

			// The enum value indexes the pool array, so ScorchMark uses decalPools[0] and Crater
			// uses decalPools[1].
			this.decalPools[(int)decalType].AddDecal(position, size);
		}
		
		public void SpawnSmoke(Vector3 position)
		{
			if ( WaterlineManager.instance != null && position.z > WaterlineManager.instance.destructionWaterline )
				return;

			if(this.persistentSmokePrefab != null) {
				ParticleSystem newSmoke = Instantiate(this.persistentSmokePrefab, position, Quaternion.identity);
				newSmoke.transform.position += Vector3.up * 0.3f;

				this.persistentSmoke.Add(newSmoke);
				
				// The list is first-in first-out: with a maximum of 2, the third smoke stops the
				// first one and destroys it after its duration so its particles can fade.
				if(this.persistentSmoke.Count > this.maxPersistentSmokeCount) {
					ParticleSystem oldestSmoke = this.persistentSmoke[0];
					oldestSmoke.Stop();
					this.persistentSmoke.RemoveAt(0);
					
					ParticleSystem.MainModule main = oldestSmoke.main;
					Destroy(oldestSmoke.gameObject, main.duration);
				}
			}
		}

		public void HitSmallDestructibles(Vector3 position, float radius)
		{
			Collider[] collisions = Physics.OverlapSphere(position, radius, 1 << LayerMask.NameToLayer("Destructible"));
			for(int i = 0; i < collisions.Length; i ++) {
				// A collider on the Destructible layer must have a parent carrying the
				// DestructibleObject; colliders without one are ignored.
				if(collisions[i].transform.parent != null) {
					DestructibleObject destructile = collisions[i].transform.parent.GetComponent<DestructibleObject>();
					if(destructile != null) {
						destructile.DisplayDeath();
					}
				}
			}
		}
	}
}
