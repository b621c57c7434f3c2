/*
 * Stores charts by string key on top of NameObjectCollectionBase, and also holds one extra Chart
 * in its own field, apart from the keyed entries. Serialization is custom. GetObjectData writes
 * the base data and then adds that chart under the name "Chart". The protected constructor
 * restores the base data and scans the entries for the same name. Both sides must use the same
 * name.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.Serialization;

namespace Teltera.AdHoc
{
	/// <summary>
	/// A collection of charts
	/// </summary>
	[Serializable]
	public class ChartCollection : NameObjectCollectionBase
    {
		private Chart chart;

		public Chart Chart
		{
			get
			{
				return chart;
			}

			set
			{
				chart = value;
			}
		}

		public ChartCollection()
        {
        }

        protected ChartCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            foreach (SerializationEntry entry in info)
            {
                // If no entry has this name, the chart field stays null.
                if (entry.Name == "Chart")
                    chart = (Chart) entry.Value;
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // This name must match the one the serialization constructor looks for, or the extra
            // chart is lost on deserialization.
            info.AddValue("Chart", chart);
        }

        public Chart this[string key]
        {
            get 
			{
				return (Chart) BaseGet(key); 
			}
            set 
			{
				// BaseSet replaces the value of the first entry with this key, or adds a new entry
				// if the key is absent.
				BaseSet(key, value); 
			}
        }

        public string[] AllKeys
        {
            get
            {
                return BaseGetAllKeys();
            }
        }

        public Array AllValues
        {
            get
            {
                return BaseGetAllValues();
            }
        }

        public bool HasKeys
        {
            get
            {
                return BaseHasKeys();
            }
        }

        public void Add(string key, Chart value)
        {
            // BaseAdd does not reject a duplicate key, and the indexer then returns only the first
            // match.
            BaseAdd(key, value);
        }

        public void Remove(string key)
        {
            BaseRemove(key);
        }

        public void Remove(int index)
        {
            BaseRemoveAt(index);
        }

        public void Clear()
        {
            BaseClear();
        }

		/// <summary>
		/// Changes the chart.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		/// <param name="createIfNotExists">if set to <c>true</c> [create if not exists].</param>
		public void Change(string key, Chart value, bool createIfNotExists)
		{
			// When createIfNotExists is false, an unknown key is ignored and nothing is added.
			if (AllKeys.Cast<string>().Contains(key) || createIfNotExists)
				BaseSet(key, value);
		}
	}
}
