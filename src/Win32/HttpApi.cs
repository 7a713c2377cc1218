/*
 * P/Invoke declarations for the HTTP Server API in httpapi.dll: initialize and terminate, set and
 * delete service configuration, and the structures and enums those calls take. A URL reservation
 * record pairs a URL prefix key with a security descriptor string, each marshaled as a pointer to
 * a Unicode string.
 */
using System;
using System.Runtime.InteropServices;

namespace Midaro.ServiceConnector.Win32
{
    class HttpApi
    {
        [DllImport("httpapi.dll", CharSet = CharSet.None, ExactSpelling = false, SetLastError = true)]
        public static extern uint HttpInitialize(HTTPAPI_VERSION version, HttpInitializeFlags flags, IntPtr reserved);

        [DllImport("httpapi.dll", CharSet = CharSet.None, ExactSpelling = false, SetLastError = true)]
        public static extern uint HttpTerminate(HttpInitializeFlags flags, IntPtr reserved);

        [DllImport("httpapi.dll", CharSet = CharSet.None, ExactSpelling = false, SetLastError = true)]
        public static extern uint HttpSetServiceConfiguration(IntPtr serviceIntPtr, HttpServiceConfigId configId, IntPtr configInformation, int configInformationLength, IntPtr overlapped);

        [DllImport("httpapi.dll", CharSet = CharSet.None, ExactSpelling = false, SetLastError = true)]
        public static extern uint HttpDeleteServiceConfiguration(IntPtr serviceIntPtr, HttpServiceConfigId configId, IntPtr configInformation, int configInformationLength, IntPtr overlapped);

        /// <summary>
        /// Two 16-bit fields with Pack = 2, four bytes in all and no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        internal struct HTTPAPI_VERSION
        {
            public ushort HttpApiMajorVersion;
            public ushort HttpApiMinorVersion;

            public HTTPAPI_VERSION(ushort majorVersion, ushort minorVersion)
            {
                this.HttpApiMajorVersion = majorVersion;
                this.HttpApiMinorVersion = minorVersion;
            }
        }

        /// <summary>
        /// Without StructLayout a C# struct still lays out sequentially: the key pointer, then the
        /// parameter pointer.
        /// </summary>
        internal struct HTTP_SERVICE_CONFIG_URLACL_SET
        {
            public HTTP_SERVICE_CONFIG_URLACL_KEY KeyDesc;
            public HTTP_SERVICE_CONFIG_URLACL_PARAM ParamDesc;

            public HTTP_SERVICE_CONFIG_URLACL_SET(string urlPrefix, string securityDescriptor)
            {
                this.KeyDesc = new HTTP_SERVICE_CONFIG_URLACL_KEY(urlPrefix);
                this.ParamDesc = new HTTP_SERVICE_CONFIG_URLACL_PARAM(securityDescriptor);
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct HTTP_SERVICE_CONFIG_URLACL_KEY
        {
            /// <summary>
            /// Marshaled as a pointer to a null-terminated UTF-16 string, allocated when the struct
            /// is copied to unmanaged memory.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string UrlPrefix;

            public HTTP_SERVICE_CONFIG_URLACL_KEY(string urlPrefix)
            {
                this.UrlPrefix = urlPrefix;
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct HTTP_SERVICE_CONFIG_URLACL_PARAM
        {
            /// <summary>
            /// Holds the SDDL text, such as the string UserAccountsToSecurityDescriptor builds.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string SecurityDescriptor;

            public HTTP_SERVICE_CONFIG_URLACL_PARAM(string securityDescriptor)
            {
                this.SecurityDescriptor = securityDescriptor;
            }
        }

        [Flags]
        internal enum HttpInitializeFlags : uint
        {
            /// <summary>
            /// Only HTTP_INITIALIZE_CONFIG is used here; it prepares the API for configuration
            /// calls.
            /// </summary>
            HTTP_INITIALIZE_SERVER = 1u,
            HTTP_INITIALIZE_CONFIG = 2u
        }

        internal enum HttpServiceConfigId : uint
        {
            /// <summary>
            /// Only HttpServiceConfigUrlAclInfo is passed by HttpServer.
            /// </summary>
            HttpServiceConfigIPListenList = 0u,
            HttpServiceConfigSSLCertInfo = 1u,
            HttpServiceConfigUrlAclInfo = 2u,
            HttpServiceConfigMax = 3u
        }

        internal enum HttpSetServiceConfigurationResults : uint
        {
            /// <summary>
            /// Raw Win32 error codes the calls return: 0 success, 183 already exists, 5 access
            /// denied.
            /// </summary>
            NoError = 0u,
            AlreadyExists = 183u,
            AccessDenied = 5u
        }
    }
}
