using System.ComponentModel;

namespace Melratra.Helpers
{
    /// <summary>
    /// Represents errors happening as a result of NT/NTSTATUS operations.
    /// </summary>
    public class NtException : Win32Exception
    {
        public NtException(uint status, string message)
            : base(message)
        {
            // The NTSTATUS bits are kept unchanged. Codes with the high bit set become negative
            // HResult values.
            HResult = (int)status;
        }

        /// <summary>
        /// error becomes the Win32 NativeErrorCode, and status goes into HResult.
        /// </summary>
        public NtException(int error, uint status, string message)
            : base(error, message)
        {
            HResult = (int)status;
        }
    }
}
