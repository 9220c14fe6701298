using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// This will destroy an effect when its no longer alive, use mostly for temp effect although could be used for debris etc
/// 
/// OnlyDeactivate was added for fixing the battle transition sparkles effect.
/// Since the effects are getting destroyed mid battle, there will be missing text that won't regenerate.
/// Previously, self-dest was added to avoid hitting max particle limit on devices.
/// </summary>
public class VFXAutoDestructShuriken : MonoBehaviour {

	public bool OnlyDeactivate;

	List<ParticleSystem> pSystems = new List<ParticleSystem>();
	List<bool> finished = new List<bool>();

	// Use this for initialization
	void OnEnable () 
	{
		// Includes inactive systems. A system that never plays counts as not alive.
		ParticleSystem[] allChildren = GetComponentsInChildren<ParticleSystem>(true);
		pSystems = allChildren.ToList();

		foreach (ParticleSystem p in pSystems)
		{
			// Each particle object gets VFX_ParticleCleanup, so its material instances go with it.
			p.gameObject.AddComponent<VFX_ParticleCleanup>();
		}

		StartCoroutine ("CheckIfAlive");
	}
	
	IEnumerator CheckIfAlive ()
	{
		while(true)
		{
			// Checked every half second, so removal can lag the last particle by up to 0.5 s.
			yield return new WaitForSeconds(0.5f);
			finished.Clear();
			foreach (ParticleSystem p in pSystems)
			{
				if(!p.IsAlive(true))
				{
					finished.Add (p);
				}
			}
			
			// With no particle systems, 0 >= 0 holds, and the object goes away at the first check.
			if(finished.Count >= pSystems.Count)
			{
			// Deactivating keeps the object for reuse. Re-enabling runs OnEnable again and
			// restarts the check.
			if( OnlyDeactivate )
			{
				gameObject.SetActive(false);
			}
			else
			{
				Destroy(gameObject);
			}
			break;
			}
		}
	}
}
