using Newtonsoft.Json.Linq;

namespace Common
{
    public static class StringExtensions
    {
        /// <summary>
        /// False for null, blank or text that does not parse as JSON.
        /// </summary>
        public static bool ValidateJSON(this string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }
            try
            {
                JToken.Parse(value);
                return true;
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                return false;
            }
        }
    }
}
