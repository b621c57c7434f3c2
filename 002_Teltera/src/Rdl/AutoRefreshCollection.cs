/*
 * Keeps int values in an ArrayList, boxing them on Add and Insert and unboxing them through the
 * typed indexer.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Rdl
{
  [System.Serializable()]
  [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
  public class AutoRefreshCollection: ArrayList
  {
    public int Add (int obj)
    {
      base.Add(obj);
      return obj;
    }
    /// <summary>
    /// Appends 0 and returns it; duplicates are allowed, so each further call adds another zero.
    /// </summary>
    public int Add()
    {
      return Add(0);
    }
    public void Insert (int index, int obj)
    {
      base.Insert (index, obj);
    }
    public void Remove (int obj)
    {
      base.Remove (obj);
    }
    new public int this[int index]
    {
      get
      {
        return (int)(base[index]);
      }
      set
      {
        base[index] = value;
      }
    }


    #region Rich Contructors

    public AutoRefreshCollection ()
    {
    }
    #endregion
  }
}
