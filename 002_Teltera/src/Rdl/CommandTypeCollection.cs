/*
 * Wraps ArrayList to hold CommandType values, adding typed Add, Insert, Remove and an indexer over
 * the untyped base storage.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Rdl
{
  [System.Serializable()]
  [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
  public class CommandTypeCollection: ArrayList
  {
    public CommandType Add (CommandType obj)
    {
      base.Add(obj);
      return obj;
    }
    /// <summary>
    /// Appends CommandType.Text as the default entry and hands it back to the caller.
    /// </summary>
    public CommandType Add()
    {
      return Add(CommandType.Text);
    }
    /// <summary>
    /// index may range from 0 to Count; outside that range ArrayList throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public void Insert (int index, CommandType obj)
    {
      base.Insert (index, obj);
    }
    public void Remove (CommandType obj)
    {
      base.Remove (obj);
    }
    new public CommandType this[int index]
    {
      get
      {
        return (CommandType)(base[index]);
      }
      set
      {
        base[index] = value;
      }
    }


    #region Rich Contructors

    public CommandTypeCollection ()
    {
    }
    #endregion
  }
}
