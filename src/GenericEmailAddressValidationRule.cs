using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Windows.Controls;
using DnsClient;

namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// Checks an e-mail address's syntax, and refuses it when its domain is known to take no mail.
    /// </summary>
    public class GenericEmailAddressValidationRule : ValidationRule
    {
        /// <summary>
        /// Per domain, whether it has an MX record; domains not yet checked are absent.
        /// </summary>
        public static Dictionary<string, bool> DomainCache { get; } = new Dictionary<string, bool>();

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string address = (value as string)?.Trim();
            try
            {
                var mail = new MailAddress(address);
                if (mail.Address == address && !(DomainCache.TryGetValue(mail.Host, out bool hasMX) && !hasMX))
                    return ValidationResult.ValidResult;
            }
            catch
            {
            }
            return new ValidationResult(false, Texts.InvalidEmailAddress);
        }

        /// <summary>
        /// Whether the domain has an MX record.
        /// </summary>
        public static async Task<bool> CheckMX(string domain)
        {
            IDnsQueryResponse response = await new LookupClient().QueryAsync(domain, QueryType.MX);
            return !response.HasError && response.Answers.MxRecords().Any();
        }
    }
}
