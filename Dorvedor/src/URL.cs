/*
 * Holds the API server base address and the default request headers.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Common;
using Dorvedor.Models;

namespace Dorvedor
{
	public class URL
	{
		/// <summary>
		/// Reads the config on each access and returns the first server flagged is_default; with
		/// none, FirstOrDefault gives null and reading url throws.
		/// </summary>
		public static string DefaultURL
		{
            get
            {
				return Config.Read().servers.Where(x => x.is_default == true).FirstOrDefault().url;
            }
		}
		public static string RefreshTokenURL = "/newtoken";
		static Dictionary<string, string> headers = new Dictionary<string, string>()
		{
			{ "Request-Origin", "app" }
		};
		/// <summary>
		/// Returns a new copy on each call, so callers can add headers without changing the shared
		/// defaults.
		/// </summary>
		public static Dictionary<string, string> Headers
		{
			get
			{
				Dictionary<string, string> customCopy = new Dictionary<string, string>();
				foreach (KeyValuePair<string, string> h in headers)
				{
					customCopy.Add(h.Key, h.Value);
				}
				return customCopy;
			}

		}
    }
}
