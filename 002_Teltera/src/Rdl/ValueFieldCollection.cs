/*
 * Holds strings in an ArrayList in the order they were added, with typed Add, Insert, Remove and
 * an indexer that casts on read.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Rdl
{
  [System.Serializable()]
  [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
  public class ValueFieldCollection: ArrayList
  {
    /// <summary>
    /// Returns its argument after appending it, so the call can be used inline.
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

    public ValueFieldCollection ()
    {
    }
    #endregion
  }
}
