namespace Teltera.AdHoc
{
    /// <summary>
    /// Immutable point; both fields are set only by the constructor.
    /// </summary>
    internal class MapPt
    {
        public readonly float Longitude;
        public readonly float Latitude;

        internal MapPt (float longitude, float latitude)
        {
            this.Longitude = longitude;
            this.Latitude = latitude;
        }
    }
}
