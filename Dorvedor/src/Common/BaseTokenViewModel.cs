using System;
using System.Text;
using Newtonsoft.Json;

namespace Common
{
    /// <summary>
    /// Reads the claims of a JWT.
    /// </summary>
    public class BaseTokenViewModel
    {
        /// <summary>
        /// Decodes the payload, the token's middle segment, from base64url JSON into T.
        /// </summary>
        public T GetPayloadObject<T>(string jwt)
        {
            string payload = jwt.Split('.')[1].Replace('-', '+').Replace('_', '/');
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
        }
    }
}
