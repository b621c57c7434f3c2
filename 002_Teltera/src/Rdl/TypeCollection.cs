/*
 * Keeps Type values in an ArrayList, with typed Add, Insert, Remove and an indexer over the
 * untyped base storage.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Rdl
{
  [System.Serializable()]
  [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
  public class TypeCollection: ArrayList
  {
    public Type Add (Type obj)
    {
      base.Add(obj);
      return obj;
    }
    /// <summary>
    /// Appends Type.None and returns it, giving a default entry without a caller-chosen value.
    /// </summary>
    public Type Add()
    {
      return Add(Type.None);
    }
    public void Insert (int index, Type obj)
    {
      base.Insert (index, obj);
    }
    public void Remove (Type obj)
    {
      base.Remove (obj);
    }
    new public Type this[int index]
    {
      get
      {
        return (Type)(base[index]);
      }
      set
      {
        base[index] = value;
      }
    }


    #region Rich Contructors

    public TypeCollection ()
    {
    }
    #endregion
  }
}
