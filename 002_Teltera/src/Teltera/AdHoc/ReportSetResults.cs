/*
 * Keyed collection of query execution results for a report set, built on NameObjectCollectionBase,
 * that can also produce a fingerprint of the current data. GetMD5HashCode serializes the formatted
 * tables of each successful result, then the current report set from AdHocContext, into one stream
 * and hashes it, so the same tables and report set give the same hex string.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using Teltera.AdHoc.Database;
using System.Security.Permissions;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Runtime.Serialization;

namespace Teltera.AdHoc
{
  [Serializable]
	public class ReportSetResults : NameObjectCollectionBase
	{
    #region Constructor

    public ReportSetResults()
      : base()
    {
    }
    /// <summary>
    /// Serialization constructor; the base class restores the stored keys and values.
    /// </summary>
    protected ReportSetResults(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    #endregion
		#region Public collections
		public ReportQueryExecuteResult this[string key]
		{
			get { return (ReportQueryExecuteResult)BaseGet(key); }
			set { BaseSet(key, value); }
		}
		public string[] AllKeys
		{
			get { return BaseGetAllKeys(); }
		}
		public Array AllValues
		{
			get { return BaseGetAllValues(); }
		}
		public bool HasKeys
		{
			get { return BaseHasKeys(); }
		}
		#endregion
		#region Public Methods
		public void Add(string key, ReportQueryExecuteResult value)
		{
			BaseAdd(key, value);
		}
		public void Remove(string key)
		{
			BaseRemove(key);
		}
		public void Remove(int index)
		{
			BaseRemoveAt(index);
		}
		public void Clear()
		{
			BaseClear();
		}
    /// <summary>
    /// The returned string is 32 lowercase hex characters, two for each of the 16 bytes of the MD5
    /// hash.
    /// </summary>
    public string GetMD5HashCode()
    {
        Hashtable nameTable = new Hashtable();
        MemoryStream stream = new MemoryStream();
        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
        //load reportset and summaries to formatter
        foreach (ReportQueryExecuteResult result in AllValues)
        {
            // Failed results are left out, so they do not affect the hash.
            if (!result.IsOk)
                continue;
            DataTableCollection dtCollection = new DataTableCollection();
            foreach (TableFormatResult dt in result.FormattedTables)
            {
                AdHocDataTable cloneTable = dt.FormattedData;
                if (String.IsNullOrEmpty(cloneTable.Name))
                {
                    nameTable.Add(cloneTable, cloneTable.Name);
                }
                dtCollection.Add(cloneTable);
            }
            // Each result's tables go into the stream as one DataTableCollection, in the order the
            // results are enumerated.
            formatter.Serialize(stream, dtCollection);
        }
        formatter.Serialize(stream, AdHocContext.CurrentReportSet);
        
        //produce md5 hash code
        byte[] serialized = stream.ToArray();
        byte[] hash = MD5.Create().ComputeHash(serialized);
        StringBuilder sb = new StringBuilder(10000);
        for (int i = 0; i < hash.Length; i++)
            sb.Append(hash[i].ToString("x2"));

        //restore table names
        foreach (AdHocDataTable table in nameTable.Keys)
        {
            table.Name = (string)nameTable[table];
        }
        return sb.ToString();
    }
    #endregion
	}
}
