/*
 * A country list in which each entry has a name, initials, ISO code, dialing code and base URL,
 * plus a flag image described by its file name, format, size in pixels and a thumbnail flag. Both
 * entry types are nested inside Countries.
 */
using Common;
using System.Collections.Generic;

namespace Dorvedor.CloudModels
{
    public class Countries
    {
        public List<CountryInfo> countries;
        public class CountryInfo
        {
            public string name;
            public string initials;
            public string a2_iso;
            public string dialing_code;
            public string base_url;
            
            public FlagInfo flag;

            
        }

        public class FlagInfo
        {
            public string mymetype;
            public string format;
            public string filename;
            public int width;
            public string id;
            public int height;
            public bool thumbnail;
        }
    }
}
