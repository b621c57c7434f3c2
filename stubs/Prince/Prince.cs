// Stand-in for the Prince HTML-to-PDF tool's .NET wrapper (not served): the members part 020 calls.
// It does what the wrapper does, running the tool's executable with the options set; the tool (a
// renderer) is not here, so a conversion fails unless an executable is configured.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

public class Prince
{
	private readonly string _exePath;
	private readonly List<string> _styleSheets = new List<string>();
	private string _licenseKey;
	private string _fileRoot;
	private bool _html;

	public Prince(string exePath)
	{
		_exePath = exePath;
	}

	public void SetLicensekey(string key)
	{
		_licenseKey = key;
	}

	public void SetHTML(bool html)
	{
		_html = html;
	}

	public void SetFileRoot(string fileRoot)
	{
		_fileRoot = fileRoot;
	}

	public void ClearStyleSheets()
	{
		_styleSheets.Clear();
	}

	public void AddStyleSheet(string path)
	{
		_styleSheets.Add(path);
	}

	/// <summary>Converts the input file into the output file; true when the tool succeeds. Tool messages go to msgs when given.</summary>
	public bool Convert(string inputPath, string outputPath, IList<string> msgs)
	{
		return Run(Arguments() + " \"" + inputPath + "\" -o \"" + outputPath + "\"", null, null, msgs);
	}

	/// <summary>Converts the input stream into the output stream (the tool reads stdin, writes stdout).</summary>
	public bool Convert(Stream input, Stream output, IList<string> msgs)
	{
		return Run(Arguments() + " - -o -", input, output, msgs);
	}

	private string Arguments()
	{
		var args = new StringBuilder("--server");
		if (_html)
			args.Append(" --input=html");
		if (!string.IsNullOrEmpty(_licenseKey))
			args.Append(" --license-key=\"").Append(_licenseKey).Append('"');
		if (!string.IsNullOrEmpty(_fileRoot))
			args.Append(" --fileroot=\"").Append(_fileRoot).Append('"');
		foreach (var styleSheet in _styleSheets)
			args.Append(" -s \"").Append(styleSheet).Append('"');
		return args.ToString();
	}

	private bool Run(string arguments, Stream input, Stream output, IList<string> msgs)
	{
		var start = new ProcessStartInfo(_exePath, arguments)
		{
			UseShellExecute = false,
			RedirectStandardInput = input != null,
			RedirectStandardOutput = output != null,
			RedirectStandardError = true,
			CreateNoWindow = true
		};
		using (var process = Process.Start(start))
		{
			var errors = process.StandardError.ReadToEndAsync();
			if (input != null)
			{
				input.CopyTo(process.StandardInput.BaseStream);
				process.StandardInput.Close();
			}
			if (output != null)
				process.StandardOutput.BaseStream.CopyTo(output);
			process.WaitForExit();
			if (msgs != null && errors.Result.Length > 0)
				msgs.Add(errors.Result);
			return process.ExitCode == 0;
		}
	}
}
