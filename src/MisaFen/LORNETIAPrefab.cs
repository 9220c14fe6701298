using UnityEngine;

namespace MisaFen {
	/// <summary>
	/// Prefab that's loaded at runtime.
	/// </summary>
	[ExecuteInEditMode]
	public class LORNETIAPrefab : MonoBehaviour 
	{
		#region params
		
		/// <summary>
		/// prefab.
		/// </summary>
		public GameObject prefab = null;
		
		/// <summary>
		/// prefab's offset.
		/// </summary>
		public Vector3 prefabOffset = Vector3.zero;

		/// <summary>
		/// prefab's scale.
		/// </summary>
		public Vector3 prefabScale = Vector3.one;

		/// <summary>
		/// prefab's euler angles.
		/// </summary>
		public Vector3 prefabEulerAngles = Vector3.zero;
		
		/// <summary>
		/// use euler angles flag.
		/// </summary>
		public bool useEulerAngles = false;
		
		/// <summary>
		/// replace self flag (prefab).
		/// </summary>
		private const bool replaceSelf = false;
		
		/// <summary>
		/// instantiated game object.
		/// </summary>
		private GameObject instance = null;
		
		#endregion // params
		
		#region MonoBehaviour functions
		
		/// <summary>
		/// Start this instance.
		/// </summary>
		void Start() 
		{
			// Instantiates only in play mode; in the editor, existing children are left as they
			// are.
			if(Application.isPlaying && this.prefab != null)
			{
				// instantiate prefab.
				InstantiatePrefab();
			}
		}
		
		/// <summary>
		/// Update this instance.
		/// </summary>
		void Update() 
		{
		}
		
		#endregion // MonoBehaviour functions
		
		#region private functions
		
		/// <summary>
		/// Instantiate prefab.
		/// </summary>
		private void InstantiatePrefab() 
		{	
			// The new instance keeps the old instance's name or, failing that, the first child's,
			// so lookups by name still work.
			string oldName = null;
			
			// check prefab instance.
			if(this.instance != null)
			{
				oldName = this.instance.name;
			}
			
			// destroy instance.
			this.DestroyInstance();
			
			// destroy child objects.
			while(this.transform.childCount > 0)
			{
				Transform childTransform = this.transform.GetChild(0);
				
				// Every child is removed, not only a previous instance.
				if(oldName == null)
				{
					// get child name.
					oldName = childTransform.gameObject.name;
				}
				
				// destroy this game object and its children.
				GameObject.DestroyImmediate(childTransform.gameObject);
			}
			
			// check  prefab.
			if(this.prefab != null)
			{
				// instantiate prefab as this prefab's child.
				this.instance = this.transform.InstantiateAsChild(this.prefab);
				
				// Match this object's layer so cameras and physics treat the copy like its parent.
				if(this.instance != null)
				{
					// set layer.
					this.instance.SetLayerRecursive(this.gameObject.layer);
					
					// check if old name exists.
					if(oldName != null)
					{
						// set old name.
						this.instance.name = oldName;
					}
					
					// update instance transform.
					this.instance.transform.localPosition = this.prefabOffset;
					this.instance.transform.localScale = this.prefabScale;
					
					// Offset and scale are always applied; rotation only when the flag is set,
					// otherwise the prefab's own rotation stays.
					if(this.useEulerAngles)
					{
						this.instance.transform.localEulerAngles = this.prefabEulerAngles;
					}
				}
			}
		}
		
		/// <summary>
		/// Destroy intance.
		/// </summary>
		private void DestroyInstance() 
		{
			// check instance.
			if(this.instance != null)
			{
				GameObject.DestroyImmediate(this.instance);
				
				this.instance = null;
			}
		}
		
		#endregion // private functions
		
		#region public functions
		
		/// <summary>
		/// Gets the prefab instance.
		/// </summary>
		/// <returns>The prefab instance.</returns>
		public GameObject GetPrefabInstance()
		{
			return this.instance;
		}

		#endregion // public functions
	}
}
