/*
 * Stores AccentSensitivity values in an ArrayList and exposes typed Add, Insert, Remove and an
 * indexer, which casts each stored object back when it is read.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Rdl
{
  [System.Serializable()]
  [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
  public class AccentSensitivityCollection: ArrayList
  {
    public AccentSensitivity Add (AccentSensitivity obj)
    {
      base.Add(obj);
      return obj;
    }
    /// <summary>
    /// Appends AccentSensitivity.True and returns it, so a caller can add a default entry without
    /// naming a value.
    /// </summary>
    public AccentSensitivity Add()
    {
      return Add(AccentSensitivity.True);
    }
    public void Insert (int index, AccentSensitivity obj)
    {
      base.Insert (index, obj);
    }
    public void Remove (AccentSensitivity obj)
    {
      base.Remove (obj);
    }
    new public AccentSensitivity this[int index]
    {
      get
      {
        return (AccentSensitivity)(base[index]);
      }
      set
      {
        base[index] = value;
      }
    }


    #region Rich Contructors

    public AccentSensitivityCollection ()
    {
    }
    #endregion
  }
}
