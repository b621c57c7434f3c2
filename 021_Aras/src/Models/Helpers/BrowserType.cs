namespace Models.Helpers
{
    /// <summary>
    /// Browsers told apart by the client's browser code (see BrowserHelper.ToBrowserType).
    /// </summary>
    public enum BrowserType
    {
        IE,
        FF,
        CH,
        ED,
        Unknown
    }
}
