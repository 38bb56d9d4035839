using System;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Brimeto.Utils
{
    public static class JTokenExtensions
    {
        /// <summary>
        /// True for a missing token, a JSON null and an empty string, array or object.
        /// </summary>
        public static bool IsNullOrEmpty(this JToken token)
            => token == null
            || token.Type == JTokenType.Null
            || token.Type == JTokenType.Undefined
            || (token.Type == JTokenType.String && (string)token == "")
            || ((token.Type == JTokenType.Array || token.Type == JTokenType.Object) && !token.HasValues);

        /// <summary>
        /// Reads a date token or a date string. Any other token, such as false, throws.
        /// </summary>
        public static DateTime GetDateTime(this JToken token)
        {
            if (token?.Type == JTokenType.Date)
                return (DateTime)token;
            if (token?.Type == JTokenType.String)
                return DateTime.Parse((string)token, CultureInfo.InvariantCulture);
            throw new FormatException($"Not a date: {token}");
        }
    }
}
