using System;
using System.Collections;
using System.Collections.Specialized;

namespace Teltera.AdHoc
{
	/// <summary>
	/// Represents a class that can sort the script downloading.
	/// </summary>
	public class ScriptSorter
	{
		/// <summary>
		/// A hash table of download items.
		/// </summary>
		private Hashtable items = new Hashtable();

		/// <summary>
		/// Registers a script inside the sorter.
		/// </summary>
		/// <param name="scriptUrl">The script URL.</param>
		/// <param name="name">The script name.</param>
		/// <param name="requiredScriptNames">An array of required script names.</param>
		public void RegisterScript(string scriptUrl, string name, params string[] requiredScriptNames) 
		{
			// null verification.
			if (name == null) 
			{
				throw new ArgumentNullException("name");
			}

			// if name is in the list of required script names, throw exception
			if (requiredScriptNames != null) 
			{
				foreach (string requiredScriptName in requiredScriptNames) 
				{
					if (name == requiredScriptName) 
					{
						throw new InvalidOperationException(
							"Script '" + name + "' requires itself.");
					}
				}
			}
			
			// already registered
			if (items.Contains(name)) 
			{
				return;
			}
			
			items.Add(name, new ScriptDownloadItem(scriptUrl, name, requiredScriptNames));
		}

		/// <summary>
		/// Gets a single download item via its name.
		/// </summary>
		/// <param name="name">The name of the script.</param>
		/// <returns>The found download item.</returns>
		private ScriptDownloadItem GetItem(string name)
		{
			return (ScriptDownloadItem)items[name];
		}
	
		/// <summary>
		/// Builds the child tree.
		/// </summary>
		/// <param name="item">The item to build from.</param>
		public void BuildChildTree(ScriptDownloadItem item) 
		{
			System.Console.WriteLine(item.ScriptName);
			// go through all require by entries
			foreach (ScriptDownloadItem requiredByItem in item.RequiredByItems) 
			{
				// if it is processed, that means all child items are
				// correct, so we can safely leave this method.
				if (item.Processed) 
				{
					return;
				}

				// if the item is already confirmed to be a child of this
				// item, skip it
				if (requiredByItem.IsChildOf(item)) 
				{
					continue;
				}

				// check parent
				if (requiredByItem.Parent == null) 
				{
					requiredByItem.Parent = item;
				} 
				else 
				{
					// already has a parent: move the nearest child of the common parent under this item
					ScriptDownloadItem commonParent = item.GetCommonParentWith(requiredByItem);
					requiredByItem.GetNearestChildOf(commonParent).Parent = item;
				}

				BuildChildTree(requiredByItem);
			}

			item.Processed = true;
		}

		/// <summary>
		/// Gets the download order.
		/// </summary>
		/// <returns>A download order in array format.</returns>
		public ScriptDownloadItem[] GetDownloadOrder() 
		{
			/** build child tree process **/

			// build required by list
			foreach (ScriptDownloadItem item in items.Values) 
			{
				foreach (string requiredScriptName in item.RequiredScripts) 
				{
					GetItem(requiredScriptName).RequiredByItems.Add(
						item);
				}
			}

			// build child tree use required by list
			foreach (ScriptDownloadItem item in items.Values) 
			{
				// if this item does not processed,
				// use this item as parent item to build child item
				if (!item.Processed) 
				{
					BuildChildTree(item);
				}
			}

			// root item
			var rootItems = new ArrayList();

			foreach (ScriptDownloadItem item in items.Values) 
			{
				if (item.Parent == null) 
				{
					rootItems.Add(item);
				}
			}

			/** final sort result **/
			// total-order traversal
			var toSort = new Queue();
			foreach (ScriptDownloadItem item in rootItems) 
			{
				toSort.Enqueue(item);
			}

			var result = new ScriptDownloadItem[items.Count];
			int index = 0;
		
			while (toSort.Count != 0) 
			{
				var pop = (ScriptDownloadItem)toSort.Dequeue();

				foreach (ScriptDownloadItem item in pop.ChildItems) 
				{
					toSort.Enqueue(item);
				}

				result[index++] = pop;
			}

			return result;
		}

		/// <summary>
		/// Represents an object that carries all properties
		/// of a script downloading.
		/// </summary>
		public class ScriptDownloadItem 
		{
			/// <summary>
			/// The script URL.
			/// </summary>
			private string url;

			/// <summary>
			/// The referencing script name.
			/// </summary>
			private string scriptName;

