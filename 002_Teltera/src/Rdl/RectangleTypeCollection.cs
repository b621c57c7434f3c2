/*
 * Stores RectangleType objects in an ArrayList behind typed members that cast each element back
 * when it is read.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Rdl
{
  [System.Serializable()]
  [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
  public class RectangleTypeCollection: ArrayList
  {
    public RectangleType Add (RectangleType obj)
    {
      base.Add(obj);
      return obj;
    }
    /// <summary>
    /// Appends a freshly constructed RectangleType and returns it; edits to the returned object are
    /// visible through the indexer, since both refer to the same instance.
    /// </summary>
    public RectangleType Add()
    {
      return Add(new RectangleType());
    }
    public void Insert (int index, RectangleType obj)
    {
      base.Insert (index, obj);
    }
    public void Remove (RectangleType obj)
    {
      base.Remove (obj);
    }
    new public RectangleType this[int index]
    {
      get
      {
        return (RectangleType)(base[index]);
      }
      set
      {
        base[index] = value;
      }
    }


    #region Rich Contructors

    public RectangleTypeCollection ()
    {
    }
    #endregion
  }
}
