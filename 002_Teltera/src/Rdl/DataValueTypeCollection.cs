/*
 * Holds DataValueType objects in an ArrayList, giving typed Add, Insert, Remove and an indexer
 * that casts on read.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Rdl
{
  [System.Serializable()]
  [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
  public class DataValueTypeCollection: ArrayList
  {
    public DataValueType Add (DataValueType obj)
    {
      base.Add(obj);
      return obj;
    }
    /// <summary>
    /// Each call constructs a fresh DataValueType, stores it and returns that same reference, so
    /// changes made to the result show in the list.
    /// </summary>
    public DataValueType Add()
    {
      return Add(new DataValueType());
    }
    public void Insert (int index, DataValueType obj)
    {
      base.Insert (index, obj);
    }
    public void Remove (DataValueType obj)
    {
      base.Remove (obj);
    }
    new public DataValueType this[int index]
    {
      get
      {
        return (DataValueType)(base[index]);
      }
      set
      {
        base[index] = value;
      }
    }


    #region Rich Contructors

    public DataValueTypeCollection ()
    {
    }
    #endregion
  }
}
