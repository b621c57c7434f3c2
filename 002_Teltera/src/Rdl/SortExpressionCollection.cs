/*
 * Keeps strings in insertion order in an ArrayList, with typed Add, Insert, Remove and indexer;
 * callers always supply the string, since no parameterless Add exists.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Rdl
{
  [System.Serializable()]
  [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
  public class SortExpressionCollection: ArrayList
  {
    public string Add (string obj)
    {
      base.Add(obj);
      return obj;
    }
    public void Insert (int index, string obj)
    {
      base.Insert (index, obj);
    }
    /// <summary>
    /// ArrayList.Remove compares with Equals, so it drops the first string with equal text.
    /// </summary>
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

    public SortExpressionCollection ()
    {
    }
    #endregion
  }
}
