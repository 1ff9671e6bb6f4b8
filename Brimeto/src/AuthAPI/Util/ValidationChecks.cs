using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Brimeto.AuthAPI.Util
{
    /// <summary>
    /// The checks behind the validation rules, kept free of WPF types.
    /// </summary>
    public static class ValidationChecks
    {
        /// <summary>
        /// MX look-up results per domain; a domain known to have no mail server makes its addresses invalid.
        /// </summary>
        public static IDictionary<string, bool> DomainCache { get; } = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        public static bool IsEmailAddress(string address)
        {
            if (address == null || !Regex.IsMatch(address.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
                return false;
            return !DomainCache.TryGetValue(address.Split('@')[1].Trim(), out bool hasMX) || hasMX;
        }

        /// <summary>
        /// A token is one word of letters and digits, as it is sent by e-mail.
        /// </summary>
        public static bool IsToken(string token)
        {
            return token != null && Regex.IsMatch(token.Trim(), @"^[A-Za-z0-9]{4,64}$");
        }
    }
}
