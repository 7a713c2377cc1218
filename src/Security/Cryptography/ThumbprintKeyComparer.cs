/*
 * Equality comparer for thumbprint strings that ignores letter case.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Midaro.ServiceConnector.Security.Cryptography
{
    public class ThumbprintKeyComparer : IEqualityComparer<string>
    {
        #region IEqualityComparer Members

        public bool Equals(string x, string y)
        {
            return StringComparer.OrdinalIgnoreCase.Equals(x, y);
        }

        public int GetHashCode(string obj)
        {
            // Upper-casing with the invariant culture gives equal hashes to strings Equals treats
            // as equal, such as "ab12" and "AB12"; a null argument throws NullReferenceException.
            return obj.ToUpper(CultureInfo.InvariantCulture).GetHashCode();
        }

        #endregion
    }
}
