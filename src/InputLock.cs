/*
 * Keeps two separate kinds of input lock. One is a static counter that Lock and Unlock raise and
 * lower, and IsLocked reads it. The other is the IgnoreButtonInput components that LockButtonInput
 * attaches to the Buttons, Toggles, Touchables, Sliders, BoxColliders and game grid cells it
 * finds, setting Lock on all but the excluded objects. Every component it touches goes into a
 * shared static list so that StopButtonLockInList can release them, and each LockButtonInput call
 * releases the previous batch first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InputLock : MonoBehaviour
{
	public const int stackLogMax = 128;
	public bool PrintInputCount;
	/// <summary>
	/// Nested Lock calls each add one, and input counts as locked while this is above zero.
	/// </summary>
	public static int mLockInputCount = 0;
	/// <summary>
	/// When set, IsLocked(true) reports unlocked even while the count is positive.
	/// </summary>
	public static bool mLockInputBypass = false;
	private static List<Log> mStackLogs = new List<Log>();
	private static List <IgnoreButtonInput> ignoreScriptsAll = new List<IgnoreButtonInput>();
	
	public static int lockInputCount
	{
		get { return mLockInputCount; }
	}
	
	public static List<Log> stackLogs
	{
		get { return mStackLogs; }
	}

	public static void Lock()
	{
		mLockInputCount++;
		Debug_CallStackInfoLog("[L]", true, false);
	}
	
	public static void Unlock()
	{
		mLockInputCount--;
		Debug_CallStackInfoLog("[U]", false, false);
		
		// The clamp stops an extra Unlock from driving the count negative: after Lock, Unlock,
		// Unlock the count is 0, so the next Lock locks again.
		if (mLockInputCount < 0)
		{
			mLockInputCount = 0;
		}
	}
	
	/// <summary>
	/// Returns the count it discarded, for example 3 after three unmatched Lock calls, and leaves 0
	/// behind.
	/// </summary>
	public static int ForceUnlock()
	{
		Debug_CallStackInfoLog ("[FU]", false, true);
		
		var curLockInput = mLockInputCount;
		mLockInputCount = 0;
		return curLockInput;
	}


	private static void Debug_CallStackInfoLog(string _title, bool isLock, bool forced)
	{
	}

	public static bool IsLocked(bool checkBypass = false)
	{
		// With a count of 2 and the bypass set, IsLocked() gives true and IsLocked(true) gives
		// false.
		return mLockInputCount > 0 && (!checkBypass || !mLockInputBypass);
	}
	
	public Button[] allButtons
	{
		get
		{
			return gameObject.GetComponentsInChildren<Button>();
		}
	}

	public static void LockButtonInput(List<GameObject> buttonObjsToExclude)
	{
		// Releasing the previous batch first means an object excluded now is not left locked by an
		// earlier call.
		StopButtonLockInList ();
		List<GameObject> excludes = new List<GameObject>();
		
		// whatever list is passed can be null if we are locking everything in the scene
		// more detail: at the time of creation of this method, the 
		//          bg of battle scene dialogs | uses InputLock
		//          loading scene              | wanted to lock everything in the scene.
		if (buttonObjsToExclude != null)
		{
			excludes.AddRange(buttonObjsToExclude);
		}

		foreach (Button o in (Button[])UnityEngine.Object.FindObjectsOfType(typeof(Button)))
		{
			AttachIgnoreButtonInput(o.gameObject, excludes);
		}
		
		foreach (Toggle to in (Toggle[])UnityEngine.Object.FindObjectsOfType(typeof(Toggle)))
		{
			AttachIgnoreButtonInput(to.gameObject, excludes);
		}
		
		foreach (Touchable to in (Touchable[])UnityEngine.Object.FindObjectsOfType(typeof(Touchable)))
		{
			AttachIgnoreButtonInput(to.gameObject, excludes);
		}
		
		foreach (Slider o in (Slider[])UnityEngine.Object.FindObjectsOfType(typeof(Slider)))
		{
			AttachIgnoreButtonInput(o.gameObject, excludes);
		}

		
	
		{
			List<BoxCollider> _colliders = new List <BoxCollider> ();
			{
				BoxCollider[] _ = (BoxCollider[])UnityEngine.Object.FindObjectsOfType (typeof(BoxCollider));
				_colliders.AddRange(_);

				// For the tutorial, there are things on the map that need to be tapped.
				// So we look specifically for those and ALLOW those.
				if (MisaFen.Singleton<TutorialController>.HasInstance && !MisaFen.Singleton<TutorialController>.Instance.IsFTUEComplete()
					&& MisaFen.Singleton<MapCylinderController>.HasInstance && MisaFen.Singleton<MapCylinderController>.Instance.CylinderRootNode != null)
				{
					BoxCollider[] colliders = MisaFen.Singleton<MapCylinderController>.Instance.CylinderRootNode.GetComponentsInChildren<BoxCollider>(true);
					_colliders.AddRange(colliders);
					for (int i2 = 0; i2 < colliders.Length; ++i2)
					{
						excludes.Add(colliders[i2].gameObject);
					}
				}

				for (int i1 = 0; i1 < _colliders.Count; ++i1)
				{
					var _c = _colliders[i1].GetComponent<IgnoreButtonInput>();
					if (_c == null)
					{
						_c = _colliders[i1].gameObject.AddComponent<IgnoreButtonInput>();
					}
					// A collider found both in the scene and under the map root appears twice in
					// the list, and both passes set Lock to false.
					_c.Lock = !excludes.Contains(_colliders[i1].gameObject);
					ignoreScriptsAll.Add (_c);
				}
				
				{
					PZGameGridCell[] _cells = null;
				
					{
						// In the battle scene the cells come from the game board; elsewhere a
						// scene-wide search finds them.
						PZGameBoard _gameBoard = MisaFen.LORNETIASingleton<MisaFen.SceneFlowManager>.Instance.InBattleScene() ? PZGameBoard.Instance : null;
						if (_gameBoard != null)
						{
							_cells = _gameBoard.GetGridCells();
						}
						else
						{
							_cells = (PZGameGridCell[])UnityEngine.Object.FindObjectsOfType(typeof(PZGameGridCell));
						}
						for (int i1 = 0; i1 < _cells.Length ; ++i1)
						{
							var c = _cells[i1].GetComponent<IgnoreButtonInput>();
							if (c == null)
							{
								c = _cells[i1].gameObject.AddComponent<IgnoreButtonInput>();
							}
							c.Lock = !excludes.Contains(_cells[i1].gameObject);
							ignoreScriptsAll.Add (c);
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// Reuses an existing component if there is one, but adds it to the shared list on every call,
	/// so an object can be listed more than once; releasing simply clears Lock again.
	/// </summary>
	private static void AttachIgnoreButtonInput (GameObject _go, List<GameObject> excludes)
	{
		var _scr = _go.GetComponent<IgnoreButtonInput>();
		if (_scr == null)
		{
			_scr = _go.AddComponent<IgnoreButtonInput>();
		}
		_scr.Lock = !excludes.Contains(_go);
		ignoreScriptsAll.Add (_scr);
	}
	
	
	/// <summary>
	/// Clears Lock only on the given objects and leaves their components in the shared list, so a
	/// later StopButtonLockInList still reaches them; a null array throws in the foreach.
	/// </summary>
	public static void UnlockButtonInput(GameObject[] _list)
	{
		foreach (var _g in _list)
		{
			var script = _g.GetComponent<IgnoreButtonInput>();
			if (script != null)
			{
				script.Lock = false;
			}
		}
	}
	
	public static void StopButtonLock()
	{
		foreach (IgnoreButtonInput ibi in (IgnoreButtonInput[])UnityEngine.Object.FindObjectsOfType(typeof(IgnoreButtonInput)))
		{
			ibi.Lock = false;
		}
		StopButtonLockInList ();
	}

	/// <summary>
	/// The null check skips components whose objects were destroyed after locking, and the list is
	/// emptied afterwards so the next LockButtonInput starts fresh.
	/// </summary>
	public static void StopButtonLockInList()
	{
		for (int i = 0; i < ignoreScriptsAll.Count; i++) {
			if (ignoreScriptsAll[i] != null)
			{
				ignoreScriptsAll[i].Lock = false;
			}
		}

		ignoreScriptsAll.Clear ();
	}
	
	void Update()
	{
		
	}
	
	public class Log
	{
		public int count;
		public string stackTraceBrief;
		public string stackTraceExpand;
		public bool isLock;
		public bool forced;
		public bool expand;
	}
}
