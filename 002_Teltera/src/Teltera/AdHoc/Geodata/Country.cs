/*
 * Plain data classes for a geographic hierarchy: a Country holds States and Cities, a State points
 * back to its Country and holds its own Cities, and a City points to its State. Every dictionary
 * compares its string keys ignoring case under the invariant culture. The Alt dictionaries map a
 * key to a list, so one key can lead to several states or cities.
 */
using System;
using System.Collections.Generic;

namespace Teltera.AdHoc.Geodata
{
    class City
    {
        public String Name;
        public String AsciiName;
        public String[] AlternateNames;
        public float Latitude;
        public float Longitude;
        public long Population;
        public String[] PostalCodes;
        public State State;

        /// <summary>
        /// Passes longitude as the first, X, argument and latitude as the second.
        /// </summary>
        public MapPt GetLocation()
        {
            return new MapPt(Longitude, Latitude);
        }
    }
    class Country
    {
        public String ISO;
        public String ISO3;
        public Int16 ISONumeric;
        public String Name;
        public String[] AlternateNames;
        public Dictionary<String, State> States = new Dictionary<string, State>(StringComparer.InvariantCultureIgnoreCase);
        public Dictionary<String, List<State>> StatesAlt = new Dictionary<string, List<State>>(StringComparer.InvariantCultureIgnoreCase);
        public Dictionary<String, City> Cities = new Dictionary<string, City>(StringComparer.InvariantCultureIgnoreCase);
        public Dictionary<String, List<City>> CitiesAlt = new Dictionary<string, List<City>>(StringComparer.InvariantCultureIgnoreCase);
    }
    class State
    {
        public String Name;
        public String AsciiName;
        public String Code;
        public String[] AlternateNames;
        public Country Country;
        public Dictionary<String, City> Cities = new Dictionary<string, City>(StringComparer.InvariantCultureIgnoreCase);
        public Dictionary<String, List<City>> CitiesAlt = new Dictionary<string, List<City>>(StringComparer.InvariantCultureIgnoreCase);
    }
}
