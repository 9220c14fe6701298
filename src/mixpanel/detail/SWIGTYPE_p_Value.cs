using System;
using System.Runtime.InteropServices;

namespace mixpanel.detail {

	/// <summary>
	/// Wraps a native Value pointer; the HandleRef holds this wrapper alive during native calls.
	/// </summary>
	public class SWIGTYPE_p_Value {

		private HandleRef swigCPtr;

		internal SWIGTYPE_p_Value(IntPtr cPtr, bool futureUse) {
			swigCPtr = new HandleRef(this, cPtr);
		}

		protected SWIGTYPE_p_Value() {
			swigCPtr = new HandleRef(null, IntPtr.Zero);
		}

		internal static HandleRef getCPtr(SWIGTYPE_p_Value obj) {
			// A null wrapper maps to a null native pointer.
			return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
		}
	}
}
