/*
 * Keeps an ordered list of strings in an ArrayList, with typed Add, Insert, Remove and indexer;
 * there is no parameterless Add.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Rdl
{
  [System.Serializable()]
  [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
  public class DetailDataElementNameCollection: ArrayList
  {
    /// <summary>
    /// Returns the string it appended; null is accepted, since ArrayList stores null references.
    /// </summary>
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

    public DetailDataElementNameCollection ()
    {
    }
    #endregion
  }
}
