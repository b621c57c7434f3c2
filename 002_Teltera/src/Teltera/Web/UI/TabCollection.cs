/*
 * A typed tab list for one TabStrip whose CollectionBase hooks keep each tab's back-reference in
 * step. Inserted or assigned tabs get the owning strip, and removed, replaced or cleared tabs get
 * null. OnValidate rejects anything that is not a Tab before it enters the list.
 */
using System;
using System.Collections;
using Teltera.AdHoc;

namespace Teltera.Web.UI
{
	/// <summary>
	/// An collection of tabs.
	/// </summary>
	public sealed class TabCollection : CollectionBase
	{
		private TabStrip tabStrip;

		public Tab this[int index]
		{
			get { return (Tab)List[index]; }
			set { List[index] = value; }
		}

		public int Add(Tab value)
		{
			return List.Add(value);
		}

		public int IndexOf(Tab value)
		{
			return List.IndexOf(value);
		}

		public void Insert(int index, Tab value)
		{
			List.Insert(index, value);
		}

		public void Remove(Tab value)
		{
			List.Remove(value);
		}

		public bool Contains(Tab value)
		{
			// If value is not in the CollectionBase, Contains returns false.
			return List.Contains(value);
		}

		protected override void OnInsertComplete(int index, object value)
		{
			((Tab)value).SetTabStrip(tabStrip);
		}

		protected override void OnSetComplete(int index, object oldValue,
			object newValue)
		{
			((Tab)oldValue).SetTabStrip(null);
			((Tab)newValue).SetTabStrip(tabStrip);
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			((Tab)value).SetTabStrip(null);
		}

		/// <summary>
		/// Runs before the list is emptied, so every tab can still be reached and detached.
		/// </summary>
		protected override void OnClear()
		{
			foreach (object o in List)
				((Tab)o).SetTabStrip(null);
		}

		protected override void OnValidate(Object value)
		{
			if (!typeof(Tab).IsAssignableFrom(value.GetType()))
				throw new ArgumentException(ManagedResources.Instance["valueMustBeOfTypeTab"], "value");
		}

		/// <summary>
		/// Internal and requires a strip, so each collection is bound to the TabStrip that creates
		/// it.
		/// </summary>
		internal TabCollection(TabStrip menu)
		{
			if (menu == null) throw new ArgumentNullException("menu");
			tabStrip = menu;
		}
	}
}
