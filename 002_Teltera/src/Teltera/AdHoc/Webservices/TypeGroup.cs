namespace Teltera.AdHoc.Webservices
{
    /// <summary>
    /// The field groups of the SQL editor autocomplete; Any holds every field.
    /// </summary>
    public enum TypeGroup
    {
        Text,
        Number,
        Bit,
        Image,
        Any
    }
}
