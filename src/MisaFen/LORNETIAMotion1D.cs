using UnityEngine;

namespace MisaFen 
{
	/// <summary>
	/// Custom 1D motion.
	/// </summary>
	public class LORNETIAMotion1D : MonoBehaviour
	{
		#region functions
		
		/// <summary>
		/// Custom 1D motion's position.
		/// </summary>
		public virtual float GetPosition() 
		{
			// The base motion stays at zero; subclasses override GetPosition and Reset.
			return 0.0f;
		}

        /// <summary>
        /// Custom 1D motion's reset.
        /// </summary>
        public virtual void Reset() { }
		
		#endregion // functions
	}
}
