/*
 * Builds the details passed to IHostLicenseInfoProvider.LicenseInvalidAsync. Build starts from the
 * reason and then tries to read JSON error details from an EDIT child window of the given process.
 * The Exception array is copied over only when that read and the parse both succeed.
 */
#nullable enable

using ixrinia.Communications;
using Newtonsoft.Json;
using System;
using System.Runtime.InteropServices;

namespace ixrinia.License
{
    /// <summary>
    /// Invalid license details
    /// </summary>
    public struct InvalidLicenseDetails
    {
        /// <summary>
        /// Win32 message ids for reading an edit control's text and its length.
        /// </summary>
        private const int WM_GETTEXT = 13;
        private const int WM_GETTEXTLENGTH = 14;
        private const string EDITCLASS = "EDIT";

        /// <summary>
        /// Build
        /// </summary>
        /// <param name="reason"></param>
        /// <param name="process"></param>
        /// <returns></returns>
        public static InvalidLicenseDetails Build(string reason,
            IProcessHandle? process)
        {
            var details = new InvalidLicenseDetails(reason);
            // A null process or a missing edit box leaves only Reason set.
            var editBox = process?.FindByWindowClass(EDITCLASS);

            if (editBox != null)
            {
                var textLength = editBox.SendMessage(WM_GETTEXTLENGTH, 0, 0);

                if (textLength > 0)
                {
                    // Sized in UTF-16 bytes with room for a terminator: a length of 10 gives (10 +
                    // 1) * 2 = 22 bytes.
                    var unmanagedPointer = Marshal.AllocHGlobal((((int)textLength) + 1) * 2);

                    try
                    {
                        // The lParam carries the buffer address for the window to fill.
                        editBox.SendMessage(WM_GETTEXT, textLength, (uint)unmanagedPointer.ToInt32());
                        // Reads up to the first null terminator in the buffer.
                        string? json = Marshal.PtrToStringAuto(unmanagedPointer);
                        if (json != null)
                        {
                            var hostLicenseErrorDetails = JsonConvert
                                    .DeserializeObject<HostLicenseErrorDetails>(json);
                            // Any failure in the read or the JSON parse is swallowed by the catch
                            // below, leaving Exception null.
                            details.Exception = hostLicenseErrorDetails.Exception;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        // Runs on every path after the allocation, so the buffer is freed even
                        // when parsing throws.
                        Marshal.FreeHGlobal(unmanagedPointer);
                    }
                }
            }

            return details;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="reason"></param>
        public InvalidLicenseDetails(string reason)
        {
            Reason = reason;
            // A struct constructor must assign every property before returning.
            Exception = null;
        }

        /// <summary>
        /// Reason
        /// </summary>
        public string Reason { get; set; }

        /// <summary>
        /// Exception
        /// </summary>
        public (string type,
            string message,
            string stack)[]? Exception { get; set; }
    }
}
