/*
 * Rebuilds a URI on another scheme, host and port while keeping its path and escaped query.
 */
using System;

namespace Midaro.ServiceConnector
{
    public static class SystemExtensions
    {
        public static string ReplaceUriAuthority(this Uri uri, Uri newAuthority)
        {
            UriBuilder newUri = new UriBuilder(newAuthority);
            newUri.Path = uri.AbsolutePath;
            newUri.Query = uri.GetComponents(UriComponents.Query, UriFormat.UriEscaped);
            return newUri.ToString();
        }
    }
}
