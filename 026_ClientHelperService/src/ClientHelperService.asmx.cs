/*
 * Exposes one script-callable web method that converts criteria between AML and the advanced and
 * simple formats, using a shared static CriteriaConverter. Arguments arrive as name/value pairs, a
 * private wrapper looks them up by name, and the "action" value picks the converter method and the
 * arguments it reads.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using Aras.Client.Controls;
using System.Web.Script.Serialization;
using System.Web.Script.Services;

namespace ClientHelperService
{
    /// <summary>
    /// Client Helper for Criteria
    /// </summary>
	[WebService(Namespace = "http://tempuri.org/")]
	[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
	[System.ComponentModel.ToolboxItem(false)]
	[System.Web.Script.Services.ScriptService]
    public class ClientHelper : System.Web.Services.WebService
	{
        /// <summary>
        /// Static, so one converter instance serves every request.
        /// </summary>
        private static CriteriaConverter _converter = new CriteriaConverter();

		private class Wrapper
		{
			public Wrapper(NameValue[] argsCollection)
			{
				_collection = argsCollection;
			}

			public string this[string name]
			{
				get
				{
					// SingleOrDefault throws if a name occurs more than once; an absent name
					// yields null.
					var pair = _collection.SingleOrDefault(arg => arg.Name == name);
					return pair == null ? null : pair.Value;
				}
			}
			NameValue[] _collection;
		}

		[WebMethod, ScriptMethod]
		public string Convert(NameValue[] argsCollection)
        {
            var wrapper = new Wrapper(argsCollection);

            var action = wrapper["action"];
            // An unrecognised or missing action falls through every branch and returns this empty
            // string.
            var result = String.Empty;

            if (action == "AdvancedToAml")
			{
                var criteria = wrapper["criteria"];
                var operation = wrapper["operation"];
                var nodeName = wrapper["nodeName"];
                // Any argument absent from the request is passed on as null.
                result = _converter.AdvancedToAml(criteria, operation, nodeName);
			}
			else if (action == "AmlToAdvanced")
            {
                var data = wrapper["data"];
                result = _converter.AmlToAdvanced(data);
			}
			else if (action == "SimpleToAml")
			{
                var criteria = wrapper["criteria"];
                var nodeName = wrapper["nodeName"];
                result = _converter.SimpleToAml(criteria, nodeName);
			}
            else if (action == "AmlToSimple")
			{
                var data = wrapper["data"];
				result = _converter.AmlToSimple(data);
            }

            return result;
		}

	}

}
