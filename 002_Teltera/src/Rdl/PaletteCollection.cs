/*
 * Keeps Palette values in an ArrayList, with typed members layered over the untyped base methods.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Rdl
{
  [System.Serializable()]
  [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
  public class PaletteCollection: ArrayList
  {
    public Palette Add (Palette obj)
    {
      base.Add(obj);
      return obj;
    }
    /// <summary>
    /// Appends Palette.Default and returns it.
    /// </summary>
    public Palette Add()
    {
      return Add(Palette.Default);
    }
    public void Insert (int index, Palette obj)
    {
      base.Insert (index, obj);
    }
    public void Remove (Palette obj)
    {
      base.Remove (obj);
    }
    /// <summary>
    /// Valid indexes are 0 to Count minus 1; the getter casts, so an element of another type stored
    /// through ArrayList's untyped Add throws InvalidCastException here.
    /// </summary>
    new public Palette this[int index]
    {
      get
      {
        return (Palette)(base[index]);
      }
      set
      {
        base[index] = value;
      }
    }


    #region Rich Contructors

    public PaletteCollection ()
    {
    }
    #endregion
  }
}
