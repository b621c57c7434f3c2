/*
 * Stores ImageType objects in an ArrayList behind typed Add, Insert, Remove and an indexer that
 * casts each stored object back to ImageType.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Rdl
{
  [System.Serializable()]
  [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
  public class ImageTypeCollection: ArrayList
  {
    public ImageType Add (ImageType obj)
    {
      base.Add(obj);
      return obj;
    }
    /// <summary>
    /// Creates a new ImageType, appends it and returns the stored reference for the caller to
    /// populate.
    /// </summary>
    public ImageType Add()
    {
      return Add(new ImageType());
    }
    public void Insert (int index, ImageType obj)
    {
      base.Insert (index, obj);
    }
    public void Remove (ImageType obj)
    {
      base.Remove (obj);
    }
    new public ImageType this[int index]
    {
      get
      {
        return (ImageType)(base[index]);
      }
      set
      {
        base[index] = value;
      }
    }


    #region Rich Contructors

    public ImageTypeCollection ()
    {
    }
    #endregion
  }
}
