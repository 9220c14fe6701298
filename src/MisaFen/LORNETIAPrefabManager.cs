/*
 * Passes a loaded prefab through the resource manager's fix-up, but only in play mode and only for
 * a non-null object, and returns the same reference.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;

namespace MisaFen
{
	public class LORNETIAPrefabManager : LORNETIASingleton<LORNETIAPrefabManager> {

		// fix prefab.
		public UnityEngine.Object FixPrefab(
			UnityEngine.Object prefab,
			bool dontUnload = false)
		{
			// fix loaded resource.
			if (UnityEngine.Application.isPlaying && prefab != null) {
				LORNETIAResourceManager.FixLoadedResource(prefab);
			}

			// return it.
			return prefab;
		}
	}
}
