/*
 * Makes NameValueCollection keep one value per name. Add on an existing name replaces the value
 * through Set instead of appending it. The serialization members forward to the base class.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.Serialization;

/// <summary>
/// Summary description for NameDistinctValueCollection
/// </summary>

[Serializable]
public class NameDistinctValueCollection : NameValueCollection, ISerializable
{
    /// <summary>
    /// Override. Uses this[name] = value behavior.
    /// </summary>
    public override void Add(string name, string value)
    {
		// A name stored with a null value reads back as null here. It is treated as absent, so
		// base.Add appends to it.
		if (this[name] != null)
		{
			Set(name, value);
			return;
		}
		base.Add(name, value);
	}

	#region Serialize

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		base.GetObjectData(info, context);
	}

	public NameDistinctValueCollection(): base()
	{}

	public NameDistinctValueCollection(SerializationInfo info, StreamingContext context) : base(info, context)
	{}

	#endregion
}
