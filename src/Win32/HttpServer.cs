/*
 * Creates and deletes HTTP Server API URL reservations, either from a security descriptor string
 * or from account SIDs turned into one. Each operation initializes the API in config mode,
 * marshals a reservation record into unmanaged memory and makes the call. A finally block then
 * frees that memory and terminates the API, so Initialize and Terminate stay paired. Native
 * results are checked against a list of accepted codes: anything else becomes a Win32Exception,
 * and access denied becomes a SecurityException. Creating replaces an existing reservation by
 * deleting it and setting it again.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ComponentModel;
using System.Security;

namespace Midaro.ServiceConnector.Win32
{
    public sealed class HttpServer
    {
        /// <summary>
        /// Private constructor; the class is used only through its static methods.
        /// </summary>
        private HttpServer()
        {
        }

        /// <summary>
        /// Each account must be a SID in string form, such as "S-1-5-32-545", not an account name.
        /// </summary>
        public static void CreateUrlReservation(string url, string[] userAccounts)
        {
            CreateUrlReservation(url, UserAccountsToSecurityDescriptor(userAccounts));
        }

        public static void DeleteUrlReservation(string url, string[] userAccounts)
        {
            DeleteUrlReservation(url, UserAccountsToSecurityDescriptor(userAccounts));
        }

        /// <summary>
        /// Deletes the reservation matching both the URL and this descriptor string.
        /// </summary>
        public static void DeleteUrlReservation(string url, string securityDescriptor)
        {
            uint nativeResult = 0;
            // Stays zero until allocation, so the finally block can tell whether there is anything
            // to destroy.
            IntPtr nativePointer = IntPtr.Zero;

            // Config-mode initialization must precede the configuration calls; if it fails, the
            // exception comes before the try, so Terminate is not called for an API that never
            // started.
            nativeResult = HttpApi.HttpInitialize(new HttpApi.HTTPAPI_VERSION(1, 0), HttpApi.HttpInitializeFlags.HTTP_INITIALIZE_CONFIG, IntPtr.Zero);
            GuardNativeResult(nativeResult, "HttpApi.HttpInitialize");

            try
            {
                HttpApi.HTTP_SERVICE_CONFIG_URLACL_SET nativeStructure = new HttpApi.HTTP_SERVICE_CONFIG_URLACL_SET(
                    url,
                    securityDescriptor
                    );

                // The structure holds two string pointers; StructureToPtr allocates them, and
                // DestroyStructure frees them below before the block itself.
                nativePointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(nativeStructure.GetType()));
                // false because the new block holds no earlier strings to free.
                Marshal.StructureToPtr(nativeStructure, nativePointer, false);

                // The size passed is that of the two-pointer record; the strings it points to sit
                // in separate allocations.
                nativeResult = HttpApi.HttpDeleteServiceConfiguration(
                    IntPtr.Zero,
                    HttpApi.HttpServiceConfigId.HttpServiceConfigUrlAclInfo,
                    nativePointer,
                    Marshal.SizeOf(nativeStructure),
                    IntPtr.Zero
                    );
                // Success and access denied both pass here; any other code throws a
                // Win32Exception.
                GuardNativeResult(nativeResult, "HttpApi.HttpDeleteServiceConfiguration",
                    (uint)HttpApi.HttpSetServiceConfigurationResults.NoError,
                    (uint)HttpApi.HttpSetServiceConfigurationResults.AccessDenied);

                if (nativeResult == (uint)HttpApi.HttpSetServiceConfigurationResults.AccessDenied)
                {
                    throw new SecurityException("Unable to delete url reservation. Access denied.");
                }
            }
            finally
            {
                // Skipped when the failure came before allocation; FreeCoTaskMem on a zero pointer
                // does nothing.
                if (IntPtr.Zero != nativePointer)
                    Marshal.DestroyStructure(nativePointer, typeof(HttpApi.HTTP_SERVICE_CONFIG_URLACL_SET));
                Marshal.FreeCoTaskMem(nativePointer);

                // Runs on every path after a successful Initialize; if it fails, its
                // Win32Exception replaces any exception thrown in the try block.
                nativeResult = HttpApi.HttpTerminate(HttpApi.HttpInitializeFlags.HTTP_INITIALIZE_CONFIG, IntPtr.Zero);
                GuardNativeResult(nativeResult, "HttpApi.HttpTerminate");
            }
        }

        /// <summary>
        /// Adds a reservation with this descriptor, replacing one that already exists for the URL.
        /// </summary>
        public static void CreateUrlReservation(string url, string securityDescriptor)
        {
            uint nativeResult = 0;
            IntPtr nativePointer = IntPtr.Zero;

            // Same initialization as for deleting, with the same rule that a failure throws before
            // the try.
            nativeResult = HttpApi.HttpInitialize(new HttpApi.HTTPAPI_VERSION(1, 0), HttpApi.HttpInitializeFlags.HTTP_INITIALIZE_CONFIG, IntPtr.Zero);
            GuardNativeResult(nativeResult, "HttpApi.HttpInitialize");

            try
            {
                HttpApi.HTTP_SERVICE_CONFIG_URLACL_SET nativeStructure = new HttpApi.HTTP_SERVICE_CONFIG_URLACL_SET(
                    url,
                    securityDescriptor
                    );

                nativePointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(nativeStructure.GetType()));
                // false because the freshly allocated block holds nothing to free yet.
                Marshal.StructureToPtr(nativeStructure, nativePointer, false);

                nativeResult = HttpApi.HttpSetServiceConfiguration(
                    IntPtr.Zero,
                    HttpApi.HttpServiceConfigId.HttpServiceConfigUrlAclInfo,
                    nativePointer,
                    Marshal.SizeOf(nativeStructure),
                    IntPtr.Zero
                    );
                // A reservation that already exists is deleted and set again, so the new descriptor
                // wins instead of keeping the old one.
                GuardNativeResult(nativeResult, "HttpApi.HttpSetServiceConfiguration",
                    (uint)HttpApi.HttpSetServiceConfigurationResults.AlreadyExists,
                    (uint)HttpApi.HttpSetServiceConfigurationResults.AccessDenied,
                    (uint)HttpApi.HttpSetServiceConfigurationResults.NoError);

                // The same marshaled record is reused for the delete and for the second set.
                if (nativeResult == (uint)HttpApi.HttpSetServiceConfigurationResults.AlreadyExists)
                {
                    nativeResult = HttpApi.HttpDeleteServiceConfiguration(
                        IntPtr.Zero,
                        HttpApi.HttpServiceConfigId.HttpServiceConfigUrlAclInfo,
                        nativePointer,
                        Marshal.SizeOf(nativeStructure),
                        IntPtr.Zero
                        );
                    // Only success is accepted for this delete; any other result throws.
                    GuardNativeResult(nativeResult, "HttpApi.HttpDeleteServiceConfiguration");

                    nativeResult = HttpApi.HttpSetServiceConfiguration(
                        IntPtr.Zero,
                        HttpApi.HttpServiceConfigId.HttpServiceConfigUrlAclInfo,
                        nativePointer,
                        Marshal.SizeOf(nativeStructure),
                        IntPtr.Zero
                        );
                    // The second set goes through the same accepted codes as the first.
                    GuardNativeResult(nativeResult, "HttpApi.HttpSetServiceConfiguration",
                        (uint)HttpApi.HttpSetServiceConfigurationResults.AlreadyExists,
                        (uint)HttpApi.HttpSetServiceConfigurationResults.AccessDenied,
                        (uint)HttpApi.HttpSetServiceConfigurationResults.NoError);
                }

                // Access denied from either set call ends here as a SecurityException.
                if (nativeResult == (uint)HttpApi.HttpSetServiceConfigurationResults.AccessDenied)
                {
                    throw new SecurityException("Unable to create url reservation. Access denied.");
                }
            }
            finally
            {
                if (IntPtr.Zero != nativePointer)
                    Marshal.DestroyStructure(nativePointer, typeof(HttpApi.HTTP_SERVICE_CONFIG_URLACL_SET));
                Marshal.FreeCoTaskMem(nativePointer);

                nativeResult = HttpApi.HttpTerminate(HttpApi.HttpInitializeFlags.HTTP_INITIALIZE_CONFIG, IntPtr.Zero);
                GuardNativeResult(nativeResult, "HttpApi.HttpTerminate");
            }
        }

        /// <summary>
        /// Builds an SDDL string holding only a DACL, with one allow entry per account.
        /// </summary>
        private static string UserAccountsToSecurityDescriptor(params string[] userAccounts)
        {
            // Neither a container nor a directory-object ACL; its capacity is the number of
            // accounts.
            DiscretionaryAcl dacl = new DiscretionaryAcl(false, false, userAccounts.Length);

            foreach (string userAccount in userAccounts)
            {
                // Parses the SID string form; the text must already be a SID.
                SecurityIdentifier sid = new SecurityIdentifier(userAccount);
                // Grants access mask 0x20000000 to the account, with no inheritance or
                // propagation.
                dacl.AddAccess(AccessControlType.Allow, sid, 536870912, InheritanceFlags.None, PropagationFlags.None);
            }

            // Owner and group are null and flagged as defaulted; the DACL is marked present.
            CommonSecurityDescriptor commonSD = new CommonSecurityDescriptor(false, false, ControlFlags.OwnerDefaulted | ControlFlags.GroupDefaulted | ControlFlags.DiscretionaryAclPresent, null, null, null, dacl);
            // Only the access section is written, so the string holds the D: part and no owner or
            // group.
            return commonSD.GetSddlForm(AccessControlSections.Access);
        }

        private static void GuardNativeResult(uint nativeResult, string nativeMethod)
        {
            // Single-code form: only success passes.
            GuardNativeResult(nativeResult, nativeMethod, (uint)HttpApi.HttpSetServiceConfigurationResults.NoError);
        }

        private static void GuardNativeResult(uint nativeResult, string nativeMethod, params uint[] validResults)
        {
            // A code outside the list throws with the method name and the code in lowercase hex,
            // so 87 shows as "0x57".
            if (!validResults.Contains(nativeResult))
                throw new Win32Exception(string.Format("Method call {0} returned 0x{1:x}.", nativeMethod, nativeResult));
        }
    }
}
