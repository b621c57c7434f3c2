/*
 * Keeps name-to-alias pairs in which no two names may share a value. Add, Set and the indexer
 * setter each scan every existing key before passing on to NameDistinctValueCollection, and they
 * throw when a different key already holds the value.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class AliasesCollection : NameDistinctValueCollection
{
    #region Override

    /// <summary>
    /// Override.
    /// </summary>
    public override void Add(string name, string value)
    {
        // Base Add sends an existing name to Set. Set dispatches back to this class's Set, so the
        // scan runs a second time.
        VerifyAliasUniqueness(name, value);
        base.Add(name, value);
    }

    /// <summary>
    /// Override.
    /// </summary>
    public override void Set(string name, string value)
    {
        VerifyAliasUniqueness(name, value);
        base.Set(name, value);
    }

    /// <summary>
    /// Override.
    /// </summary>
    public string this[string name]
    {
        get
        {
            return base[name];
        }
        set
        {
            VerifyAliasUniqueness(name, value);
            base[name] = value;
        }
    }

    /// <summary>
    /// Private. Checks if all aliases are unique.
    /// </summary>
    private void VerifyAliasUniqueness(string key, string value)
    {
        foreach (string itemKey in this.Keys)
        {
            // Value matching is ordinal and case-sensitive. For example, with {x:"a"}, setting y
            // to "a" throws, while setting x to "a" passes because the key is the same.
            if (this[itemKey] == value && itemKey != key)
            {
                throw new Exception("Item with the same value already exists. Each alias can have only one associated item.");
            }
        }
    }
    #endregion

    #region Serialize

    public AliasesCollection(): base()
    {}

    public AliasesCollection(SerializationInfo info, StreamingContext context) : base(info, context)
    {}

    #endregion
}
