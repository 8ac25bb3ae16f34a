/*
 * Reads the server list from a config.json resource embedded in this assembly and exposes it
 * through static properties. Every access to Servers or DefaultServer calls Read again, so the
 * resource is opened and parsed anew each time; nothing is cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace Dorvedor.Models
{
    public class Config
    {
        public List<ServerInfo> servers;

        /// <summary>
        /// Null when no server has is_default set; if several have it, the first in file order is
        /// returned.
        /// </summary>
        public static ServerInfo DefaultServer { get { return Servers.Where(x => x.is_default).FirstOrDefault(); } }
        public static List<ServerInfo> Servers { get { return Read().servers; } }

        /// <summary>
        /// Throws, with the cause, when the resource is missing or does not parse.
        /// </summary>
        public static Config Read()
        {
            Config config = new Config();
            try
            {
                string fileName = "config.json";
                var assembly = typeof(Config).GetTypeInfo().Assembly;
                // The resource name is the assembly name, a dot and config.json. A missing
                // resource yields a null stream, the StreamReader constructor then throws, and the
                // catch wraps that error.
                using (var reader = new System.IO.StreamReader(assembly.GetManifestResourceStream($"{assembly.GetName().Name}.{fileName}")))
                {
                    config = JsonConvert.DeserializeObject<Config>(reader.ReadToEnd());
                }
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("config.json could not be read", e);
            }
            return config;
        }
    }

    public class ServerInfo
    {
        public string url;
        public string stripe_clientid;
        public bool sandbox;
        public bool is_default;
        public bool can_choose_server;
    }
}
