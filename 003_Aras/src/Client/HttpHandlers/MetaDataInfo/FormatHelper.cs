/*
 * Builds an AFormatInfo by reflection from a type-name prefix and a locale that has been checked
 * first.
 */
using System;
using System.Globalization;

namespace Aras.Client.HttpHandlers.MetaDataInfo {
  internal static class FormatHelper {
    private const string TypeFormat = "Aras.Client.HttpHandlers.MetaDataInfo.{0}FormatInfo";

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "FormatInfo")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "HttpHandlers")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "MetaDataInfo")]
    internal static AFormatInfo GetFormat(string type, string locale) {
      // validate the locale, default to english
      try {
        // This call only tests the name, and its result is discarded. A null or unknown locale
        // throws an ArgumentException subtype and falls back below.
        CultureInfo.CreateSpecificCulture(locale);
      }
      catch (ArgumentException) {
        locale = "en-us";
      }

      // For example, type "Number" gives Aras.Client.HttpHandlers.MetaDataInfo.NumberFormatInfo.
      string typeName = string.Format(System.Globalization.CultureInfo.InvariantCulture, TypeFormat, type);

      Type outType = Type.GetType(typeName);
      if (null == outType) {
        throw new InvalidOperationException("Type '" + typeName + "' is not found.");
      }

      // The target class needs a public constructor that takes one string locale, and it must
      // derive from AFormatInfo or this cast fails.
      return (AFormatInfo)Activator.CreateInstance(outType, locale);
    }
  }
}
