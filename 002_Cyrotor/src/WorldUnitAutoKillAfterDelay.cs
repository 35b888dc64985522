/*
 * Waits a given number of seconds, then releases and destroys a world unit's game object once.
 */
using System;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class WorldUnitAutoKillAfterDelay : global::Cyrotor.Unity.Framework.Behaviour
{
		private WorldUnit worldUnit;
		private float unityDate;
		public WorldUnitAutoKillAfterDelay()
		{
		}
		public void SetWorldUnit(WorldUnit worldUnit, float unityDeltaDate)
		{
			this.worldUnit = worldUnit;
			this.unityDate = UnityEngine.Time.time + unityDeltaDate;
		}
		public void Update()
		{
			if (this.worldUnit == null)
			{
				return;
			}
			// The deadline must be strictly passed; clearing worldUnit makes later Updates return
			// early.
			if (UnityEngine.Time.time > this.unityDate)
			{
				this.worldUnit.Release();
				UnityEngine.Object.DestroyImmediate(this.worldUnit.gameObject);
				this.worldUnit = null;
			}
		}
}
