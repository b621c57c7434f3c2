namespace Teltera.AdHoc {
    /// <summary>
    /// Define the modes of storing report.
    /// </summary>
    public enum StorageMode {
        /// <summary>
        /// Report are stored in database
        /// </summary>
        Database,

        /// <summary>
        /// Report are stored in file system
        /// </summary>
        Filesystem
    }
}
