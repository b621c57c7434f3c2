/*
 * Keeps a share of the settings class: static settings properties, lookup tables from city, state
 * and short code names to map points or to other names, and caches of lower-case copies of
 * configured lists. Most properties read through GetValue and write through SetValue, and each
 * setter logs the new value before storing it. Several getters build a value on first use and then
 * cache it in StaticSharedStorage, in the session cache or back in the settings store, so later
 * calls get the same object. The two URL getters turn a configured viewer path into an absolute
 * URL based on the current HTTP request. TryGetAdHocConfigOrCreateAndSetNewIfFailure restores the
 * config object, falls back to a custom factory when that fails, and stores what the factory
 * returns.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.Caching;
using Npgsql;
using System.Data;

using System.Windows.Forms;
using System.Reflection;
using System.Data.Common;
using System.Web.UI;
using System.Runtime.ExceptionServices;
using System.Configuration;

namespace Teltera.AdHoc
{
    public partial class AdHocSettings : Settings
    {
        #region private Consts
        //allow to use keys which issued for 2.* version of ahr
        internal const bool AllowOlderKeys = false;

        /// <summary>
        /// A const value is copied into each assembly that reads it at build time, so changing it
        /// means rebuilding those callers as well as this one.
        /// </summary>
        internal const string PoweredByTelteraAnchor = "http://www.teltera.example";
        #endregion

        #region Deprecated setunget
        /// <summary>
        /// These are plain public static fields with no storage, logging or defaults behind them.
        /// Assigning one only changes the field, and every use is flagged as obsolete at build
        /// time.
        /// </summary>
        [Obsolete("Setting No Longer Available")]
        public static bool ShowReportListIntro;
        [Obsolete("Setting No Longer Available")]
        public static bool CheckConnectionString;
        [Obsolete("Setting No Longer Available")]
        public static string DashboardTabsCss;
        [Obsolete("Setting No Longer Available")]
        public static string DashboardTabsCssUrl;
        /// <summary>
        /// Like its neighbours, this field starts at the default value of its type until something
        /// assigns it.
        /// </summary>
        [Obsolete("Setting No Longer Available")]
        public static TelteraAdHocEdition Edition;
        [Obsolete("Setting No Longer Available")]
        public static bool IsDatabaseMode;
        [Obsolete("Setting No Longer Available")]
        public static bool ShowAddFieldInReportView;
        [Obsolete("Setting No Longer Available")]
        public static bool ShowTools;
        [Obsolete("Setting No Longer Available")]
        public static bool UseLimitedPagination;
        [Obsolete("Setting No Longer Available")]
        public static bool AllowBreaksOnHeading;
        [Obsolete("Setting No Longer Available")]
        public static bool ShowReadOnlyCheckbox;


        #endregion
        #region Gauge Settings

        /// <summary>
        /// Builds the gauge drawers on first use. The collection lives in the settings store under
        /// the key "RadialGaugeDrawerCollection", not in a backing field.
        /// </summary>
        internal static Teltera.AdHoc.Gauge.RadialGaugeDrawerCollection RadialGaugeDrawerCollection
        {
            get
            {
                // The direct cast throws InvalidCastException if some other type was stored under
                // this key; a null stored value passes through as null.
                Teltera.AdHoc.Gauge.RadialGaugeDrawerCollection gaugeDrawers = (Teltera.AdHoc.Gauge.RadialGaugeDrawerCollection)AdHocSettings.GetValue("RadialGaugeDrawerCollection");
                // A null result means the collection has not been built yet, so the getter starts
                // the build instead of returning null.
                if (gaugeDrawers == null)
                {
                    // InitializeGauges is expected to write the collection under the same key,
                    // because the next line reads it back from the store rather than taking a
                    // return value.
                    InitializeGauges();
                    // This second read is not checked again, so if InitializeGauges stored nothing
                    // the getter returns null to its caller.
                    gaugeDrawers = (Teltera.AdHoc.Gauge.RadialGaugeDrawerCollection)AdHocSettings.GetValue("RadialGaugeDrawerCollection");
                }
                return gaugeDrawers;
            }
            // The setter logs the assignment before it validates it, so a rejected null still
            // appears in the settings log.
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "RadialGaugeDrawerCollection", LogCommand.AddVariableBaseDesc,
                    "value", value, true);
                if (value == null)
                {
                    // The exception has no parameter name; the only sign of the cause is its type.
                    throw new ArgumentNullException();
                }
                // Replaces the stored collection completely, so the next get returns this instance
                // and InitializeGauges is not called.
                AdHocSettings.SetValue("RadialGaugeDrawerCollection", value);
            }
        }

        #endregion
    }

    public partial class AdHocSettings: Settings
    {
        #region Teltera

        /// <summary>
        /// Starts as false. In this file it is only read, through the read-only ITextSharpDllExists
        /// property.
        /// </summary>
        private static bool _iTextSharpDllExists;

        /// <summary>
        /// Nullable, so besides true and false it can hold a third state, null, which is its
        /// starting value.
        /// </summary>
        private static bool? _mapsInitialized;

        /// <summary>
        /// contains the exception if the license key is not valid.
        /// It returns null if the license key is valid.
        /// </summary>
        private static Exception _licenseKeyException;
        
        #region stateProvince listings
        /// <summary>
        /// The objects represents a list of created MapPt (Geography objects) and assign them using the unique city name.
        /// </summary>
        internal readonly static Dictionary<string, MapPt> Cities = new Dictionary<string, MapPt>
        {
            //cities
            {"Brno/Moravsky Kras", new MapPt(157561, 6009085){Name = "Brno/Moravsky Kras"}},
            {"Ceske Budejovice", new MapPt(-456248, 6538122){Name = "Ceske Budejovice"}},
            {"Jihlava", new MapPt(-137058, 6373491){Name = "Jihlava"}},
            {"Ostrava", new MapPt(196147, 6222065){Name = "Ostrava"}},
            {"Trebíc", new MapPt(255265, 6263458){Name = "Trebíc"}},
            {"Usti Nad Labem", new MapPt(-442295, 7003583){Name = "Usti Nad Labem"}},
            {"Ústi nad Labem", new MapPt(-442295, 6939261){Name = "Ústi nad Labem"}},
            {"Zlin", new MapPt(98820, 6215683){Name = "Zlin"}},
            {"Ringkøbing", new MapPt(-84785, 7129103){Name = "Ringkøbing"}},
            {"Aalborg", new MapPt(-37753, 7290496){Name = "Aalborg"}},
            {"Grenoble", new MapPt(202838, 5636950){Name = "Grenoble"}},
            {"Lille", new MapPt(117167, 6192955){Name = "Lille"}},
            {"Marseille", new MapPt(270100, 5561634){Name = "Marseille"}},
            {"Montpellier", new MapPt(129240, 5572219){Name = "Montpellier"}},
            {"Nancy", new MapPt(257040, 6118778){Name = "Nancy"}},
            {"Toulouse", new MapPt(190028, 5561882){Name = "Toulouse"}},
            {"Cox Bazar", new MapPt(1829661, 2413301){Name = "Cox Bazar"}},
            {"Dhaka", new MapPt(1798645, 2604824){Name = "Dhaka"}},
            {"Düsseldorf", new MapPt(160988, 6557382){Name = "Düsseldorf"}},
            {"Ernakulam", new MapPt(1465063, 1067043){Name = "Ernakulam"}},
            {"Assen", new MapPt(223185, 6750947){Name = "Assen"}},
            {"Den Haag", new MapPt(146142, 6811528){Name = "Den Haag"}},
            {"Groningen", new MapPt(216030, 6752059){Name = "Groningen"}},
            {"Maastricht", new MapPt(181499, 6725816){Name = "Maastricht"}},
            {"Tegucigalpa", new MapPt(-8968670, 1197080){Name = "Tegucigalpa"}},
            {"Buçaco", new MapPt(-984111, 4608157){Name = "Buçaco"}},
            {"Figueira Da Foz", new MapPt(-991405, 4537944){Name = "Figueira Da Foz"}},
            {"Lisboa", new MapPt(-1040093, 4680637){Name = "Lisboa"}},
            {"Oliveira Do Hospital", new MapPt(-965368, 4480991){Name = "Oliveira Do Hospital"}},
            {"Porto", new MapPt(-1021449, 4828925){Name = "Porto"}},
            {"Agadez", new MapPt(306243, 1809032){Name = "Agadez"}},
            {"Borgou", new MapPt(265896, 1234378){Name = "Borgou"}},
            {"Dosso", new MapPt(315002, 1310492){Name = "Dosso"}},
            {"Kani Yerkaden", new MapPt(296731, 1776682){Name = "Kani Yerkaden"}},
            {"Kouré", new MapPt(311890, 1369482){Name = "Kouré"}},
            {"Ouagadougou", new MapPt(-159291, 1329379){Name = "Ouagadougou"}},
            {"Abuja", new MapPt(363899, 1029905){Name = "Abuja"}},
            {"Ajaokuta", new MapPt(395993, 856181){Name = "Ajaokuta"}},
            {"Jos", new MapPt(395304, 947035){Name = "Jos"}},
            {"Lokoja", new MapPt(369293, 865374){Name = "Lokoja"}},
            {"Zagpouen", new MapPt(318219, 874232){Name = "Zagpouen"}}
        };
        /// <summary>
        /// The objects represents a list of created MapPt (Geography objects) and assign them using the unique State name.
        /// example Arizona = MapPt(AZ,Arizona)
        /// This object contains location data in degrees using Geodetic Datum WGS 84
        /// </summary>
        internal readonly static Dictionary<string, MapPt> StatesCities = new Dictionary<string, MapPt>
        {
            //States
            {"Alabama", new MapPt(-93.745, 30.2493){Name = "Alabama"}},
            {"Alaska", new MapPt(-164.1595711669999, 57.87233811079998){Name = "Alaska"}},
            {"Arizona", new MapPt(-115.5671, 31.2575){Name = "Arizona"}},
            {"Arkansas", new MapPt(-102.4788, 32.4321){Name = "Arkansas"}},
            {"California", new MapPt(-161.0072, 44.9957){Name = "California"}},
            {"Colorado", new MapPt(-116.8998, 31.2325){Name = "Colorado"}},
            {"Connecticut", new MapPt(-81.7478, 34.9194){Name = "Connecticut"}},
            {"Delaware", new MapPt(-89.184517034, 39.8200800070001){Name = "Delaware"}},
            {"Florida", new MapPt(-88.08, 32.2707){Name = "Florida"}},
            {"Georgia", new MapPt(-95.653694627, 32.70399907115){Name = "Georgia"}},
            {"Hawaii", new MapPt(-159.574, 18.9266){Name = "Hawaii"}},
            {"Idaho", new MapPt(-121.691, 38.4974){Name = "Idaho"}},
            {"Illinois", new MapPt(-96.466, 34.7765){Name = "Illinois"}},
            {"Indiana", new MapPt(-92.1325, 30.9992){Name = "Indiana"}},
            {"Iowa", new MapPt(-103.499007296, 34.38008914785){Name = "Iowa"}},
            {"Kansas", new MapPt(-117.172008048, 37.00000019925){Name = "Kansas"}},
            {"Kentucky", new MapPt(-93.999, 30.4546){Name = "Kentucky"}},
            {"Louisiana", new MapPt(-92.673, 28.9243){Name = "Louisiana"}},
            {"Maine", new MapPt(-77.3827460700001, 40.8488889430001){Name = "Maine"}},
            {"Maryland", new MapPt(-81.530695)},
            {"Massachusetts", new MapPt(-79.6459999140001, 37.4007480430001){Name="Massachusetts"}},
            {"Michigan", new MapPt(-115.389, 31.8294){Name = "Michigan"}},
            {"Minnesota", new MapPt(-101.466, 34.77661){Name = "Minnesota"}},
            {"Mississippi", new MapPt(-95.5835, 30.3496){Name = "Mississippi"}},
            {"Missouri", new MapPt(-103.6222, 35.93300105815){Name = "Missouri"}},
            {"Montana", new MapPt(-118.269, 32.2583){Name = "Montana"}},
            {"Nebraska", new MapPt(-110.5545, 32.962){Name = "Nebraska"}},
            {"Nevada", new MapPt(-120.657, 34.7668){Name = "Nevada"}},
            {"New Hampshire", new MapPt(-83.7728910270001, 38.3145260070001){Name = "New Hampshire"}},
            {"New Jersey", new MapPt(-104.002, 34.6829){Name = "New Jersey"}},
            {"New Mexico", new MapPt(-119.5308, 32.6616){Name = "New Mexico"}},
            {"New York", new MapPt(-102.777, 32.2542){Name = "New York"}},
            {"North Carolina", new MapPt(-96.247, 35.579){Name = "North Carolina"}},
            {"North Dakota", new MapPt(-115.393, 36.7956){Name = "North Dakota"}},
            {"Ohio", new MapPt(-80.8407910290001, 42.0959339070001){Name = "Ohio"}},
            {"Oklahoma", new MapPt(-90.5782, 31.9109){Name = "Oklahoma"}},
            {"Oregon", new MapPt(-109.142, 34.6792){Name = "Oregon"}},
            {"Pennsylvania", new MapPt(-111.2975, 36.9558){Name = "Pennsylvania"}},
            {"Rhode Island", new MapPt(-92.1485, 31.1629){Name = "Rhode Island"}},
            {"South Carolina", new MapPt(-90.977, 31.1637){Name = "South Carolina"}},
            {"South Dakota", new MapPt(-100.4186, 26.47430001){Name = "South Dakota"}},
            {"Tennessee", new MapPt(-86.464, 29.16){Name = "Tennessee"}},
            {"Texas", new MapPt(-93.7425, 25.9154){Name = "Texas"}},
            {"Utah", new MapPt(-113.5995, 32.55181497335){Name = "Utah"}},
            {"Vermont", new MapPt(-75.9622110090001, 38.7925580370001){Name = "Vermont"}},
            {"Virginia", new MapPt(-100.0362, 25.8165){Name = "Virginia"}},
            {"Washington", new MapPt(-112.46600001985, 34.85199999770){Name = "Washington"}},
            {"West Virginia", new MapPt(-94.0508, 30.1235){Name = "West Virginia"}},
            {"Wisconsin", new MapPt(-94.5377, 26.0505){Name = "Wisconsin"}},
            {"Wyoming", new MapPt(-114.6735, 31.3919){Name = "Wyoming"}},
            {"Alberta", new MapPt(-124.366444384, 48.999800898){Name = "Alberta"}},
            {"British Columbia", new MapPt(-128.563, 48.3367){Name = "British Columbia"}},
            {"Manitoba", new MapPt(-99.8605, 40.4921){Name = "Manitoba"}},
            {"New Brunswick", new MapPt(-67.7985589629999, 44.8516047129998){Name = "New Brunswick"}},
            {"Newfoundland and Labrador", new MapPt(-78.242, 42.985){Name = "Newfoundland and Labrador"}},
            {"Northwest Territories", new MapPt(-135.2835, 59.5333){Name = "Northwest Territories"}},
            {"Nova Scotia", new MapPt(-67.415415679, 45.699993693454){Name = "Nova Scotia"}},
            {"Nunavut", new MapPt(-102.8475, 61.27199999785){Name = "Nunavut"}},
            {"Ontario", new MapPt(-95.2004950529999, 49.7983499869999){Name = "Ontario"}},
            {"Prince Edward Island", new MapPt(-61.946827, 46.7333127){Name = "Prince Edward Island"}},
            {"Quebec", new MapPt(-78.0465700809999, 56.0312710029999){Name = "Quebec"}},
            {"Saskatchewan", new MapPt(-110.467, 49.0018){Name = "Saskatchewan"}},
            {"Yukon", new MapPt(-139.2802179999999, 60.3511039599999){Name = "Yukon"}},
            {"Aguascalientes", new MapPt(-102.292500773, 21.8835003330001){Name = "Aguascalientes"}},
            {"Baja California", new MapPt(-117.126, 31.775){Name = "Baja California"}},
            {"Baja California Sur", new MapPt(-114.643, 28.6949){Name = "Baja California Sur"}},
            {"Campeche", new MapPt(-91.3775600660001, 19.7474560410001){Name = "Campeche"}},
            {"Chiapas", new MapPt(-94.1475169899999, 17.3930659929999){Name = "Chiapas"}},
            {"Chihuahua", new MapPt(-109.185, 26.3817){Name = "Chihuahua"}},
            {"Coahuila", new MapPt(-103.627, 27.9173){Name = "Coahuila"}},
            {"Colima", new MapPt(-104.337529, 19.7469420150001){Name = "Colima"}},
            {"Distrito Federal", new MapPt(-99.16527191, 26.340028359509){Name = "Distrito Federal"}},
            {"Durango", new MapPt(-106.017, 24.7274){Name = "Durango"}},
            {"Estado de Mexico", new MapPt(-107.5125, 26.5866){Name = "Estado de Mexico"}},
            {"Guanajuato", new MapPt(-101.7117, 19.0249){Name = "Guanajuato"}},
            {"Guerrero", new MapPt(-100.3816, 17.4418){Name = "Guerrero"}},
            {"Hidalgo", new MapPt(-98.688965, 19.4333889860001){Name = "Hidalgo"}},
            {"Jalisco", new MapPt(-104.880916835, 18.9033328339999){Name = "Jalisco"}},
            {"Michoacán", new MapPt(-103.159995911, 16.9166660880001){Name = "Michoacán"}},
            {"Morelos", new MapPt(-99.5945800900001, 18.4375419979999){Name = "Morelos"}},
            {"Nayarit", new MapPt(-104.661, 20.9419){Name = "Nayarit"}},
            {"Nuevo Leon", new MapPt(-99.834, 24.43){Name = "Nuevo Leon"}},
            {"Oaxaca", new MapPt(-98.236, 16.6543){Name = "Oaxaca"}},
            {"Puebla", new MapPt(-97.883, 18.521){Name = "Puebla"}},
            {"Queretaro", new MapPt(-100.043, 20.2219){Name = "Queretaro"}},
            {"Quintana Roo", new MapPt(-87.0319999999999, 19.4269){Name = "Quintana Roo"}},
            {"San Luis Potosi", new MapPt(-101.452, 22.0845){Name = "San Luis Potosi"}},
            {"Sinaloa", new MapPt(-107.0985, 22.7917){Name = "Sinaloa"}},
            {"Sonora", new MapPt(-112.8777002048, 25.88000013665){Name = "Sonora"}},
            {"Tabasco", new MapPt(-92.472, 17.7722){Name = "Tabasco"}},
            {"Tamaulipas", new MapPt(-98.53849999, 23.75450011895){Name = "Tamaulipas"}},
            {"Tlaxcala", new MapPt(-98.210420989, 19.164720123){Name = "Tlaxcala"}},
            {"Veracruz", new MapPt(-96.859, 18.737){Name = "Veracruz"}},
            {"Yucatán", new MapPt(-89.55866, 19.7443279870001){Name = "Yucatán"}},
            {"Zacatecas", new MapPt(-102.68716, 22.7475000340001){Name = "Zacatecas"}},
            {"Capital Territory", new MapPt(148.93849, -35.20382){Name = "Capital Territory"}},
            {"New South Wales", new MapPt(138.52097, -31.25838){Name = "New South Wales"}},
            {"Northern Territory", new MapPt(127.11239, -18.79605){Name = "Northern Territory"}},
            {"Queensland", new MapPt(144.14244001, -20.13030002045){Name = "Queensland"}},
            {"South Australia", new MapPt(134.01364, -30.8057){Name = "South Australia"}},
            {"Tasmania", new MapPt(146.24227, -42.2656){Name = "Tasmania"}},
            {"Victoria", new MapPt(143.67157, -36.27572){Name = "Victoria"}},
            {"Western Australia", new MapPt(122.32171, -26.23975){Name = "Western Australia"}}
        };
        /// <summary>
        /// The objects represents a list of created MapPt (Geography objects) and assign them using the Unique identifier like AZ.
        /// example Arizona = MapPt(AZ,Arizona)
        /// This object contains location data in degrees using Geodetic Datum WGS 84
        /// </summary>
        internal readonly static Dictionary<string, MapPt> ShortStatesCities = new Dictionary<string, MapPt>
        {
            {"AL", new MapPt(-93.745, 30.2493){Name = "AL"}},
            {"AK", new MapPt(-164.1595711669999, 57.87233811079998){Name = "AK"}},
            {"AZ", new MapPt(-115.5671, 31.2575){Name = "AZ"}},
            {"AR", new MapPt(-102.4788, 32.4321){Name = "AR"}},
            {"CA", new MapPt(-161.0072, 44.9957){Name = "CA"}},
            {"CO", new MapPt(-116.8998, 31.2325){Name = "CO"}},
            {"CT", new MapPt(-81.7478, 34.9194){Name = "CT"}},
            {"DE", new MapPt(-89.184517034, 39.8200800070001){Name = "DE"}},
            {"FL", new MapPt(-88.08, 32.2707){Name = "FL"}},
            {"GA", new MapPt(-95.653694627, 32.70399907115){Name = "GA"}},
            {"HI", new MapPt(-159.574, 18.9266){Name = "HI"}},
            {"ID", new MapPt(-121.691, 38.4974){Name = "ID"}},
            {"IL", new MapPt(-96.466, 34.7765){Name = "IL"}},
            {"IN", new MapPt(-92.1325, 30.9992){Name = "IN"}},
            {"IA", new MapPt(-103.499007296, 34.38008914785){Name = "IA"}},
            {"KS", new MapPt(-117.172008048, 37.00000019925){Name = "KS"}},
            {"KY", new MapPt(-93.999, 30.4546){Name = "KY"}},
            {"LA", new MapPt(-92.673, 28.9243){Name = "LA"}},
            {"ME", new MapPt(-77.3827460700001, 40.8488889430001){Name = "ME"}},
            {"MD", new MapPt(-81.530695){Name = "MD"}},
            {"MA", new MapPt(-79.6459999140001, 37.4007480430001){Name="MA"}},
            {"MI", new MapPt(-115.389, 31.8294){Name = "MI"}},
            {"MN", new MapPt(-101.466, 34.77661){Name = "MN"}},
            {"MS", new MapPt(-95.5835, 30.3496){Name = "MS"}},
            {"MO", new MapPt(-103.6222, 35.93300105815){Name = "MO"}},
            {"MT", new MapPt(-118.269, 32.2583){Name = "MT"}},
            {"NE", new MapPt(-110.5545, 32.962){Name = "NE"}},
            {"NV", new MapPt(-120.657, 34.7668){Name = "NV"}},
            {"NH", new MapPt(-83.7728910270001, 38.3145260070001){Name = "NH"}},
            {"NJ", new MapPt(-104.002, 34.6829){Name = "NJ"}},
            {"NM", new MapPt(-119.5308, 32.6616){Name = "NM"}},
            {"NY", new MapPt(-102.777, 32.2542){Name = "NY"}},
            {"NC", new MapPt(-96.247, 35.579){Name = "NC"}},
            {"ND", new MapPt(-115.393, 36.7956){Name = "ND"}},
            {"OH", new MapPt(-80.8407910290001, 42.0959339070001){Name = "OH"}},
            {"OK", new MapPt(-90.5782, 31.9109){Name = "OK"}},
            {"OR", new MapPt(-109.142, 34.6792){Name = "OR"}},
            {"PA", new MapPt(-111.2975, 36.9558){Name = "PA"}},
            {"RI", new MapPt(-92.1485, 31.1629){Name = "RI"}},
            {"SC", new MapPt(-90.977, 31.1637){Name = "SC"}},
            {"SD", new MapPt(-100.4186, 26.47430001){Name = "SD"}},
            {"TN", new MapPt(-86.464, 29.16){Name = "TN"}},
            {"TX", new MapPt(-93.7425, 25.9154){Name = "TX"}},
            {"UT", new MapPt(-113.5995, 32.55181497335){Name = "UT"}},
            {"VT", new MapPt(-75.9622110090001, 38.7925580370001){Name = "VT"}},
            {"VA", new MapPt(-100.0362, 25.8165){Name = "VA"}},
            {"WA", new MapPt(-112.4660001, 34.5199999970001){Name = "WA"}},
            {"WD", new MapPt(-94.0508, 30.1235){Name = "WD"}},
            {"WI", new MapPt(-94.5377, 26.0505){Name = "WI"}},
            {"WY", new MapPt(-114.6735, 31.3919){Name = "WY"}},
            {"AB", new MapPt(-124.366444384, 48.999800898){Name = "AB"}},
            {"BC",new MapPt(-128.563, 48.3367){Name = "BC"}},
            {"MB",new MapPt(-99.8605, 40.4921){Name = "MB"}},
            {"NB", new MapPt(-67.7985589629999, 44.8516047129998){Name = "NB"}},
            {"NL",new MapPt(-78.242, 42.985){Name = "NL"}},
            {"NT",new MapPt(-135.2835, 59.5333){Name = "NT"}},
            {"NS",new MapPt(-67.415415679, 45.699993693454){Name = "NS"}},
            {"NU",new MapPt(-102.8475, 61.27199999785){Name = "NU"}},
            {"ON",new MapPt(-95.2004950529999, 49.7983499869999){Name = "ON"}},
            {"PE",new MapPt(-61.946827, 46.7333127){Name = "PE"}},
            {"QC",new MapPt(-78.0465700809999, 56.0312710029999){Name = "QC"}},
            {"SK",new MapPt(-110.467, 49.0018){Name = "SK"}},
            {"YT",new MapPt(-139.2802179999999, 60.3511039599999){Name = "YT"}},
            {"AGS",new MapPt(-102.292500773, 21.8835003330001){Name = "AGS"}},
            {"BC Mx", new MapPt(-117.126, 31.775){Name = "BC Mx"}},
            {"BCS",new MapPt(-114.643, 28.6949){Name = "BCS"}},
            {"CAM",new MapPt(-91.3775600660001, 19.7474560410001){Name = "CAM"}},
            {"COA",new MapPt(-103.627, 27.9173){Name = "COA"}},
            {"CHIS",new MapPt(-94.1475169899999, 17.3930659929999){Name = "CHIS"}},
            {"CHIH",new MapPt(-109.185, 26.3817){Name = "CHIH"}},
            {"COL",new MapPt(-104.337529, 19.7469420150001){Name = "COL"}},
            {"DF",new MapPt(-99.16527191, 26.340028359509){Name = "DF"}},
            {"DUR",new MapPt(-106.017, 24.7274){Name = "DUR"}},
            {"EDM",new MapPt(-107.5125, 26.5866){Name = "EDM"}},
            {"GUA",new MapPt(-101.7117, 19.0249){Name = "GUA"}},
            {"GRO",new MapPt(-100.3816, 17.4418){Name = "GRO"}},
            {"HGO",new MapPt(-98.688965, 19.4333889860001){Name = "HGO"}},
            {"JAL",new MapPt(-104.880916835, 18.9033328339999){Name = "JAL"}},
            {"MICh",new MapPt(-103.159995911, 16.9166660880001){Name = "MICh"}},
            {"MOR",new MapPt(-99.5945800900001, 18.4375419979999){Name = "MOR"}},
            {"NAY",new MapPt(-104.661, 20.9419){Name = "NAY"}},
            {"NL Mx", new MapPt(-99.834, 24.43){Name = "NL Mx"}},
            {"OAX",new MapPt(-98.236, 16.6543){Name = "OAX"}},
            {"PUE",new MapPt(-97.883, 18.521){Name = "PUE"}},
            {"QRO",new MapPt(-100.043, 20.2219){Name = "QRO"}},
            {"QR",new MapPt(-87.0319999999999, 19.4269){Name = "QR"}},
            {"SLP",new MapPt(-101.452, 22.0845){Name = "SLP"}},
            {"SIN",new MapPt(-107.0985, 22.7917){Name = "SIN"}},
            {"SON",new MapPt(-112.8777002048, 25.88000013665){Name = "SON"}},
            {"TAB",new MapPt(-92.472, 17.7722){Name = "TAB"}},
            {"TAM",new MapPt(-98.53849999, 23.75450011895){Name = "TAM"}},
            {"TLAX",new MapPt(-98.210420989, 19.164720123){Name = "TLAX"}},
            {"VER",new MapPt(-96.859, 18.737){Name = "VER"}},
            {"YUC",new MapPt(-89.55866, 19.7443279870001){Name = "YUC"}},
            {"ZAC",new MapPt(-102.68716, 22.7475000340001){Name = "ZAC"}},
            {"ACT",new MapPt(148.93849, -35.20382){Name = "ACT"}},
            {"NSW",new MapPt(138.52097, -31.25838){Name = "NSW"}},
            {"NT Au",new MapPt(127.11239, -18.79605){Name = "NT Au"}},
            {"QLD",new MapPt(144.14244001, -20.13030002045){Name = "QLD"}},
            {"SA",new MapPt(134.01364, -30.8057){Name = "SA"}},
            {"TAS",new MapPt(146.24227, -42.2656){Name = "TAS"}},
            {"VIC",new MapPt(143.67157, -36.27572){Name = "VIC"}},
            {"WA Au",new MapPt(122.32171, -26.23975){Name = "WA Au"}},
        };


        #endregion

        #region StateShortState dbDataReader

        /// <summary>
        /// Contain a dictionary list of short state codes for example AZ, MI assigned to a city code.
        /// </summary>
        internal readonly static Dictionary<string, string> PostalShortStateCity = new Dictionary<string, string>
        {
            {"AB", "ALB"},
            {"AL", "TUL"},
            {"AK", "ANC"},
            {"AZ", "PHO"},
            {"AR", "LIT"},
            {"BC", "VCA"},
            {"CA", "SCA"},
            {"CO", "DEN"},
            {"CT", "HAR"},
            {"DE", "WIL"},
            {"FL", "MIA"},
            {"GA", "ATL"},
            {"HI", "HON"},
            {"IA", "DMO"},
            {"ID", "BOI"},
            {"IL", "CHI"},
            {"IN", "IND"},
            {"KS", "WIC"},
            {"KY", "LOU"},
            {"LA", "NOL"},
            {"MA", "BOS"},
            {"MB", "WIP"},
            {"MD", "BAL"},
            {"ME", "POR"},
            {"MI", "DET"},
            {"MN", "MIN"},
            {"MO", "KCY"},
            {"MS", "JAN"},
            {"MT", "BIL"},
            {"NB", "MON"},
            {"NC", "CHA"},
            {"ND", "FAR"},
            {"NE", "OMA"},
            {"NH", "MAN"},
            {"NJ", "NEW"},
            {"NL", "STJ"},
            {"NM", "ALB"},
            {"NS", "HAN"},
            {"NT", "YEL"},
            {"NU", "IQA"},
            {"NY", "NYC"},
            {"OH", "CIN"},
            {"OK", "OKC"},
            {"ON", "TOR"},
            {"OR", "POR"},
            {"PA", "PHI"},
            {"PE", "CHA"},
            {"QC", "MON"},
            {"QR", "QRO"},
            {"RI", "PRO"},
            {"SC", "CHS"},
            {"SD", "SIO"},
            {"SK", "REG"},
            {"TN", "MEM"},
            {"TX", "DAL"},
            {"UT", "SLC"},
            {"VA", "RIC"},
            {"VT", "BUR"},
            {"WA", "SEA"},
            {"WD", "BEA"},
            {"WI", "MIL"},
            {"WV", "CHA"},
            {"WY", "CHE"},
            {"YT", "YEL"},
            {"BCs", "LAP"},
            {"NL Mx", "MON"}
        };

        /// <summary>
        /// Contain a dictionary list of short states for example AZ, MI attached the full state name like Arizona.
        /// This list is used to translate between shortstate to state like AZ = Arizona
        /// </summary>
        internal readonly static Dictionary<string, string> ShortStateState = new Dictionary<string, string>
        {
            {"AL", "Alabama"},
            {"AK", "Alaska"},
            {"AZ", "Arizona"},
            {"AR", "Arkansas"},
            {"AB", "Alberta"},
            {"BC", "British Columbia"},
            {"MB", "Manitoba"},
            {"NB", "New Brunswick"},
            {"NL", "Newfoundland and Labrador"},
            {"NT", "Northwest Territories"},
            {"NS", "Nova Scotia"},
            {"NU", "Nunavut"},
            {"ON", "Ontario"},
            {"PE", "Prince Edward Island"},
            {"QC", "Quebec"},
            {"SK", "Saskatchewan"},
            {"YT", "Yukon"},
            {"AGS", "Aguascalientes"},
            {"BCs", "Baja California Sur"},
            {"CAM", "Campeche"},
            {"CHIS", "Chiapas"},
            {"CHIH", "Chihuahua"},
            {"COA", "Coahuila"},
            {"COL", "Colima"},
            {"DF", "Distrito Federal"},
            {"DUR", "Durango"},
            {"EMóx", "Estado de M??xico"},
            {"GTO", "Guanajuato"},
            {"GRO", "Guerrero"},
            {"HGO", "Hidalgo"},
            {"JAL", "Jalisco"},
            {"MICh", "Michoacán"},
            {"MOR", "Morelos"},
            {"NAY", "Nayarit"},
            {"NL Mx", "Nuevo León"},
            {"OAX", "Oaxaca"},
            {"PUE", "Puebla"},
            {"QRO", "Querétaro"},
            {"ROO", "Quintana Roo"},
            {"SLP", "San Luis Potosí"},
            {"SIN", "Sinaloa"},
            {"SON", "Sonora"},
            {"TAB", "Tabasco"},
            {"TLAX", "Tlaxcala"},
            {"VER", "Veracruz"},
            {"YUC", "Yucatán"},
            {"ZAC", "Zacatecas"},
            {"ACT", "Australia Capital Territory"},
            {"NSW", "New South Wales"},
            {"NT Au", "Northern Territory"},
            {"QLD", "Queensland"},
            {"SA", "South Australia"},
            {"TAS", "Tasmania"},
            {"VIC", "Victoria"},
            {"WA", "Western Australia"}
        };

        /// <summary>
        /// Contain a dictionary list of states for example Arizona, Michigan attached the short state like AZ.
        /// This list is used to translate between state to shortstate like Arizona = AZ
        /// </summary>
        internal readonly static Dictionary<string, string> StateShortState = new Dictionary<string, string>
        {
            {"Alabama", "AL "},
            {"Alaska", "AK "},
            {"Arizona", "AZ "},
            {"Arkansas", "AR "},
            {"Alberta", "AB "},
            {"British Columbia", "BC "},
            {"Manitoba", "MB "},
            {"New Brunswick", "NB "},
            {"Newfoundland and Labrador", "NL "},
            {"Northwest Territories", "NT "},
            {"Nova Scotia", "NS "},
            {"Nunavut", "NU "},
            {"Ontario", "ON "},
            {"Prince Edward Island", "PE "},
            {"Quebec", "QC "},
            {"Saskatchewan", "SK "},
            {"Yukon", "YT "},
            {"Aguascalientes", "AGS "},
            {"Baja California Sur", "BCs "},
            {"Campeche", "CAM "},
            {"Chiapas", "CHIS "},
            {"Chihuahua", "CHIH "},
            {"Coahuila", "COA "},
            {"Colima", "COL "},
            {"Distrito Federal", "DF "},
            {"Durango", "DUR "},
            {"Estado de M??xico", "Em?? "},
            {"Guanajuato", "Gto "},
            {"Guerrero", "Gro "},
            {"Hidalgo", "Hgo "},
            {"Jalisco", "JAL "},
            {"Michoacán", "MICh "},
            {"Morelos", "Mor "},
            {"Nayarit", "Nay "},
            {"Nuevo León", "NL MX "},
            {"Oaxaca", "Oax "},
            {"Puebla", "Pue "},
            {"Querétaro", "Qro "},
            {"Quintana Roo", "QR "},
            {"San Luis Potosí", "SLP "},
            {"Sinaloa", "Sin "},
            {"Sonora", "son"},
            {"Tabasco", "TAB "},
            {"Tamaulipas", "TAM "},
            {"Tlaxcala", "Tlax "},
            {"Veracruz", "VER "},
            {"Yucatán", "YUC "},
            {"Zacatecas", "ZAC "},
            {"Australia Capital Territory", "ACT "},
            {"New South Wales", "NSW "},
            {"Northern Territory", "NT Au "},
            {"Queensland", "QLD "},
            {"South Australia", "SA "},
            {"Tasmania", "TAS "},
            {"Victoria", "VIC "},
            {"Western Australia", "WA "}
        };



        /// <summary>
        /// Contain a dictionary list of short states for example AZ, MI attached the full state name like Arizona.
        /// This list is used to translate between shortstate to state like AZ = Arizona
        /// </summary>
        internal readonly static Dictionary<string, string> ShortStateStateAustralia = new Dictionary<string, string>
        {
            {"AL", "Alabama"},
            {"AK", "Alaska"},
            {"AZ", "Arizona"},
            {"AR", "Arkansas"},
            {"AB", "Alberta"},
            {"BC", "British Columbia"},
            {"MB", "Manitoba"},
            {"NB", "New Brunswick"},
            {"NL", "Newfoundland and Labrador"},
            {"NT", "Northwest Territories"},
            {"NS", "Nova Scotia"},
            {"NU", "Nunavut"},
            {"ON", "Ontario"},
            {"PE", "Prince Edward Island"},
            {"QC", "Quebec"},
            {"SK", "Saskatchewan"},
            {"YT", "Yukon"},
            {"AGS", "Aguascalientes"},
            {"BC Mx", "Baja California"},
            {"BCs", "Baja California Sur"},
            {"CAM", "Campeche"},
            {"CHIS", "Chiapas"},
            {"CHIH", "Chihuahua"},
            {"COA", "Coahuila"},
            {"COL", "Colima"},
            {"DF", "Distrito Federal"},
            {"DUR", "Durango"},
            {"EMóx", "Estado de M??xico"},
            {"GTO", "Guanajuato"},
            {"GRO", "Guerrero"},
            {"HGO", "Hidalgo"},
            {"JAL", "Jalisco"},
            {"MICh", "Michoacán"},
            {"MOR", "Morelos"},
            {"NAY", "Nayarit"},
            {"NL Mx", "Nuevo León"},
            {"OAX", "Oaxaca"},
            {"PUE", "Puebla"},
            {"QRO", "Querétaro"},
            {"ROO", "Quintana Roo"},
            {"SLP", "San Luis Potosí"},
            {"SIN", "Sinaloa"},
            {"SON", "Sonora"},
            {"TAB", "Tabasco"},
            {"TLAX", "Tlaxcala"},
            {"VER", "Veracruz"},
            {"YUC", "Yucatán"},
            {"ZAC", "Zacatecas"},
            {"ACT", "Australia Capital Territory"},
            {"NSW", "New South Wales"},
            {"NT Au", "Northern Territory"},
            {"QLD", "Queensland"},
            {"SA", "South Australia"},
            {"TAS", "Tasmania"},
            {"VIC", "Victoria"},
            {"WA", "Western Australia"}
        };



        /// <summary>
        /// Contain a dictionary list of states for example Arizona, Michigan attached the short state like AZ.
        /// This list is used to translate between state to shortstate like Arizona = AZ
        /// </summary>
        internal readonly static Dictionary<string, string> StateShortStateAustralia = new Dictionary<string, string>
        {
            {"Alabama", "AL "},
            {"Alaska", "AK "},
            {"Arizona", "AZ "},
            {"Arkansas", "AR "},
            {"Alberta", "AB "},
            {"British Columbia", "BC "},
            {"Manitoba", "MB "},
            {"New Brunswick", "NB "},
            {"Newfoundland and Labrador", "NL "},
            {"Northwest Territories", "NT "},
            {"Nova Scotia", "NS "},
            {"Nunavut", "NU "},
            {"Ontario", "ON "},
            {"Prince Edward Island", "PE "},
            {"Quebec", "QC "},
            {"Saskatchewan", "SK "},
            {"Yukon", "YT "},
            {"Aguascalientes", "AGS "},
            {"Baja California", "BC Mx "},
            {"Baja California Sur", "BCs "},
            {"Campeche", "CAM "},
            {"Chiapas", "CHIS "},
            {"Chihuahua", "CHIH "},
            {"Coahuila", "COA "},
            {"Colima", "COL "},
            {"Distrito Federal", "DF "},
            {"Durango", "DUR "},
            {"Estado de M??xico", "Em?? "},
            {"Guanajuato", "Gto "},
            {"Guerrero", "Gro "},
            {"Hidalgo", "Hgo "},
            {"Jalisco", "JAL "},
            {"Michoacán", "MICh "},
            {"Morelos", "Mor "},
            {"Nayarit", "Nay "},
            {"Nuevo León", "NL MX "},
            {"Oaxaca", "Oax "},
            {"Puebla", "Pue "},
            {"Querétaro", "Qro "},
            {"Quintana Roo", "QR "},
            {"San Luis Potosí", "SLP "},
            {"Sinaloa", "Sin "},
            {"Sonora", "son"},
            {"Tabasco", "TAB "},
            {"Tamaulipas", "TAM "},
            {"Tlaxcala", "Tlax "},
            {"Veracruz", "VER "},
            {"Yucatán", "YUC "},
            {"Zacatecas", "ZAC "},
            {"Australia Capital Territory", "ACT "},
            {"New South Wales", "NSW "},
            {"Northern Territory", "NT Au "},
            {"Queensland", "QLD "},
            {"South Australia", "SA "},
            {"Tasmania", "TAS "},
            {"Victoria", "VIC "},
            {"Western Australia", "WA "}
        };


        #endregion

        #region ThumbnailMakeTasks

        /// <summary>
        /// The comparer makes keys that differ only in letter case count as one key, so "Report1"
        /// and "REPORT1" share an entry. ConcurrentDictionary lets request threads add and remove
        /// entries at the same time without an outer lock.
        /// </summary>
        internal static readonly ConcurrentDictionary<string, string> ThumbnailMakeTasks = new ConcurrentDictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        #endregion

        #region Geodata extensions

        /// <summary>
        /// A single Country reference, null until something assigns it.
        /// </summary>
        internal static Geodata.Country US;
        /// <summary>
        /// Uses the default Dictionary comparer, so lookups are ordinal and case-sensitive, and
        /// callers must match the key's casing exactly. A plain Dictionary is not built for writes
        /// from several threads at once.
        /// </summary>
        internal static readonly Dictionary<string, Geodata.Country> Countries = new Dictionary<string, Teltera.AdHoc.Geodata.Country>();
        /// <summary>
        /// The value is a list, so one key can map to several states, unlike Countries, which holds
        /// one value per key.
        /// </summary>
        internal static readonly Dictionary<string, List<Geodata.State>> WorldStatesAlt = new Dictionary<string, List<Geodata.State>>();
        /// <summary>
        /// One city per key; adding a second city under the same key with Add throws
        /// ArgumentException.
        /// </summary>
        internal static readonly Dictionary<string, Geodata.City> WorldCities = new Dictionary<string, Teltera.AdHoc.Geodata.City>();
        /// <summary>
        /// The list form of WorldCities, for keys that need more than one city.
        /// </summary>
        internal static readonly Dictionary<string, List<Geodata.City>> WorldCitiesAlt = new Dictionary<string, List<Geodata.City>>();

        #endregion

        /// <summary>
        /// Static string, null until assigned; shared by every request in the process.
        /// </summary>
        internal static string EnvironmentalData;

        /// <summary>
        /// Holds DateTime.MinValue until something assigns it, because it is a value type with no
        /// initializer.
        /// </summary>
        internal static DateTime StartupMoment;

        /// <summary>
        /// Static string, null until assigned.
        /// </summary>
        internal static string ColumnWithTableFormat;


        /// <summary>
        /// Gets a value indicating whether [automaticaly set path].
        /// </summary>
        /// <value>
        /// <c>true</c> if [automaticaly set path]; otherwise, <c>false</c>.
        /// </value>
        internal static bool AutomaticalySetPath { get { return false; } }
        #endregion

        #region Settings Setting

        /// <summary>
        /// Backing field for UseCachedFilteredLists. It is a static field, not a settings-store
        /// entry, so one value applies to the whole process.
        /// </summary>
        private static bool _useCachedFilteredLists = false;
        /// <summary>
        /// Three-state cache for IsAzure: 0 means not yet checked, 1 means the check matched and -1
        /// means it did not.
        /// </summary>
        private static int isAzure;
        /// <summary>
        /// Default delimiter between a URL path and its query string. The two Full URL getters
        /// append it, so a relative viewer path ends in "?" unless this is changed.
        /// </summary>
        private static string urlParametersDelimiter = "?";
        /// <summary>
        /// Default separator between query parameters, exposed through UrlParametersSeparator.
        /// </summary>
        private static string urlParametersSeparator = "&";
        /// <summary>
        /// This field and the cache flags below it are plain statics with no logging unless they
        /// are set through a property.
        /// </summary>
        private static string _resourcesRootFolder;
        private static bool _cacheResources;
        private static bool _cacheResourcesModified;
        private static string resourcesAuidSalt;
        private static bool forceResourceRequestsUniqueUrls;
        private static bool compressStaticResources;
        /// <summary>
        /// Starts at 60; its unit is not given here.
        /// </summary>
        private static int chartToImageTimeout = 60;
        /// <summary>
        /// The character treated as a literal comma, stored as a char rather than a string.
        /// </summary>
        private static char literalComma = ',';
        private static bool oracleClientLocked;
        private static bool useNativeOracleClient;
        /// <summary>
        /// Starts as a single backslash; the doubled backslash is C# escape syntax for one
        /// character.
        /// </summary>
        private static char categoryCharacter = '\\';
        /// <summary>
        /// The name of the key used for the current user's tenant id. Being const, it is fixed when
        /// callers are built.
        /// </summary>
        private const string currentUserTenantIdSName = "CurrentUserTenantId";
        private static string customEoPdfLicenseKey;
        /// <summary>
        /// Starts at 0 until something assigns it.
        /// </summary>
        private static float _assemblyVersion;

        /// <summary>
        /// One of the few public settings here that is backed by a static field instead of the
        /// settings store, so a value set in one request holds for all later requests in the
        /// process.
        /// </summary>
        public static bool UseCachedFilteredLists
        {
            get
            {
                return _useCachedFilteredLists;
            }
            set
            {
                // Logs before the assignment, so the log shows every attempt, even repeated writes
                // of the same value.
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "UseCachedFilteredLists", LogCommand.AddVariableBaseDesc,
                    "value", value, true);
                _useCachedFilteredLists = value;
            }
        }

        /// <summary>
        /// used if we are in an clouds environment. Used because some methods cant be executed in public memory mode.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is azure; otherwise, <c>false</c>.
        /// </value>
        internal static bool IsAzure
        {
            // Computed once and kept in isAzure. After the first successful check the
            // configuration section is not read again.
            get
            {
                // Only the unknown state (0) triggers the check; both 1 and -1 are final for the
                // life of the process.
                if (isAzure == 0)
                {
                    try
                    {
                        // Reads the sessionState section and compares the type name of the first
                        // provider with one exact type string. The comparison is ordinal and
                        // exact, so any difference in spacing or assembly qualification gives -1.
                        // With no providers configured, the Count check short-circuits and also
                        // gives -1.
                        if (((SessionStateSection)WebConfigurationManager.GetSection("system.web/sessionState")).Providers.Count > 0
                            && ((SessionStateSection)WebConfigurationManager.GetSection("system.web/sessionState")).Providers[0].Type == "Microsoft.Web.DistributedCache.DistributedCacheSessionStateStoreProvider, Microsoft.Web.DistributedCache")
                            isAzure = 1;
                        else isAzure = -1;
                    }
                    catch (Exception ex)
                    {
                        // On failure the state stays 0 and false is returned, so the next call
                        // tries the check again instead of caching the failure.
                        Log.WriteError("", ex);
                        return false;
                    }
                }
                return isAzure == 1;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is fake session.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is fake session; otherwise, <c>false</c>.
        /// </value>
        internal static bool IsFakeSession
        {
            get
            {
                // Both conditions must hold: a storage provider must be available and its instance
                // id must equal "fake_session_id". With no provider, the second check is skipped
                // and the result is false.
                return AdHocContext.Storage.ProviderAvailable && AdHocContext.Storage.ProviderInstanceID == "fake_session_id";
            }
        }

        /// <summary>
        /// Gets a value indicating whether [i text sharp DLL exists].
        /// </summary>
        /// <value>
        /// <c>true</c> if [i text sharp DLL exists]; otherwise, <c>false</c>.
        /// </value>
        internal static bool ITextSharpDllExists { get { return _iTextSharpDllExists; } }

        /// <summary>
        /// Gets a list of hidden columns but with lower caseings.
        /// </summary>
        internal static Hashtable HiddenColumnsLower
        {
            // Builds a lower-case lookup of HiddenColumns once per session and keeps it in the
            // session cache under "hiddenColumnsLower".
            get
            {
                // The "as" cast means a value of another type under this key is treated like a
                // missing one and the table is rebuilt.
                Hashtable result = AdHocCache.GetValue(Scope.Session, "hiddenColumnsLower") as Hashtable;
                if (result == null)
                {
                    result = new Hashtable();
                    string[] hiddenColumns = HiddenColumns;
                    // When HiddenColumns is null, an empty table is returned without being cached,
                    // so each call repeats the check until HiddenColumns has a value.
                    if (hiddenColumns == null)
                        return result;
                    for (int i = 0; i < hiddenColumns.Length; i++)
                    {
                        // Only the keys matter for lookups; the table itself is stored as the
                        // value. Hashtable.Add throws ArgumentException on a duplicate key, so
                        // "Price" and "price" in HiddenColumns, which both lower to "price", make
                        // the getter throw. ToLowerInvariant gives the same result under any
                        // thread culture.
                        result.Add(hiddenColumns[i].ToLowerInvariant(), result);
                    }
                    // Cached only after every column has been added, so a throw in the loop leaves
                    // nothing in the cache.
                    AdHocCache.SetValue(Scope.Session, "hiddenColumnsLower", result);
                }
                return result;
            }
        }

        /// <summary>
        /// Gets a list of visible dataSources in a lowercase format
        /// </summary>
        internal static string[] VisibleDataSourcesLower
        {
            // Looks in three places in order: StaticSharedStorage, then the session cache, then
            // building the array from VisibleDataSources.
            get
            {
                string[] result = StaticSharedStorage.VisibleDatasourcesLower;
                if (result == null)
                {
                    // Reached only when shared storage has no array, so a shared array always wins
                    // over a session copy.
                    result = AdHocCache.GetValue(Scope.Session, "visibleDataSourcesLower") as string[];
                }
                if (result == null)
                {
                    string[] visibleDataSources = VisibleDataSources;
                    // A null VisibleDataSources gives a fresh empty array that is not cached.
                    // Callers never get null, but each such call allocates again.
                    if (visibleDataSources == null)
                        return new string[0];
                    result = new string[visibleDataSources.Length];
                    for (int i = 0; i < visibleDataSources.Length; i++)
                    {
                        // ToLower uses the current thread culture, unlike the invariant lowering
                        // in HiddenColumnsLower. Under some cultures, such as Turkish, "I" lowers
                        // to a dotless i, and the result then differs from invariant lowering.
                        result[i] = visibleDataSources[i].ToLower();
                    }
                    // If StaticSharedStorage turns the store down (returns false), the array goes
                    // to the session cache so the next call in this session finds it there.
                    if (!StaticSharedStorage.TrySetVisibleDatasourcesLower(null))
                    {
                        AdHocCache.SetValue(Scope.Session, "visibleDataSourcesLower", result);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Gets a set of visible dataSources in a lowercase format
        /// </summary>
        internal static HashSet<string> VisibleDataSourcesDict
        {
            // Does the same lookup as VisibleDataSourcesLower, but returns a HashSet for fast
            // membership tests.
            get
            {
                // Shared storage is tried first and the session cache second, the same order as in
                // VisibleDataSourcesLower.
                HashSet<string> lowerDataSources = StaticSharedStorage.VisibleDatasourcesDict;
                if (lowerDataSources == null)
                {
                    lowerDataSources = AdHocCache.GetValue(Scope.Session, "visibleDataSourcesDict") as HashSet<string>;
                }
                if (lowerDataSources == null)
                {
                    string[] visibleDataSources = VisibleDataSources;
                    // When VisibleDataSources is null or empty, the set stays null. The getter
                    // then returns null, not an empty set, so callers must check for null.
                    if (visibleDataSources != null && visibleDataSources.Length > 0)
                    {
                        lowerDataSources = new HashSet<string>();
                        foreach (var visibleDataSource in visibleDataSources)
                        {
                            // The set uses the default ordinal comparer, so callers must lower a
                            // name the same way before they call Contains. HashSet.Add ignores
                            // duplicates, so two sources that lower to the same name give one
                            // entry.
                            lowerDataSources.Add(visibleDataSource.ToLower());
                        }
                    }
                    // The value is offered to shared storage even when it is null, and falls back
                    // to the session cache when shared storage turns it down.
                    if (!StaticSharedStorage.TrySetVisibleDatasourcesDict(lowerDataSources))
                    {
                        AdHocCache.SetValue(Scope.Session, "visibleDataSourcesDict", lowerDataSources);
                    }

                }
                return lowerDataSources;
            }
        }

        #region ReportViewerWithDelimiterFull


        /// <summary>
        /// Gets the rpt viewer with delimiter full.
        /// </summary>
        /// <value>
        /// The rpt viewer with delimiter full.
        /// </value>
        internal static string ReportViewerWithDelimiterFull
        {
            // Turns the configured viewer path into an absolute URL that ends with the parameter
            // delimiter, ready for query parameters to be appended.
            get
            {
                // The configured path with its delimiter; this is also the result whenever there
                // is no request to resolve it against.
                string path = AdHocSettings.ReportViewerWithDelimiter;

                // Outside an HTTP request, for example on a background thread, there is no base
                // URL, so the raw setting is returned.
                if (HttpContext.Current == null)
                    return path;
                // A path that already starts with "http:" is returned unchanged. The check is
                // case-sensitive, so "HTTP:" or "https:" falls through to the Uri logic below.
                if (path.StartsWith("http:"))
                    return path;

                string viewerUrl;
                // When the current request is already for the viewer page, the current URL is
                // reused, so the host, port and path stay exactly as the browser sent them.
                if(HttpContext.Current.Request.Url.AbsolutePath.EndsWith(AdHocSettings.ReportViewer))
                {
                    // Finds the start of the query string so that the current request's parameters
                    // are not carried into the new URL.
                    int questionMarkIndex = HttpContext.Current.Request.Url.AbsoluteUri.IndexOf("?");
                    if(questionMarkIndex == -1)
                    {
                        viewerUrl = HttpContext.Current.Request.Url.AbsoluteUri + AdHocSettings.UrlParametersDelimiter;
                    } 
                    else 
                    {
                        viewerUrl = HttpContext.Current.Request.Url.AbsoluteUri.Substring(0, questionMarkIndex) +
                                    AdHocSettings.UrlParametersDelimiter;
                    }
                } 
                else 
                {
                    var uri = new Uri(HttpContext.Current.Request.Url, path);
                    viewerUrl = uri.AbsoluteUri;                                        
                }
                if (viewerUrl.Contains(":20000")) viewerUrl = viewerUrl.Replace(":20000", "");
                if (viewerUrl.Contains(":20001")) viewerUrl = viewerUrl.Replace(":20001", "");
                return viewerUrl;
            }
        }

        #endregion


        #region InstantReportWithDelimiterFull


        /// <summary>
        /// Gets the instant report with delimiter full.
        /// </summary>
        /// <value>
        /// The instant report with delimiter full.
        /// </value>
        internal static string InstantReportWithDelimiterFull
        {
            // Follows the same steps as ReportViewerWithDelimiterFull, but starts from
            // InstantReportWithDelimiter and compares against InstantReport.
            get
            {
                string path = AdHocSettings.InstantReportWithDelimiter;

                // Without an HTTP request the configured value is returned unchanged.
                if (HttpContext.Current == null)
                    return path;
                // Only a lowercase "http:" prefix skips resolution; other schemes are handled by
                // the Uri combine below.
                if (path.StartsWith("http:"))
                    return path;

                string instantReportUrl;
                // If the instant report page itself is being served, its own URL without the query
                // string becomes the base.
                if (HttpContext.Current.Request.Url.AbsolutePath.EndsWith(AdHocSettings.InstantReport))
                {
                    int questionMarkIndex = HttpContext.Current.Request.Url.AbsoluteUri.IndexOf("?");
                    if (questionMarkIndex == -1)
                    {
                        // Appends UrlParametersDelimiter directly when the current URL has no
                        // query part.
                        instantReportUrl = HttpContext.Current.Request.Url.AbsoluteUri + AdHocSettings.UrlParametersDelimiter;
                    }
                    else
                    {
                        // Keeps only the part before "?" and then adds the delimiter, so the new
                        // URL carries none of the current request's query values.
                        instantReportUrl = HttpContext.Current.Request.Url.AbsoluteUri.Substring(0, questionMarkIndex) +
                                    AdHocSettings.UrlParametersDelimiter;
                    }
                }
                else
                {
                    // A relative path is resolved against the current request URL, with its host
                    // and port; an absolute one replaces it.
                    var uri = new Uri(HttpContext.Current.Request.Url, path);
                    instantReportUrl = uri.AbsoluteUri;
                }

                // Strips the same two literal port texts as the viewer URL does, anywhere in the
                // string.
                if (instantReportUrl.Contains(":20000")) instantReportUrl = instantReportUrl.Replace(":20000", "");
                if (instantReportUrl.Contains(":20001")) instantReportUrl = instantReportUrl.Replace(":20001", "");
                return instantReportUrl;
            }
        }

        #endregion

        /// <summary>
        /// The getter goes through Utility.GetBool instead of a direct cast, so how a missing or
        /// non-bool stored value is handled depends on that method, not on an unboxing cast.
        /// </summary>
        [SettingDefaultValue(false)]
        internal static bool SettingsLoaded
        {
            get
            {
                return Utility.GetBool(AdHocSettings.GetValue("SettingsLoaded"));
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "SettingsLoaded", LogCommand.AddVariableBaseDesc,
                    "value", value, true);
                // The setter writes through Settings.SetValue while the getter reads through
                // AdHocSettings.GetValue. Both use the key "SettingsLoaded".
                Settings.SetValue("SettingsLoaded", value);
            }
        }

        /// <summary>
        /// Read through Utility.GetBool, like SettingsLoaded, so this getter has no direct unboxing
        /// cast.
        /// </summary>
        [SettingDefaultValue(true)]
        internal static bool UsePostBackPreviewViewer
        {
            get
            {
                return Utility.GetBool(AdHocSettings.GetValue("UsePostBackPreviewViewer"));
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "UsePostBackPreviewViewer", LogCommand.AddVariableBaseDesc,
                    "value", value, true);
                Settings.SetValue("UsePostBackPreviewViewer", value);
            }
        }

        /// <summary>
        /// Getters of this form unbox the stored object with (bool). If the store returns null for
        /// the key the unbox throws NullReferenceException, and a stored non-bool throws
        /// InvalidCastException.
        /// </summary>
        [SettingsFormat("Features"), SettingDefaultValue(false)]
        internal static bool AllowThumbnailsInReportList
        {
            get
            {
                return (bool)AdHocSettings.GetValue("AllowThumbnailsInReportList");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "AllowThumbnailsInReportList", LogCommand.AddVariableBaseDesc,
                    "value", value, true);
                // The (bool) cast on a value that is already bool has no effect; the boxed value
                // is stored under the same key the getter reads.
                Settings.SetValue("AllowThumbnailsInReportList", (bool)value);
            }
        }

        /// <summary>
        /// Follows the same direct-unbox pattern as AllowThumbnailsInReportList, so it depends on
        /// the store holding a boxed bool for this key.
        /// </summary>
        [SettingsFormat("Features"), SettingDefaultValue(false)]
        internal static bool AllowQuickSearchInReportList
        {
            get
            {
                return (bool)AdHocSettings.GetValue("AllowQuickSearchInReportList");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "AllowQuickSearchInReportList", LogCommand.AddVariableBaseDesc,
                    "value", value, true);
                Settings.SetValue("AllowQuickSearchInReportList", (bool)value);
            }
        }

        /// <summary>
        /// A (string) cast on null gives null rather than throwing, so this getter returns null if
        /// no value is stored.
        /// </summary>
        [SettingsFormat("Other", SettingFormatParametr.Invisible), SettingDefaultValue("VDS")]
        internal static string VirtualDatasourceSchema
        {
            get
            {
                return (string)AdHocSettings.GetValue("VirtualDatasourceSchema");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "VirtualDatasourceSchema", LogCommand.AddVariableBaseDesc,
                    "value", value, true);
                Settings.SetValue("VirtualDatasourceSchema", value);
            }
        }

        /// <summary>
        /// Backed by a static field, not the store, so a change applies to every session in the
        /// process. Both Full URL getters append this value after the path.
        /// </summary>
        internal static string UrlParametersDelimiter
        {
            get
            {
                return AdHocSettings.urlParametersDelimiter;
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "UrlParametersDelimiter", LogCommand.AddVariableBaseDesc,
                    "value", value, true);
                AdHocSettings.urlParametersDelimiter = value;
            }
        }

        /// <summary>
        /// Unboxed with (int), so a stored long or other numeric type throws InvalidCastException
        /// even if its value would fit.
        /// </summary>
        [SettingsFormat("Other", SettingFormatParametr.Invisible), SettingDefaultValue(-1)]
        internal static int ListReportsRefreshTimeout
        {
            get
            {
                return (int)AdHocSettings.GetValue("ListReportsRefreshTimeout");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ListReportsRefreshTimeout", LogCommand.AddVariableBaseDesc,
                    "value", value, true);
                Settings.SetValue("ListReportsRefreshTimeout", (int)value);
            }
        }

        /// <summary>
        /// The default of 1048576 equals 1024 × 1024. Like the other int settings, it is read back
        /// by unboxing.
        /// </summary>
        [SettingsFormat("Other", SettingFormatParametr.Invisible), SettingDefaultValue(1048576)]
        internal static int MaximumFileSizeForDownloadBuffering
        {
            get
            {
                return (int)AdHocSettings.GetValue("MaximumFileSizeForDownloadBuffering");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "MaximumFileSizeForDownloadBuffering", LogCommand.AddVariableBaseDesc,
                    "value", value, true);
                Settings.SetValue("MaximumFileSizeForDownloadBuffering", (int)value);
            }
        }

        /// <summary>
        /// Static-field backed like UrlParametersDelimiter; the setter replaces the process-wide
        /// separator.
        /// </summary>
        internal static string UrlParametersSeparator
        {
            get
            {
                return AdHocSettings.urlParametersSeparator;
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "UrlParametersSeparator", LogCommand.AddVariableBaseDesc,
                    "value", value, true);
                AdHocSettings.urlParametersSeparator = value;
            }
        }

        /// <summary>
        /// Read with "as string", so a non-string value under this key gives null instead of an
        /// exception.
        /// </summary>
        [SettingsFormat("Other", SettingFormatParametr.Invisible), SettingDefaultValue("rn=")]
        internal static string ReportNameParameterName
        {
            get
            {
                return AdHocSettings.GetValue("ReportNameParameterName") as string;
            }
            set
            {
                // String settings log through AddStringValue rather than AddVariableBaseDesc,
                // which the bool and object setters use.
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ReportNameParameterName", LogCommand.AddStringValue,
                    "value", value);
                Settings.SetValue("ReportNameParameterName", (string)value);
            }
        }

        /// <summary>
        /// Gets contains the exception if the license key is not valid, or null if
        /// the license key is valid.
        /// </summary>
        internal static Exception LicenseKeyException { get { return _licenseKeyException; } }


        /// <summary>
        /// Gets a list of joined tables that is used in every algorithm.
        /// </summary>
        [Scope(Scope.Request)]
        internal static Teltera.Web.UI.JoinedTablesListSimple JoinedTablesListSimple
        {
            // Creates the list on first access. The ?? stores a new empty instance through
            // SetValueInternal and returns that call's result, so callers never get null.
            get
            {
                return AdHocSettings.GetValue("JoinedTablesListSimple") as Teltera.Web.UI.JoinedTablesListSimple
                       ?? AdHocSettings.SetValueInternal<Teltera.Web.UI.JoinedTablesListSimple>("JoinedTablesListSimple", new Teltera.Web.UI.JoinedTablesListSimple());
            }
            set
            {
                // Replacing the list through the setter discards any entries added to the earlier
                // instance.
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "JoinedTablesListSimple", LogCommand.AddVariableBaseDesc,
                    "value", value, true);
                Settings.SetValue("JoinedTablesListSimple", value);
            }
        }

        /// <summary>
        /// Unboxed directly with (bool), like the other Features flags.
        /// </summary>
        [SettingsFormat("Features", SettingFormatParametr.Invisible), SettingDefaultValue(false)]
        internal static bool ShowDetailedSaveErrors
        {
            get
            {
                return (bool)AdHocSettings.GetValue("ShowDetailedSaveErrors");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowDetailedSaveErrors", LogCommand.AddVariableBaseDesc,
                    "value", value, true);
                Settings.SetValue("ShowDetailedSaveErrors", (bool)value);
            }
        }


        /// <summary>
        /// A list of hidden categories for selected users.
        /// </summary>
        [Scope(Scope.Application)]
        internal static HiddenCategoryCollection HiddenCategoriesPerUser
        {
            // Read-only. On first access an empty collection is created and stored, and callers
            // add entries to the returned instance, not through a setter.
            get
            {
                return AdHocSettings.GetValue("HiddenCategoriesPerUser") as HiddenCategoryCollection
                       ?? AdHocSettings.SetValueInternal<HiddenCategoryCollection>("HiddenCategoriesPerUser", new HiddenCategoryCollection());
            }
        }

        [SettingDefaultValue("en-US")]
        internal static string CurrentCultureCode
        {
            // The value comes through the cookie-served lookup, with null for both extra
            // arguments. The declared default appears as the attribute above.
            get
            {
                return AdHocSettings.GetCookieServedValue<string>("CurrentCultureCode", null, null);
            }
            set
            {
                // Logged before the cookie and stored value are updated.
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "CurrentCultureCode", LogCommand.AddStringValue,
                    "value", value);
                // Writes the value along with its cookie, in one call.
                AdHocSettings.SetValueWithCookie<string>("CurrentCultureCode", value, null);
                // Removes the request-level entry stored under "CultureSettingsObject", so nothing
                // built from the old culture code is reused later in the same request.
                Teltera.AdHoc.Toolkits.RequestToolkit.Remove("CultureSettingsObject");
            }
        }

        #region TryGetAdHocConfigOrCreateAndSetNewIfFailure

        /// <summary>
        /// Attempts to restore AdHocConfig object from a session/application storage, and if it fails,
        /// or if no object exists, attempt to re-create it using a custom factory.
        /// Throws if failed and no custom factory assigned.
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        internal static bool TryGetAdHocConfigOrCreateAndSetNewIfFailure(out AdHocConfig config)
        {
            // The paths through this method are: read succeeds, so the stored config is returned;
            // read throws with no factory, so the exception is rethrown; read throws or returns
            // null with a factory, so a new config is built and stored; read returns null with no
            // factory, so the method returns false.
            Log.WriteToLog(LogArea.All, LogCommand.AddMethodCallNote, "AdHocSettings", "TryGetAdHocConfigOrCreateAndSetNewIfFailure");
            // Marks whether the config did not come from the store, so only a config made by the
            // factory is written back.
            bool creatingNew = false;
            try
            {
                // The "as" cast turns a stored value of another type into null, which is handled
                // below like a missing value.
                config = AdHocSettings.GetValue("AdHocConfig") as AdHocConfig;
            }
            catch (Exception ex)
            {
                // Any exception from the store read, for example when the stored object cannot be
                // restored, is treated as needing a new config.
                creatingNew = true;
                if(AdHocConfig.CustomConfigFactory == null)
                {
                    Log.WriteError("Site was rebuilt by IIS, AdHocConfig custom factory is not assigned", ex);
                    // The bare throw rethrows the original exception with its stack trace, so the
                    // caller sees the real failure rather than a new error.
                    throw;
                }
                // The factory runs inside the catch block; if it throws, that exception leaves
                // this method and replaces the one from the read.
                config = AdHocConfig.CustomConfigFactory.Invoke();
            }

            // Handles a read that succeeded but returned nothing. With no factory, config stays
            // null and the method returns false instead of throwing.
            if (!creatingNew && config == null)
            {
                creatingNew = true;
                if (AdHocConfig.CustomConfigFactory != null)
                {
                    config = AdHocConfig.CustomConfigFactory.Invoke();
                }
            }

            // A null from the factory is not stored, so the next call goes through the same
            // recovery again.
            if (creatingNew && config != null)
            {
                Log.WriteToLog(LogArea.All, LogCommand.AddSimpleMessage, "Reinstantiated AdHocConfig through custom factory successfully.");
                // Writes the new config back through the AdHocConfig property, after the factory
                // has built it.
                AdHocSettings.AdHocConfig = config;
            }
            Log.WriteToLog(LogArea.All, LogCommand.AddMethodExitNote, "AdHocSettings", "TryGetAdHocConfigOrCreateAndSetNewIfFailure",
                LogCommand.AddVariableBaseDesc, "config", config, false);
            // The result tells the caller whether the out value can be used; false only when no
            // config could be read or built.
            return config != null;
        }
        #endregion TryGetAdHocConfigOrCreateAndSetNewIfFailure

        #region ReportTypeByControl

        [Scope(Scope.Application)]
        internal static Hashtable ReportTypeByControl
        {
            // Builds a reverse map from each report type's EditorType to its key in ReportTypes,
            // once, and stores it in the settings store.
            get
            {
                // A direct cast: a null stored value is fine, but a stored value of another type
                // throws InvalidCastException.
                Hashtable result = (Hashtable)AdHocSettings.GetValue("ReportTypeByControl");
                if (result == null)
                {
                    result = new Hashtable();
                    foreach (string i in ReportTypes.AllKeys)
                    {
                        // Hashtable.Add throws ArgumentException if two report types share an
                        // EditorType, and ArgumentNullException if an EditorType is null. Either
                        // way the map is not stored, and the next call tries again.
                        result.Add(ReportTypes[i].EditorType, i);
                    }
                    // Stored only after every entry is added, so other callers never see a
                    // half-built map.
                    AdHocSettings.SetValueInternal<Hashtable>("ReportTypeByControl", result);
                }
                return result;
            }
        }

        #endregion ReportTypeByControl

        /// <summary>
        /// Gets the current dataSource aliases.
        /// </summary>
        /// <value>
        /// The data source aliases lower.
        /// </value>
        internal static NameDistinctValueCollection DataSourceAliasesLower
        {
            // Uses the same shared-storage-then-session order as the visible data source getters,
            // but keyed under "dataSourceAliasesLower" through the generic Entity calls.
            get
            {
                NameDistinctValueCollection result = StaticSharedStorage.Entity("dataSourceAliasesLower") as NameDistinctValueCollection;
                if (result == null)
                {
                    result = AdHocCache.GetValue(Scope.Session, "dataSourceAliasesLower") as NameDistinctValueCollection;
                }
                if (result == null)
                {
                    result = new NameDistinctValueCollection();
                    // The empty collection is stored before it is filled. The loop below fills the
                    // stored instance, and if it throws midway, a partly filled collection stays
                    // cached.
                    if (!StaticSharedStorage.TrySetEntity("dataSourceAliasesLower", result))
                    {
                        AdHocCache.SetValue(Scope.Session, "dataSourceAliasesLower", result);
                    }
                    // With DataSourceAliases null, the cached collection stays empty for the rest
                    // of its cached life rather than being rebuilt.
                    NameDistinctValueCollection dataSourceAliases = DataSourceAliases;
                    if (dataSourceAliases != null)
                    {
                        foreach (string i in dataSourceAliases.AllKeys)
                        {
                            // Only the key is lowered, with the current culture; the alias value
                            // is copied unchanged. For example, "Orders" mapped to "Sales Orders"
                            // becomes "orders" mapped to "Sales Orders".
                            result.Add(i.ToLower(), dataSourceAliases[i]);
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// This one has no default-value attribute; the getter's "as string" gives null when
        /// nothing is stored.
        /// </summary>
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        internal static string RecordSecurityDataSource
        {
            get
            {
                return AdHocSettings.GetValue("RecordSecurityDataSource") as string;
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "RecordSecurityDataSource", LogCommand.AddStringValue,
                    "value", value);
                Settings.SetValue("RecordSecurityDataSource", value);
            }
        }


        /// <summary>
        /// Public, unlike most settings here, but read and written the same way, with a direct bool
        /// unbox in the getter.
        /// </summary>
        [SettingsFormat("Other", SettingFormatParametr.Invisible), SettingDefaultValue(false)]
        public static bool AllowNativeSqlViaOData
        {
            get
            {
                return (bool)AdHocSettings.GetValue("AllowNativeSqlViaOData");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "AllowNativeSqlViaOData", LogCommand.AddVariableBaseDesc,
                    "value", value, true);
                Settings.SetValue("AllowNativeSqlViaOData", (bool)value);
            }
        }
        /// <summary>
        /// The getter creates and stores an empty JoinHintCollection on first access, so callers
        /// can add hints without a null check.
        /// </summary>
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        internal static JoinHintCollection JoinHints
        {
            get
            {
                return AdHocSettings.GetValue("JoinHints") as JoinHintCollection ?? AdHocSettings.SetValueInternal<JoinHintCollection>("JoinHints", new JoinHintCollection());
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "JoinHints", LogCommand.AddVariableBaseDesc,
                    "value", value, true);
                Settings.SetValue("JoinHints", value);
            }
        }

        /// <summary>
        /// Defaults to true through its attribute; the getter unboxes the stored value directly.
        /// </summary>
        [SettingDefaultValue(true)]
        internal static bool ShowPareto
        {
            get
            {
                return (bool)AdHocSettings.GetValue("ShowPareto");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowPareto", LogCommand.AddVariableBaseDesc,
                    "value", value, true);
                Settings.SetValue("ShowPareto", value);
            }
        }

        /// <summary>
        /// Carries several attributes at once: the plain false default and two more with a float
        /// argument. The getter itself does only a direct bool unbox.
        /// </summary>
        [SettingsFormat("Other", SettingFormatParametr.Invisible), SettingDefaultValue(false), SettingDefaultValue(7f, true), SettingsUnchanged(VersionPeriod.less, 7f)]
        internal static bool ShowValuesInCurrencyFormat
        {
            get
            {
                return (bool)AdHocSettings.GetValue("ShowValuesInCurrencyFormat");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowValuesInCurrencyFormat", LogCommand.AddVariableBaseDesc,
                    "value", value, true);
                Settings.SetValue("ShowValuesInCurrencyFormat", value);
            }
        }

        /// <summary>
        /// Gets whether the dashboard date slider is enabled.
        /// </summary>
        internal static bool ShowSliderTimePeriodFilter
        {
            // True whenever DashboardDateSliderMode is anything other than the enum's zero value,
            // so every non-zero mode turns the filter on.
            get
            {
                return DashboardDateSliderMode != default(DashboardDateSliderMode);
            }
        }

        /// <summary>
        /// Gets the forced left outer joins.
        /// </summary>
        [Scope(Scope.Session)]
        internal static List<ForcedLeftOuterJoin> LeftOuterJoins
        {
            // Keeps the list in the session cache; each session gets its own list, created on
            // first access.
            get
            {
                // A missing entry is replaced by an empty list, so the getter returns a list
                // rather than null.
                if (AdHocCache.GetValue(Scope.Session, "LeftOuterJoins") == null)
                {
                    AdHocCache.SetValue(Scope.Session, "LeftOuterJoins", new List<ForcedLeftOuterJoin>());
                }
                // The entry is read back from the cache and not from a local variable, so the list
                // returned is the one in the session cache.
                return (List<ForcedLeftOuterJoin>)AdHocCache.GetValue(Scope.Session, "LeftOuterJoins");
            }
        }

        /// <summary>
        /// Unboxes a bool from the store; the attribute declares true as its default.
        /// </summary>
        [SettingDefaultValue(true)]
        internal static bool AllowDrillDownReports
        {
            get
            {
                return (bool)AdHocSettings.GetValue("AllowDrillDownReports");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "AllowDrillDownReports", LogCommand.AddVariableBaseDesc,
                    "value", value, true);
                Settings.SetValue("AllowDrillDownReports", (bool)value);
            }
        }

        /// <summary>
        /// The default-value attribute is not used by this getter, which works out the answer from
        /// the current handler on every call.
        /// </summary>
        [SettingDefaultValue(false)]
        internal static bool IsMVCApp
        {
            get
            {
                // Without a request or before a handler is assigned, there is nothing to inspect,
                // so the result is false.
                if (HttpContext.Current == null || HttpContext.Current.Handler == null)
                    return false;
                // Compares the short name of the handler's assembly exactly with "System.Web.Mvc",
                // so only handlers defined in that assembly count.
                return HttpContext.Current.Handler.GetType().Assembly.GetName().Name == "System.Web.Mvc";
            }
        }

        /// <summary>
        /// Combines ExtendedFunctions and ExpressionFunctions into a single array of names.
        /// </summary>
        internal static string[] ExpressionAllowedFunctions
        {
            get
            {
                // Each source property is read once into a local, so both copies below use the
                // same arrays.
                var extendedFunctions = ExtendedFunctions;
                var expressionFunctions = ExpressionFunctions;
                // If either source is null, reading .Length throws NullReferenceException; an
                // empty source adds nothing. The result length is the sum of both lengths.
                var result = new string[extendedFunctions.Length + expressionFunctions.Length];
                System.Array.Copy(extendedFunctions, result, extendedFunctions.Length);
                // Copies the second array right after the first. For example, {"A","B"} and {"C"}
                // give {"A","B","C"}; duplicates across the two are kept.
                System.Array.Copy(expressionFunctions, 0, result, extendedFunctions.Length, expressionFunctions.Length);
                // A new array is returned on every call, so a caller can change it without
                // touching ExtendedFunctions or ExpressionFunctions.
                return result;
            }
        }
        #endregion
    }
}
