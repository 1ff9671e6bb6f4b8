using System;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Brimeto.AuthAPI
{
    public static class NewtonSoftExtensions
    {
        /// <summary>
        /// A missing key (null), JSON null, "" and an empty array or object all count as empty.
        /// </summary>
        public static bool IsNullOrEmpty(this JToken token)
        {
            return token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined ||
                   (token.Type == JTokenType.String && (string)token == "") ||
                   ((token.Type == JTokenType.Array || token.Type == JTokenType.Object) && !token.HasValues);
        }

        /// <summary>
        /// Throws for anything that is not a date, for example false.
        /// </summary>
        public static DateTime GetDateTime(JToken token)
        {
            return token.Type == JTokenType.Date ? token.Value<DateTime>() : DateTime.Parse((string)token, CultureInfo.InvariantCulture);
        }
    }
}
