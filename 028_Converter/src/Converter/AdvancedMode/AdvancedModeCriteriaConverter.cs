/*
 * Entry point for turning one advanced criterion into AML. It also holds the two-way mapping
 * between Operation values and the condition names written into AML.
 */
using System;
using System.Collections.Generic;
using Aras.Client.Controls;
using Aras.Net;


namespace Converter.AdvancedMode
{
    internal class AdvancedModeCriteriaConverter
    {
        private IOperationConverterFactory factory = new OperationConverterFactory();
        /// <summary>
        /// Built once by the static initializer; GetOperationName reads this shared table on every
        /// lookup.
        /// </summary>
        private static Dictionary<string, Operation> operationList = InitializeOperationList();

        internal static Dictionary<string, Operation> Operations
        {
            get { return operationList; }
        }

        /// <summary>
        /// Asks the factory for this operation's converter and passes the three values in order as
        /// loose arguments. The converter's reflection dispatch needs them typed as string,
        /// Operation and string.
        /// </summary>
        public string ToAml(string criteria, Operation operation, string nodeName)
        {
            IOperationConverter converter = factory.CreateOperationConverter(operation);
            return converter.ToAml(new object[] { criteria, operation, nodeName });
        }

        /// <summary>
        /// Reverse lookup by linear scan; for example, Operation.Ge gives "ge". A value with no
        /// entry throws ArgumentException.
        /// </summary>
        internal static string GetOperationName(Operation operation)
        {
            foreach (KeyValuePair<string, Operation> operations in Operations)
            {
                if (operations.Value == operation)
                {
                    return operations.Key;
                }
            }
            
            throw new ArgumentException("Ivalid argument", "operation");
        }
        
        private static Dictionary<string, Operation> InitializeOperationList()
        {
            Dictionary<string, Operation> strs = new Dictionary<string, Operation> {{"eq", Operation.Eq}};
            strs.Add("ne", Operation.Ne);
            strs.Add("like", Operation.Like);
            strs.Add("not like", Operation.NotLike);
            strs.Add("is null", Operation.Null);
            strs.Add("is not null", Operation.NotNull);
            strs.Add("between", Operation.Between);
            strs.Add("not between", Operation.NotBetween);
            strs.Add("lt", Operation.Lt);
            strs.Add("le", Operation.Le);
            strs.Add("gt", Operation.Gt);
            strs.Add("ge", Operation.Ge);
            return strs;
        }
    }
}
