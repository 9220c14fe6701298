using System;
using System.Runtime.InteropServices;

namespace mixpanel.detail {

	/// <summary>
	/// Wraps a native wide string pointer and owns no memory of its own.
	/// </summary>
	public class SWIGTYPE_p_std__wstring {

		private HandleRef swigCPtr;

		internal SWIGTYPE_p_std__wstring(IntPtr cPtr, bool futureUse) {
			swigCPtr = new HandleRef(this, cPtr);
		}

		protected SWIGTYPE_p_std__wstring() {
			swigCPtr = new HandleRef(null, IntPtr.Zero);
		}

		internal static HandleRef getCPtr(SWIGTYPE_p_std__wstring obj) {
			// A null wrapper is passed to native code as a null pointer.
			return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
		}
	}
}
