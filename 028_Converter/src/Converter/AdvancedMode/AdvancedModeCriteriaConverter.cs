/*
 * Maps Operation values to their AML condition names and routes a criterion through
 * OperationConverterFactory to the matching converter. The name table is built once by a static
 * initializer and shared, while each instance owns its own factory and therefore its own cached
 * converters.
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
        private static Dictionary<string, Operation> operationList = InitializeOperationList();

        internal static Dictionary<string, Operation> Operations
        {
            get { return operationList; }
        }

        /// <summary>
        /// Arguments go into an object[] for the reflection dispatch in OperationConverter.ToAml.
        /// The factory yields null for any operation outside its groups.
        /// </summary>
        public string ToAml(string criteria, Operation operation, string nodeName)
        {
            IOperationConverter converter = factory.CreateOperationConverter(operation);
            return converter.ToAml(new object[] { criteria, operation, nodeName });
        }

        /// <summary>
        /// Reverse lookup by a linear scan of the 12 entries, returning the first key whose value
        /// matches; for example, Operation.Le gives "le". An operation with no entry throws
        /// ArgumentException.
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
            Dictionary<string, Operation> operations = new Dictionary<string, Operation> {{"eq", Operation.Eq}};
            operations.Add("ne", Operation.Ne);
            operations.Add("like", Operation.Like);
            operations.Add("not like", Operation.NotLike);
            operations.Add("is null", Operation.Null);
            operations.Add("is not null", Operation.NotNull);
            operations.Add("between", Operation.Between);
            operations.Add("not between", Operation.NotBetween);
            operations.Add("lt", Operation.Lt);
            operations.Add("le", Operation.Le);
            operations.Add("gt", Operation.Gt);
            operations.Add("ge", Operation.Ge);
            return operations;
        }
    }
}
