/*
 * Defines the exceptions raised by the reporting code: a base type that carries a ShowMessageOnly
 * flag, a database type that rewrites known SQL Server error texts into friendlier ones before
 * they reach the base constructor, and a type that can report a stack trace supplied as a string
 * instead of the runtime one.
 */
using System;

namespace AdHoc.Exceptions
{
  public class AdHocException : Exception
  {
    public AdHocException( string message )
      : base( message ) { }

    public AdHocException( string message, Exception innerException )
      : base( message, innerException ) { }

    /// <summary>
    /// Stays false unless a caller sets it; AdHocDatabaseException sets it for ORDER BY constant
    /// errors.
    /// </summary>
    public bool ShowMessageOnly { get; set; }
  }

  /// <summary>
  /// Strips some data out of the exception message and replaces it with a modified version.
  /// </summary>
  public class AdHocDatabaseException : AdHocException
  {
    public AdHocDatabaseException( string message, Exception innerException )
      : base( GetMessage( message ), innerException )
    {
      // Tested on the raw message, because GetMessage swaps the sort error for a resource string
      // that no longer starts with the ORDER BY prefix.
      ShowMessageOnly = IsSortException( message );
    }

    /// <summary>
    /// Prefixes are checked in order and the first match wins. Timeout and sort texts come from the
    /// localized resource table, while the text/ntext wording is rewritten inline. A message
    /// matching none comes back unchanged.
    /// </summary>
    public static string GetMessage(string message)
    {
      if (message.StartsWith("Timeout expired."))
        message = Teltera.AdHoc.ManagedResources.Instance["PreviewTimedOut"];
      else if (message.StartsWith("The text, ntext, and image data types cannot be compared or sorted"))
        message = "The text, ntext, and image data types cannot be grouped or sorted";
      else if (IsSortException(message))
        message = Teltera.AdHoc.ManagedResources.Instance["SortExceptionText"];

      return message;
    }

    private static bool IsSortException( string message )
    {
      return message != null && message.StartsWith( "A constant expression was encountered in the ORDER BY list" );
    }
  }

  /// <summary>
  /// Allows to remove stack trace.
  /// </summary>
  public class PreInitializedException : AdHocException
  {

    private readonly string _stackTrace;

    public PreInitializedException(string message) : base(message)
    {
    }

    public PreInitializedException(string message, string stackTrace) : base(message)
    {
      _stackTrace = stackTrace;
    }

    public override string StackTrace
    {
      get
      {
        // A null or empty stored trace falls back to the runtime trace, which is null until the
        // exception has been thrown.
        if (!string.IsNullOrEmpty(_stackTrace))
          return _stackTrace;
        return base.StackTrace;
      }
    }
  }
}
