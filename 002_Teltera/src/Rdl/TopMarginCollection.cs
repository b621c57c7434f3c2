/*
 * Stores strings in an ArrayList, exposing typed Add, Insert, Remove and an indexer that casts
 * each stored object back to string.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Rdl
{
  [System.Serializable()]
  [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
  public class TopMarginCollection: ArrayList
  {
    public string Add (string obj)
    {
      base.Add(obj);
      return obj;
    }
    public void Insert (int index, string obj)
    {
      base.Insert (index, obj);
    }
    public void Remove (string obj)
    {
      base.Remove (obj);
    }
    /// <summary>
    /// Indexes run from 0 to Count minus 1; a stored null element reads back as null.
    /// </summary>
    new public string this[int index]
    {
      get
      {
        return (string)(base[index]);
      }
      set
      {
        base[index] = value;
      }
    }


    #region Rich Contructors

    public TopMarginCollection ()
    {
    }
    #endregion
  }
}
