/*
 * Resolves City objects from the geodata settings by country, state and city name. Each container
 * is checked in its exact-name map Cities and then in its CitiesAlt map, where one name can list
 * several cities and the most populous one is taken. A CitiesAlt hit replaces an exact hit. The
 * multi-level lookups try state lists first and fall back to treating the state name as a country
 * name.
 */
using System.Collections.Generic;
using System.Linq;
using Teltera.AdHoc;
using Teltera.AdHoc.Geodata;

namespace Teltera.AdHoc.Toolkits
{
    internal static class GeoToolkit
    {
        #region Public
        internal static City GetPopCity(this List<City> list)
        {
            // OrderByDescending is a stable sort, so among equal populations the earliest list
            // entry wins; an empty list makes First throw InvalidOperationException.
            return list.OrderByDescending(i1 => i1.Population).First();
        }

        internal static bool TryGetCity(this Country country, string cityName, out City city)
        {
            city = null;
            if (country.Cities.ContainsKey(cityName))
                city = country.Cities[cityName];
            // This check runs after the exact map, so when both maps hold the name the
            // alternate-name result overwrites the exact one.
            if (country.CitiesAlt.ContainsKey(cityName))
                city = country.CitiesAlt[cityName].GetPopCity();
            return city != null;
        }

        internal static bool TryGetCity(this State state, string cityName, out City city)
        {
            city = null;
            if (state.Cities.ContainsKey(cityName))
                city = state.Cities[cityName];
            if (state.CitiesAlt.ContainsKey(cityName))
                city = state.CitiesAlt[cityName].GetPopCity();
            return city != null;
        }

        internal static bool TryGetStateCity(string stateName, string cityName, out City city)
        {
            city = null;
            City rc = null;
            List<State> states;
            // Any stops at the first state whose lookup succeeds, so rc holds that state's city; a
            // failed lookup leaves rc null.
            if (TypeToolkit.TryGet(AdHocSettings.WorldStatesAlt, new[] { stateName }, out states) && states.Any(s => s.TryGetCity(cityName, out rc)))
            {
                city = rc;
            }
            else
            {
                // Otherwise stateName is retried as a country key, which covers names that are
                // countries rather than states.
                Country country;
                if (TypeToolkit.TryGet(AdHocSettings.Countries, new[] { stateName }, out country) && country.TryGetCity(cityName, out rc))
                    city = rc;
            }
            return city != null;
        }

        internal static bool TryGetCountryStateCity(string countryName, string stateName, string cityName, out City result)
        {
            City city = null;
            result = city;
            Country country;
            if (!TypeToolkit.TryGet(AdHocSettings.Countries, new[] { countryName }, out country))
                return false;
            if (country.StatesAlt.TryGetCity(stateName, cityName, out city))
                result = city;
            // This runs even when the state lookup already succeeded, so a country keyed by
            // stateName overrides that result.
            if (AdHocSettings.Countries.ContainsKey(stateName) && AdHocSettings.Countries[stateName].TryGetCity(cityName, out city))
                result = city;
            return result != null;
        }

        internal static bool TryGetCity(this Dictionary<string, List<State>> statesAlt, string stateName, string cityName, out City result)
        {
            City city = null;
            result = null;
            List<State> states;
            if (TypeToolkit.TryGet(statesAlt, new[] { stateName }, out states) && states.Any(s => s.TryGetCity(cityName, out city)))
            {
                result = city;
            }
            return result != null;
        }
        #endregion Public
    }
}
