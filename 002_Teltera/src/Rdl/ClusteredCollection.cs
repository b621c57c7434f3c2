/*
 * Holds bool values in an ArrayList, boxing them on the way in and unboxing them in the typed
 * indexer's getter.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Rdl
{
  [System.Serializable()]
  [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
  public class ClusteredCollection: ArrayList
  {
    public bool Add (bool obj)
    {
      base.Add(obj);
      return obj;
    }
    public bool Add()
    {
      return Add(false);
    }
    public void Insert (int index, bool obj)
    {
      base.Insert (index, obj);
    }
    /// <summary>
    /// ArrayList.Remove drops only the first element equal to obj, so removing false from [false,
    /// true, false] leaves [true, false].
    /// </summary>
    public void Remove (bool obj)
    {
      base.Remove (obj);
    }
    new public bool this[int index]
    {
      get
      {
        return (bool)(base[index]);
      }
      set
      {
        base[index] = value;
      }
    }


    #region Rich Contructors

    public ClusteredCollection ()
    {
    }
    #endregion
  }
}
