// Stand-in for the Veracode marker attributes: markers read by a static analyser, nothing at run time.
using System;

namespace Veracode.Attributes
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
	public sealed class CRLFCleanserAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
	public sealed class FilePathCleanserAttribute : Attribute
	{
	}
}

namespace VeracodeAttributes
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
	public sealed class TestsOmitAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
	public sealed class NonstandardCryptographyAttribute : Attribute
	{
		public NonstandardCryptographyAttribute(string justification)
		{
			Justification = justification;
		}

		public string Justification { get; }
	}
}

namespace Aras.VeracodeAttributes
{
	/// <summary>The namespace the web client imports.</summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
	public sealed class CRLFCleanserAttribute : Attribute
	{
	}
}
