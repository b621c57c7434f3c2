/*
 * Carries a locale's number formatting symbols as a data contract, serialized under its DataMember
 * names rather than its field names. The constructor first passes the locale to the base class. It
 * then copies seven symbols from the .NET culture's NumberFormat into their fields. The two
 * protected overrides give the base class a folder under the application's
 * javascript/dojo/cldr/nls path and the file name number.js. FormatHelper.GetFormat creates this
 * type when it is asked for type "Number".
 */
using System.Globalization;
using System.Runtime.Serialization;
using System.Web;

namespace Aras.Client.HttpHandlers.MetaDataInfo {
  /// <summary>
  /// A class that provides formatting information for numbers.
  /// </summary>
  [DataContract]
  public class NumberFormatInfo : AFormatInfo {
    /// <summary>
    /// None of these fields is read in this class; the serializer reads them through DataMember, so
    /// each one suppresses the unused-field warning. The DataMember names form the serialized keys,
    /// so _decimalFormat_short is written as decimalFormat-short.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
    [DataMember(Name = "scientificFormat")]
    private string _scientificFormat;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
    [DataMember(Name = "currencySpacing-afterCurrency-currencyMatch")]
    private string _currencySpacing_afterCurrency_currencyMatch;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
    [DataMember(Name = "infinity")]
    private string _infinity;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
    [DataMember(Name = "list")]
    private string _list;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
    [DataMember(Name = "percentSign")]
    private string _percentSign;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
    [DataMember(Name = "minusSign")]
    private string _minusSign;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
    [DataMember(Name = "currencySpacing-beforeCurrency-surroundingMatch")]
    private string _currencySpacing_beforeCurrency_surroundingMatch;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
    [DataMember(Name = "decimalFormat-short")]
    private string _decimalFormat_short;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
    [DataMember(Name = "currencySpacing-afterCurrency-insertBetween")]
    private string _currencySpacing_afterCurrency_insertBetween;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
    [DataMember(Name = "nan")]
    private string _nan;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
    [DataMember(Name = "plusSign")]
    private string _plusSign;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
    [DataMember(Name = "currencySpacing-afterCurrency-surroundingMatch")]
    private string _currencySpacing_afterCurrency_surroundingMatch;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
    [DataMember(Name = "currencySpacing-beforeCurrency-currencyMatch")]
    private string _currencySpacing_beforeCurrency_currencyMatch;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
    [DataMember(Name = "currencyFormat")]
    private string _currencyFormat;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
    [DataMember(Name = "perMille")]
    private string _perMille;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
    [DataMember(Name = "group")]
    private string _group;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
    [DataMember(Name = "percentFormat")]
    private string _percentFormat;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
    [DataMember(Name = "decimalFormat-long")]
    private string _decimalFormat_long;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
    [DataMember(Name = "decimalFormat")]
    private string _decimalFormat;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
    [DataMember(Name = "decimal")]
    private string _decimal;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
    [DataMember(Name = "currencySpacing-beforeCurrency-insertBetween")]
    private string _currencySpacing_beforeCurrency_insertBetween;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
    [DataMember(Name = "exponential")]
    private string _exponential;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
    [DataMember(Name = "currencyDecimal")]
    private string _currencyDecimal;

    /// <summary>
    /// Gets a path to a directory that contains source data from which the instance of 
    /// this class was initialized.
    /// </summary>
    protected override string SourceDirectoryPath {
      // MapPath turns the application-relative path into a physical folder. It needs
      // HttpContext.Current, so it works only while an ASP.NET request is being processed.
      get { return HttpContext.Current.Server.MapPath("~/javascript/dojo/cldr/nls"); }
    }

    /// <summary>
    /// Gets a name of a source file which contains formatting information for the instance 
    /// of this class.
    /// </summary>
    protected override string SourceFileName {
      // A bare name with no folder part, expected to sit in the directory given by
      // SourceDirectoryPath.
      get { return "number.js"; }
    }

    /// <summary>
    /// The base constructor runs before this body, so the assignments below overwrite anything it
    /// put in these seven fields.
    /// </summary>
    public NumberFormatInfo(string locale) : base(locale) {
      // GetCultureInfo throws CultureNotFoundException for an unknown name. FormatHelper checks
      // its locale first, but direct callers of this public constructor get no such check.
      CultureInfo cultureInfo = CultureInfo.GetCultureInfo(locale);
      // Full qualification is required because this class's own name, NumberFormatInfo, hides the
      // System.Globalization type.
      System.Globalization.NumberFormatInfo ni = cultureInfo.NumberFormat;

      // Only these seven keys come from .NET culture data; the format, currency spacing, infinity,
      // exponential, list and currencyDecimal members get no value here.
      this._plusSign = ni.PositiveSign;
      this._minusSign = ni.NegativeSign;
      // Group and decimal use the Number separators, not the Currency or Percent ones; for de-DE,
      // group is "." and decimal is ",".
      this._group = ni.NumberGroupSeparator;
      this._nan = ni.NaNSymbol;
      this._decimal = ni.NumberDecimalSeparator;
      this._percentSign = ni.PercentSymbol;
      this._perMille = ni.PerMilleSymbol;
    }
  }
}
