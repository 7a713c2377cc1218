/*
 * Static argument checks that each throw at a failed condition, so a caller can validate an input
 * in one line. Null checks throw ArgumentNullException, and every other check throws
 * ArgumentException.
 */
using System;

namespace Midaro.ServiceConnector.Diagnostics
{
    /// <summary>
    /// Argument checks; each failure puts only the argument name, or for True the message, in the
    /// exception.
    /// </summary>
    public static class Guard
    {
        public static void NotNull(object instance)
        {
            // Puts "<unknown>" in the exception when the caller gives no name.
            Guard.NotNull(instance, "<unknown>");
        }

        public static void NotNull(object instance, string argumentName)
        {
            if (null == instance)
                throw new ArgumentNullException(argumentName);
        }

        public static void True(bool condition, string message)
        {
            if (!condition)
                throw new ArgumentException(message);
        }

        public static void NotEmpty(Guid instance, string argumentName)
        {
            // Only the all-zero Guid fails; any other value passes.
            if (Guid.Empty == instance)
                throw new ArgumentException(argumentName);
        }

        public static void NotEmpty(System.Collections.ICollection collection, string argumentName)
        {
            // A null collection counts as empty, so one call covers both cases.
            if (null == collection || collection.Count == 0)
                throw new ArgumentException(argumentName);
        }

        public static void NotEmpty(string instance, string argumentName)
        {
            // A null or empty string fails; a string of spaces passes.
            if (String.IsNullOrEmpty(instance))
                throw new ArgumentException(argumentName);
        }
    }
}
