/*
 * Holds PlotAreaType objects in an ArrayList, exposing typed Add, Insert, Remove and an indexer.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Rdl
{
  [System.Serializable()]
  [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
  public class PlotAreaTypeCollection: ArrayList
  {
    public PlotAreaType Add (PlotAreaType obj)
    {
      base.Add(obj);
      return obj;
    }
    /// <summary>
    /// Builds a new PlotAreaType, appends it and returns that reference, so the caller fills in the
    /// object that is already in the list.
    /// </summary>
    public PlotAreaType Add()
    {
      return Add(new PlotAreaType());
    }
    public void Insert (int index, PlotAreaType obj)
    {
      base.Insert (index, obj);
    }
    /// <summary>
    /// Removes only the first element equal to obj; if none matches, the list is unchanged.
    /// </summary>
    public void Remove (PlotAreaType obj)
    {
      base.Remove (obj);
    }
    new public PlotAreaType this[int index]
    {
      get
      {
        return (PlotAreaType)(base[index]);
      }
      set
      {
        base[index] = value;
      }
    }


    #region Rich Contructors

    public PlotAreaTypeCollection ()
    {
    }
    #endregion
  }
}
