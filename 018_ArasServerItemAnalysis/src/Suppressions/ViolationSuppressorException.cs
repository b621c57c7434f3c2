/*
 * Public exception for suppression failures, with the usual default, message, and
 * message-with-inner-exception constructors.
 */
namespace Aras.Server.ItemAnalysis.Suppressions
{
  using System;
  using System.Runtime.Serialization;

  [Serializable]
  public sealed class ViolationSuppressorException : Exception
  {
    public ViolationSuppressorException()
    {
    }

    public ViolationSuppressorException(string message)
        : base(message)
    {
    }

    public ViolationSuppressorException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    /// <summary>
    /// Private serialization constructor that lets the Serializable exception be rebuilt from
    /// stored data.
    /// </summary>
    private ViolationSuppressorException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
  }
}
