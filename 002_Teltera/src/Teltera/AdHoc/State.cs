/*
 * Plain data holders: a State owns a list of City objects and each City a list of postal codes,
 * both lists starting empty.
 */
using System.Collections.Generic;

namespace Teltera.AdHoc
{
    class City
    {
        public string Name;
        public float Longitude;
        public float Latitude;
        public List<string> PostalCodes = new List<string>();
        public int Population;
    }

    class State
    {
        public string Name;
        public string ShortName;
        public List<City> Cities = new List<City>();
    }
}
