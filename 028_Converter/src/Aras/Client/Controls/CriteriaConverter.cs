using System;
using System.Runtime.InteropServices;
using Converter.AdvancedMode;
using Converter.AmlMode;
using Converter.SimpleMode;

namespace Aras.Client.Controls
{
    /// <summary>
    /// COM-visible entry point for the search screen; the fixed Guid is the class identity COM
    /// clients bind to, so changing it breaks existing callers.
    /// </summary>
    [ComVisible(true)]
    [Guid("0FDDA08B-7D69-422b-A60F-B9F075834BCD")]
    [ClassInterface(ClassInterfaceType.None)]
    public class CriteriaConverter : IConverterComIncoming
    {
        /// <summary>
        /// One converter of each kind per instance; each one loads its grammar resources when it is
        /// constructed, so they are created once and reused across calls.
        /// </summary>
        private AdvancedModeCriteriaConverter advancedModeConverter = new AdvancedModeCriteriaConverter();
        private SimpleModeCriteriaConverter simpleModeConverter = new SimpleModeCriteriaConverter();
        private AmlModeCriteriaConverter amlModeConverter = new AmlModeCriteriaConverter();

        /// <summary>
        /// Performs convertation from json string to XML template with param.
        /// </summary>
        /// <param name="criteria">JSON string. </param>
        /// <param name="operation">Operation name or symbol. </param>
        /// <param name="nodeName">Node name</param>
        /// <returns>String in aml format.</returns>
        public string AdvancedToAml(string criteria, string operation, string nodeName)
        {
            try
            {
                // The operation string is looked up in the Operations dictionary, so a name that
                // is not a key throws KeyNotFoundException before any conversion runs.
                return advancedModeConverter.ToAml(criteria, AdvancedModeCriteriaConverter.Operations[operation], nodeName);
            }
            catch (Exception ex)
            {
                // Every entry point reports the exception to the shared handler and then rethrows
                // it unchanged, so the COM caller still sees the failure.
                Aras.Diagnostics.UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Performs convertation from simple search criteria to aml string.
        /// </summary>
        /// <param name="criteria">A simple search criteria as a string. </param>
        /// <param name="nodeName">An XML template where the search is performed. </param>
        /// <returns>A result of the criteria convertation.</returns>
        public string SimpleToAml(string criteria, string nodeName)
        {
            try
            {
                // Returns null when the criteria text does not parse, rather than throwing.
                return simpleModeConverter.ToAml(criteria, nodeName);
            }
            catch (Exception ex)
            {
                Aras.Diagnostics.UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Performs convertation from aml string to advanced search criteria as a string.
        /// </summary>
        /// <param name="data">String in aml format</param>
        /// <returns>A result of the criteria convertation to advanced search criteria as a string.</returns>
        public string AmlToAdvanced(string data)
        {
            try
            {
                // Returns null when the XML does not parse or yields no conditions.
                return amlModeConverter.ToAdvancedMode(data);
            }
            catch (Exception ex)
            {
                Aras.Diagnostics.UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Performs convertation from aml string to simple search criteria as a string.
        /// </summary>
        /// <param name="data">String in aml format</param>
        /// <returns>A result of the criteria convertation to simple search criteria as a string.</returns>
        public string AmlToSimple(string data)
        {
           try
            {
                return amlModeConverter.ToSimpleMode(data);
            }
            catch (Exception ex)
            {
                Aras.Diagnostics.UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }
    }
}
