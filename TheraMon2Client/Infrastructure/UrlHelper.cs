using System;

namespace TheraMon2Client.Infrastructure
{
    internal static class UrlHelper
    {
        /// <summary>
        /// Escapes a value for the query part of a URL.
        /// </summary>
        internal static string Encode(string value)
        {
            return Uri.EscapeDataString(value ?? string.Empty);
        }
    }
}
