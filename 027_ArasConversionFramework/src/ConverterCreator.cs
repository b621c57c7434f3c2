/*
 * Resolves a converter name to a type name listed in the "ConversionServer" configuration section
 * and instantiates that type. A name with no configured entry fails in GetType, and a type name
 * that cannot be loaded fails in Create.
 */
using Aras.ConversionFramework.Converter;
using Aras.ConversionFramework.ConversionServer.Configuration;
using System;
using System.Globalization;
using System.Linq;

namespace Aras.ConversionFramework
{
    public static class ConverterCreator
    {
        public static IConverter Create(string typeKey)
        {
            var converterType = GetType(typeKey);
            if (converterType == null)
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Custom '{0}' converter Type wasn't created.", typeKey));
            // The type needs a public parameterless constructor, and the cast throws if it does
            // not implement IConverter.
            return (IConverter)Activator.CreateInstance(converterType);
        }

        private static Type GetType(string converterName)
        {
            var configuration = ConversionConfigurationManager.GetInstance().GetConverterConfiguration();
            ConversionServerConfigurationSection configSection = (ConversionServerConfigurationSection)configuration.GetSection("ConversionServer");
            // Names are compared exactly and case-sensitively; two entries with the same name make
            // SingleOrDefault throw.
            string converterTypeName = configSection.Converters.Where(converter => converter.Name == converterName).Select(converter => converter.Type).SingleOrDefault();

            if (String.IsNullOrEmpty(converterTypeName))
            {
                throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "{0} converter is not specified in config file", converterName));
            }

            // This overload returns null instead of throwing for an unknown type, which Create
            // turns into its own exception.
            return Type.GetType(converterTypeName);
        }
    }
}
