/*
 * Exception raised when the SQL of a suppression template cannot be parsed. Its constructors build
 * the message with or without the template text quoted in it, and one of them also wraps an inner
 * exception.
 */
namespace Aras.Server.ItemAnalysis.Suppressions
{
  #region using

  using System;
  using System.Globalization;
  using System.Runtime.Serialization;

  #endregion

  [Serializable]
  internal sealed class SuppressionTemplateParseException : SuppressionParseException
  {
    private const string SupressionTemplateParseMessage = "Error occurred during parsing SQL violation suppression template.";

    /// <summary>
    /// The template text goes between double quotes, so leading or trailing spaces in it stay
    /// visible in the message.
    /// </summary>
    private const string SupressionTemplateParseMessageFormat = "Error occurred during parsing SQL violation suppression template: \"{0}\".";

    public SuppressionTemplateParseException() : base(SupressionTemplateParseMessage)
    {
    }

    public SuppressionTemplateParseException(string supressionTemplate)
        : base(String.Format(CultureInfo.InvariantCulture, SupressionTemplateParseMessageFormat, supressionTemplate))
    {
    }

    public SuppressionTemplateParseException(string supressionTemplate, Exception innerException)
        : base(String.Format(CultureInfo.InvariantCulture, SupressionTemplateParseMessageFormat, supressionTemplate), innerException)
    {
    }

    /// <summary>
    /// Serialization constructor that the Serializable pattern uses to rebuild the exception from
    /// stored data. It is private because the class is sealed.
    /// </summary>
    private SuppressionTemplateParseException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
  }
}
