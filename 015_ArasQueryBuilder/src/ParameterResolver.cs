namespace Aras.QueryBuilder
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Defines ParameterResolver class.
    /// </summary>
    internal class ParameterResolver
    {
        /// <summary> The _parameters. </summary>
        private readonly IDictionary<string, string> _parameters;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterResolver"/> class.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public ParameterResolver(IDictionary<string, string> parameters)
        {
            // Keys are upper-cased so that lookups ignore case. Two keys that differ only in case
            // make ToDictionary throw ArgumentException.
            this._parameters = parameters.ToDictionary(kv => kv.Key.ToUpperInvariant(), kv => kv.Value);
        }

        /// <summary>
        /// The resolve.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public string Resolve(string value)
        {
            // "$$" is tried before "$name", so "$$x" becomes the literal "$x" without any lookup.
            // For example, "$$$a" becomes "$" followed by the value of a.
            var parameterNamePattern = "(\\$\\$)|(\\$\\w+)";
            // Substituted values are not scanned again, so a '$' inside a value stays as it is. A
            // '$' not followed by a word character is left unchanged.
            return Regex.Replace(value, parameterNamePattern, match =>
            {
                if (match.Value == "$$")
                {
                    return "$";
                }

                return this.GetParameterValue(match.Value);
            });
        }

        /// <summary>
        /// The get parameter value.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        private string GetParameterValue(string name)
        {
            // Drops the leading '$'. The message therefore shows the upper-cased name.
            var parameterName = name.Substring(1).ToUpperInvariant();
            if (!this._parameters.ContainsKey(parameterName))
            {
                throw new ArgumentException(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "${0} parameter is not found. If you need to use '$' as a condition constant then it should be escaped with extra '$' symbol.",
                        parameterName));
            }

            return this._parameters[parameterName];
        }
    }
}
