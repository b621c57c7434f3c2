using System;

namespace Teltera.AdHoc
{
	/// <summary>
	/// Stores information about the html/server script code required by an Teltera functionality. 
	/// </summary>
	internal class Script
	{
		/// <summary>
		/// Script file name
		/// </summary>
		internal string Name { get; private set; }
		
		/// <summary>
		/// Script type
		/// </summary>
		internal ScriptType Type { get; private set; }

		/// <summary>
		/// Retrieves code of the script
		/// </summary>
		internal string Content { get; private set; }
		
		/// <summary>
		/// Other scripts required by the script 
		/// </summary>
		internal Script[] Requirements { get; private set; }

		/// <summary>
		/// A default constructor for the script
		/// </summary>
		/// <param name="name">Script file name</param>
		/// <param name="type">Script type</param>
		internal Script(string name, ScriptType type): this(name, type, null, new Script[0])
		{
		}

		/// <summary>
		/// A constructor for a script with code
		/// </summary>
		/// <param name="name">Script file name</param>
		/// <param name="type">Script type</param>
		/// <param name="content">Script code</param>
		internal Script(string name, ScriptType type, string content) : this(name, type, content, new Script[0])
		{
		}

		/// <summary>
		/// A constructor for a script without code
		/// </summary>
		/// <param name="name">Script file name</param>
		/// <param name="type">Script type</param>
		/// <param name="requirements">Other scripts required by the script</param>
		internal Script(string name, ScriptType type, Script[] requirements): this(name, type, null, requirements)
		{
		}

		/// <summary>
		/// A constructor for a script with code
		/// </summary>
		/// <param name="name">Script file name</param>
		/// <param name="type">Script type</param>
		/// <param name="content">Script code</param>
		/// <param name="requirements">Other scripts required by the script</param>
		internal Script(string name, ScriptType type, string content, Script[] requirements)
		{
			// Content is null for scripts that are referenced by file name only; Requirements is
			// an empty array, not null, when the shorter constructors are used.
			Name = name;
			Type = type;
			Content = content;
			Requirements = requirements;
		}
	}
}
