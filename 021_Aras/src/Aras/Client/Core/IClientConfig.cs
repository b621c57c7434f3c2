namespace Aras.Client.Core
{
    ///<summary>
    /// Represents a client-side configuration.
    ///</summary>
    public interface IClientConfig
    {
        object GetOperatingParameter(string parameterName);

        /// <summary>
        /// Returns defaultValue when the parameter is not set.
        /// </summary>
        object GetOperatingParameter(string parameterName, object defaultValue);
      
    }
}
