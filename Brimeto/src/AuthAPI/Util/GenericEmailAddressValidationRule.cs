/*
 * A WPF validation rule that accepts text passing ValidationChecks.IsEmailAddress. It also offers
 * an MX look-up for a domain, which answers from the shared domain cache before asking DNS.
 */
using DnsClient;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Brimeto.AuthAPI.Util
{
    public class GenericEmailAddressValidationRule : ValidationRule
    {
        public static IDictionary<string, bool> DomainCache => ValidationChecks.DomainCache;

        /// <summary>
        /// True when the domain has a mail server (MX record); throws when the look-up fails.
        /// </summary>
        public static async Task<bool> CheckMX(string domain)
        {
            // A domain already in the shared cache is answered without a DNS query.
            if (DomainCache.TryGetValue(domain, out bool known))
                return known;
            IDnsQueryResponse response = await new LookupClient().QueryAsync(domain, QueryType.MX);
            // True when at least one MX record came back; an answer with none gives false.
            return response.Answers.MxRecords().Any();
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // A value that is not a string becomes null and so is rejected.
            return ValidationChecks.IsEmailAddress(value as string) ? ValidationResult.ValidResult : new ValidationResult(false, "Please enter a valid e-mail address.");
        }
    }
}
