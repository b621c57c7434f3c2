using System;
using System.Collections;

namespace Teltera.AdHoc
{
  /// <summary>
  /// Hashtable (Key, Value) holding hidden categories.
  /// </summary>
  public class HiddenCategoryCollection
  {
    private Hashtable m_hashtable = new Hashtable();

    /// <summary>
    /// Adds an entry with the specified key
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    public void Add(string key, object value)
    {
      m_hashtable.Add(key, value);
    }

    /// <summary>
    /// ContainsKey
    /// </summary>
    /// <param name="key"></param>
    public bool ContainsKey(string key)
    {
      return m_hashtable.ContainsKey(key);
    }
    /// <summary>
    /// Checks if the specified value is in the collection
    /// </summary>
    /// <param name="value"></param>
    public bool ContainsKey(object value)
    {
      return m_hashtable.ContainsValue(value);
    }

    /// <summary>
    /// Clear
    /// </summary>
    public void Clear()
    {
      m_hashtable.Clear();
    }

    /// <summary>
    /// Removes the entry with the specified key
    /// </summary>
    /// <param name="key"></param>
    public void Remove(string key)
    {
      if (key == null || key == "")
        throw new System.ArgumentException("Key cannot be null or empty string.", "key");
      m_hashtable.Remove(key);
    }

    /// <summary>
    /// Gets or sets the value for the specified key
    /// </summary>
    /// <param name="key"></param>
    public string[] this[string key]
    {
      get { return (string[])m_hashtable[key]; }
      set { m_hashtable[key] = value; }
    }

    /// <summary>
    /// Gets the count
    /// </summary>
    public int Count
    {
      get { return m_hashtable.Count; }
    }

    /// <summary>
    /// Returns IEnumerator
    /// </summary>
    public IEnumerator GetEnumerator()
    {
      return m_hashtable.GetEnumerator();
    }

    /// <summary>
    /// Keys
    /// </summary>
    public ICollection Keys
    {
      get
      {
        return m_hashtable.Keys;
      }
    }

    /// <summary>
    /// Values
    /// </summary>
    public ICollection Values
    {
      get
      {
        return m_hashtable.Values;
      }
    }
  }
}
