// Stand-in for the maker's Aras.Utils library: path validation and the constants the vault shares with the server.
using System;
using System.IO;
using System.Linq;

namespace Aras.Utils
{
	public static class FilePathValidation
	{
		/// <summary>Refuses an empty path, one with invalid characters, or one that climbs out with "..".</summary>
		public static void ValidatePath(string path)
		{
			if (string.IsNullOrEmpty(path))
				throw new ArgumentException("The path is empty.", nameof(path));
			if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
				throw new ArgumentException("The path has invalid characters.", nameof(path));
			if (path.Split('/', '\\').Any(part => part == ".."))
				throw new ArgumentException("The path may not climb to a parent folder.", nameof(path));
		}
	}

	public static class CommonSoapConstants
	{
		public const string SoapActionGetReplicatedFile = "GetReplicatedFile";
		public const string SoapActionPrepareDeleteFile = "PrepareDeleteFile";
		public const string SoapActionConfirmDeleteFile = "ConfirmDeleteFile";
		public const string RequestReplicationExecutionResult = "RequestReplicationExecutionResult";
	}

	public static class ReplicationType
	{
		public const string Move = "Move";
	}

	public static class CommonPropertyValues
	{
		public const string CompletedValue = "Completed";
		public const string FailedValue = "Failed";
	}
}
