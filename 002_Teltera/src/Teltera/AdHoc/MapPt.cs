namespace Teltera.AdHoc
{
    /// <summary>
    /// Longitude and Latitude are set only by the constructor.
    /// </summary>
    internal class MapPt
    {
        public readonly float Longitude;
        public readonly float Latitude;

        /// <summary>
        /// Name of the place the point marks (the key in the geodata tables).
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The geodata tables give the coordinates as double literals; they are kept as float. Two
        /// table entries (Maryland, MD) give no latitude and get 0.
        /// </summary>
        internal MapPt (double longitude, double latitude = 0)
        {
            this.Longitude = (float)longitude;
            this.Latitude = (float)latitude;
        }
    }
}
