/*
 * Holds Constraint objects in a CollectionBase list and keeps their Key values unique by checking
 * a HashSet that is built lazily from the list. Each add, insert or indexer write first tries to
 * add the key to that set, and the list changes only when the key was new. Removals done through
 * the base list reach the set through OnRemoveComplete, and Clear drops the set so that the next
 * access rebuilds it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace Teltera.AdHoc.Database
{
	[Serializable]
	public class ConstraintCollection : CollectionBase
	{
		/// <summary>
		/// This field is not serialized, so after deserialization it is null and ExistingKeys
		/// rebuilds it from the list.
		/// </summary>
		[NonSerialized] 
		private HashSet<string> existingKeys;
	    private HashSet<string> ExistingKeys
	    {
            get
            {
                if (existingKeys == null)
                    existingKeys = new HashSet<string>(List.Cast<Constraint>().Select(c => c.Key));
                return existingKeys;
            }
	    }

        public Constraint this[int index]
		{
			get { return (Constraint)List[index]; }
			set 
            {
                ExistingKeys.Remove(((Constraint)List[index]).Key);
                if (ExistingKeys.Add(value.Key))
                {
                    List[index] = value;
                }
                else
                {
                    // The old key is removed first, so writing an item back with its own key
                    // succeeds; if the new key belongs to another item, the slot at index is
                    // deleted and the list shrinks by one.
                    List.RemoveAt(index);
                }
            }
		}

		public new IEnumerator<Constraint> GetEnumerator()
		{
			return List.Cast<Constraint>().GetEnumerator();
		}

		public int Add(Constraint value)
		{
            if (ExistingKeys.Add(value.Key))
                return List.Add(value);
            // -1 means the key already exists, and nothing is added.
            return -1;
		}

		public int IndexOf(Constraint value)
		{
			return List.IndexOf(value);
		}

		public void Insert(int index, Constraint value)
		{
            if (ExistingKeys.Add(value.Key))
                List.Insert(index, value);
		}

        internal bool InsertInternal(int index, Constraint value)
        {
            if (ExistingKeys.Add(value.Key))
            {
                List.Insert(index, value);
                return true;
            }
            return false;
        }

		public void Remove(Constraint value)
		{
            if (ExistingKeys.Remove(value.Key))
			    List.Remove(value);
		}

		public bool Contains(Constraint value)
		{
			return List.Contains(value);
		}

		protected override void OnClearComplete()
		{
			existingKeys = null;
		}

		/// <summary>
		/// This runs after any list removal, including the base RemoveAt; the null check avoids
		/// building the set only to remove from it.
		/// </summary>
		protected override void OnRemoveComplete(int index, object value)
		{
			if (existingKeys != null)
				existingKeys.Remove(((Constraint)value).Key);
		}
	}
}
