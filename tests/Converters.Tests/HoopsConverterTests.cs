/*
 * Exercises the CAD converter's rules that need no native program. A config section is written to
 * a temp file and loaded through the configuration API to drive the output-marker table. User-data
 * XML is parsed into files and types. The subscription inspector is run against the server, whose
 * licence refusal it writes to a log.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using Aras.ConversionFramework.Converter.Hoops;
using Aras.ConversionFramework.Converter.Hoops.Configuration;
using Aras.ConversionFramework.Converter.Hoops.Inspector;
using Xunit;

namespace Converters.Tests
{
	/// <summary>The CAD converter's rules that run without the native converter: output markers, user data, the licence inspector.</summary>
	public class HoopsConverterTests
	{
		/// <summary>
		/// Writes a standalone config file that registers the converter's section type under
		/// ConverterSettings/RendaRel and injects the given UploadToVault XML, so each test can
		/// vary the markers without the application config.
		/// </summary>
		private static HoopsConverterConfiguration Section(string uploadToVault)
		{
			var file = Path.Combine(Path.GetTempPath(), Web.NewId() + ".config");
			File.WriteAllText(file, "<configuration><configSections><sectionGroup name='ConverterSettings'><section name='RendaRel' type='"
				+ typeof(HoopsConverterConfiguration).AssemblyQualifiedName + "' /></sectionGroup></configSections><ConverterSettings><RendaRel>"
				+ "<Application converterPath='converter' /><Output><UploadToVault>" + uploadToVault + "</UploadToVault></Output></RendaRel></ConverterSettings></configuration>");
			var configuration = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = file }, ConfigurationUserLevel.None);
			return (HoopsConverterConfiguration)configuration.GetSection("ConverterSettings/RendaRel");
		}

		[Fact]
		public void OutputMarkersAreTheBuiltInOnesUnlessConfiguredPerExtension()
		{
			// With an empty UploadToVault the built-in table maps each command-line marker to one
			// of seven extensions.
			var builtIn = HoopsConverter.GetOutputMarkers(Section("").Output.UploadToVault);
			Assert.Equal(new[] { "hsf", "hwf", "pdf", "png", "prc", "scs", "stl" }, builtIn.Values.OrderBy(v => v).ToArray());
			Assert.Equal("pdf", builtIn["--output_pdf"]);

			// Configured entries replace the built-in table: pdf gets two markers split on '|' and
			// scs gets one, three entries in all.
			var configured = HoopsConverter.GetOutputMarkers(Section("<File extension='pdf' argsMarkers='--output_pdf|--output_pdf3d' /><File extension='scs' argsMarkers='--output_scs' />").Output.UploadToVault);
			Assert.Equal(3, configured.Count);
			Assert.Equal("pdf", configured["--output_pdf3d"]);
			Assert.Equal("scs", configured["--output_scs"]);

			// One marker cannot name two extensions.
			Assert.Throws<ArgumentException>(() => HoopsConverter.GetOutputMarkers(Section("<File extension='pdf' argsMarkers='--output_x' /><File extension='prc' argsMarkers='--output_x' />").Output.UploadToVault));
		}

		[Fact]
		public void UserDataListsFilesAndLowerCasedTypesOnce()
		{
			// Types are lower-cased and deduplicated, so PDF and pdf count once; files keep their
			// order.
			var userData = new HoopsUserData("<Data><FilesToLoad><file>F1</file><file>F2</file></FilesToLoad><ConvertToTypes><type>PDF</type><type>pdf</type><type>Scs</type></ConvertToTypes></Data>");
			Assert.Equal(new[] { "F1", "F2" }, userData.Files.ToArray());
			Assert.Equal(new[] { "pdf", "scs" }, userData.ConvertToTypes.OrderBy(t => t).ToArray());

			// Null user data gives empty collections rather than an exception.
			var empty = new HoopsUserData(null);
			Assert.Empty(empty.Files);
			Assert.Empty(empty.ConvertToTypes);
		}

		/// <summary>The native converter asks the inspector before it converts: the licence is refused, so the subscription is not valid.</summary>
		[Fact]
		public void InspectorAnswersAnInvalidSubscriptionWhenTheLicenceIsRefused()
		{
			// The inspector appends License.log to this path, so it acts as a file-name prefix.
			var log = Path.Combine(Path.GetTempPath(), Web.NewId());
			var inspector = new SubscriptionInspector(Web.Connect(), log);
			var subscription = inspector.ValidateSubscription();
			Assert.False(subscription.IsValidSubscription);
			// A refused subscription carries an empty licence string, not null.
			Assert.Equal("", subscription.License);
			Assert.Contains("No licence is available", File.ReadAllText(log + "License.log"));
		}
	}
}
