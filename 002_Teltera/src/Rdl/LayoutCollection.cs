/*
 * Wraps ArrayList for a list of Layout values, casting each stored object back to Layout in the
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
  public class LayoutCollection: ArrayList
  {
    public Layout Add (Layout obj)
    {
      base.Add(obj);
      return obj;
    }
    /// <summary>
    /// Appends Layout.Column as the default and returns it; duplicates are allowed, so repeated
    /// calls grow the list.
    /// </summary>
    public Layout Add()
    {
      return Add(Layout.Column);
    }
    public void Insert (int index, Layout obj)
    {
      base.Insert (index, obj);
    }
    public void Remove (Layout obj)
    {
      base.Remove (obj);
    }
    new public Layout this[int index]
    {
      get
      {
        return (Layout)(base[index]);
      }
      set
      {
        base[index] = value;
      }
    }


    #region Rich Contructors

    public LayoutCollection ()
    {
    }
    #endregion
  }
}
