using System.Resources;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

namespace Melratra {
	public class CursorHelper {
		
		#region Overhead

		/// <summary>
		/// Requires callers to hold unmanaged code permission at link time.
		/// </summary>
		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		private class SafeCursorHandle : SafeHandleZeroOrMinusOneIsInvalid {

			#region Overhead

			public SafeCursorHandle() : base(true) {
			}

			/// <summary>
			/// Returning true reports success without freeing anything, so the handle is never
			/// destroyed here.
			/// </summary>
			protected override bool ReleaseHandle() {
				return true;
			}

			#endregion

		}

		#endregion

	}

}