			/// <summary>
			/// A collection of script names that is required by this script.
			/// </summary>
			private StringCollection requiredScripts;

			/// <summary>
			/// The parent item.
			/// </summary>
			private ScriptDownloadItem parent;

			/// <summary>
			/// Indicates wheter this script is being processed.
			/// </summary>
			private bool processed;

			/// <summary>
			/// A collection items that requires this item.
			/// </summary>
			private ArrayList requiredByItems = new ArrayList();

			/// <summary>
			/// A collection of the child items of this item.
			/// </summary>
			private ArrayList childItems = new ArrayList();

			/// <summary>
			/// Gets wheter this item is processed.
			/// </summary>
			internal bool Processed 
			{
				get { return processed; }
				set { processed = value; }
			}

			internal ScriptDownloadItem Root 
			{
				get 
				{
					if (Parent == null) 
					{
						return this;
					}

					return Parent.Root;
				}
			}

			/// <summary>
			/// Gets the depth of the item.
			/// </summary>
			internal int Depth 
			{
				get 
				{
					if (Parent == null) 
					{
						return 0;
					}

					return Parent.Depth + 1;
				}
			}

			/// <summary>
			/// Gets or sets the parent item.
			/// </summary>
			internal ScriptDownloadItem Parent 
			{
				get 
				{
					return parent;
				}
				set 
				{
					if (parent == value) 
					{
						return;
					}

					if (parent != null) 
					{
						parent.ChildItems.Remove(this);
					}

					parent = value;

					if (parent != null) 
					{
						parent.ChildItems.Add(this);
					}
				}
			}

			/// <summary>
			/// Gets the child item collection.
			/// </summary>
			internal ArrayList ChildItems 
			{
				get { return childItems; }
			}

			/// <summary>
			/// Gets the required script names collection.
			/// </summary>
			internal StringCollection RequiredScripts 
			{
				get { return requiredScripts; }
			}
	
			/// <summary>
			/// Gets the required by item collection.
			/// </summary>
			internal ArrayList RequiredByItems
			{
				get { return requiredByItems; }
			}

			/// <summary>
			/// Gets the name of this script.
			/// </summary>
			public string ScriptName 
			{
				get { return scriptName; }
			}

			/// <summary>
			/// Gets the script downloading URL.
			/// </summary>
			public string Url 
			{
				get { return url; }
			}

			/// <summary>
			/// Initializes a new instance of the ScriptDownloadItem class.
			/// </summary>
			/// <param name="url">The script URL.</param>
			/// <param name="scriptName">The script name.</param>
			/// <param name="requiredScriptNames">The required script collection.</param>
			internal ScriptDownloadItem(string url, string scriptName, string[] requiredScriptNames)
			{
				this.url = url;
				this.scriptName = scriptName;
				requiredScripts = new StringCollection();

				if (requiredScriptNames != null) 
				{
					requiredScripts.AddRange(requiredScriptNames);
				}
			}

			/// <summary>
			/// Gets the first child item that matches parent item.
			/// </summary>
			/// <param name="item">The parent item to look for.</param>
			internal ScriptDownloadItem GetNearestChildOf(ScriptDownloadItem item) 
			{
				ScriptDownloadItem result = this;

				while (result.Parent != null)
				{
					if (result.Parent == item) 
					{
						break;
					}

					result = result.Parent;
				}

				return result;
			}

			/// <summary>
			/// Gets the common parent between this item and
			/// some other item.
			/// </summary>
			/// <param name="item">The item to get parent with.</param>
			internal ScriptDownloadItem GetCommonParentWith(ScriptDownloadItem item) 
			{
				ScriptDownloadItem result = item;

				while (result != null) 
				{
					if (IsChildOf(result)) 
					{
						break;
					}
					result = result.Parent;
				}

				return result;
			}

			/// <summary>
			/// Checks wheter this item is named child of some 
			/// specific item.
			/// </summary>
			/// <param name="item">The item to check from.</param>
			internal bool IsChildOf(ScriptDownloadItem item) 
			{
				if (this == item) 
				{
					return false;
				}

				if (Parent == item) 
				{
					return true;
				}
				if (Parent == null) 
				{
					return false;
				}
				return Parent.IsChildOf(item);
			}

			/// <summary>
			/// Resets this object.
			/// </summary>
			public void Reset() 
			{
				requiredByItems.Clear();
				Parent = null;
				Processed = false;
			}

			/// <summary>
			/// Retrieves the string of this object.
			/// </summary>
			public override string ToString()
			{
				return scriptName;
			}
		}
	}
}
