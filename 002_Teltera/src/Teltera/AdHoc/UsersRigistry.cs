/*
 * Tracks users against designer and viewer limits and persists them in two files under the temp
 * directory. Users sit in two lists, one filled by CreateNewUserInfo and one by
 * CreateNewNamedUserInfo, each with its own role counters. Role requests check a limit, flag the
 * UserInfo and save. Everything is gated by active, which is set only for a license key version of
 * 70 or above that is not a trial. An inactive registry returns zero, null or an empty name and
 * changes nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.Serialization;
using System.Web;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Teltera.AdHoc.Toolkits;


namespace Teltera.AdHoc
{
	[Serializable()]
	internal class UsersRigistry
	{
		private bool active;

		private int designerCount;
		private int viewerCount;
		private int namedDesignerCount;
		private int namedViewerCount;
		private int maxDesigners;
		private int maxViewers;
		/// <summary>
		/// Replaced by the deserialized list when a users file is read.
		/// </summary>
		private ArrayList userInfoList = new ArrayList ();
		private ArrayList namedUserInfoList = new ArrayList ();

		internal int MaxDesigners
		{
			get
			{
				if (!active)
					return 0;
				return maxDesigners;
			}
		}
		internal int MaxViewers
		{
			get
			{
				if (!active)
					return 0;
				return maxViewers;
			}
		}
		internal int Count
		{
			get
			{
				if (!active)
					return 0;
				return userInfoList.Count;
			}
		}
		internal int NamedCount
		{
			get
			{
				if (!active)
					return 0;
				return this.namedUserInfoList.Count;
			}
		}

		internal int ViewersCount
		{
			get
			{
				if (!active)
					return 0;

				int viewers1 = 0;
				int viewers2 = 0;
				foreach (UserInfo ui in userInfoList)
				{
					if (ui.isViewer)
						viewers1++;
				}
				foreach (UserInfo ui in namedUserInfoList)
				{
					if (ui.isViewer)
						viewers2++;
				}
				// Each list is counted separately and the larger count is returned, not the sum: 3
				// viewers in userInfoList and 2 named viewers give 3.
				return Math.Max(viewers1,viewers2);
			}
		}

		internal int DesignersCount
		{
			get
			{
				if (!active)
					return 0;

				int designers1 = 0;
				int designers2 = 0;
				foreach (UserInfo ui in userInfoList)
				{
					if (ui.isDesigner)
						designers1++;
				}
				foreach (UserInfo ui in namedUserInfoList)
				{
					if (ui.isDesigner)
						designers2++;
				}
                return Math.Max(designers1, designers2);
			}
		}

		private string UsersFileName
		{
			get
			{
				if (!active)
					return string.Empty;
				string key = AdHocSettings.GetLicenseKey ();

				if(key != null)
				{
					// The path is the temp folder, then CurrentUsersCache, then a hash of the
					// license key, so each key gets its own file. A null key gives an empty name,
					// which loading skips because File.Exists is false.
					return System.IO.Path.Combine(System.IO.Path.Combine (System.IO.Path.GetTempPath (), "CurrentUsersCache"),
						HashingToolkit.GetLiteralHash(key));
				}
				else
				{
					return string.Empty;
				}
			}
		}


		private string NamedUsersFileName
		{
			get
			{
				if (!active)
					return string.Empty;
				string key = AdHocSettings.GetLicenseKey ();

				if(key != null)
				{
					// Same folder and hash as UsersFileName, prefixed with "n_".
					return System.IO.Path.Combine(System.IO.Path.Combine (System.IO.Path.GetTempPath (), "CurrentUsersCache"),
						"n_"+ HashingToolkit.GetLiteralHash(key));
				}
				else
				{
					return string.Empty;
				}
			}
		}
		internal UserInfo GetUserInfo(string key)
		{
			if (!active)
				return null;
			// userInfoList is searched before namedUserInfoList, so a key found in both returns
			// the first list's entry.
			foreach (UserInfo curUserInfo in userInfoList)
			{
				if (curUserInfo != null)
					if (curUserInfo.Key == key)
						return curUserInfo;
			}
			foreach (UserInfo curUserInfo in namedUserInfoList)
			{
				if (curUserInfo != null)
					if (curUserInfo.Key == key)
						return curUserInfo;
			}
			return null;
		}


		internal void RemoveUserInfo(UserInfo userInfo)
		{
			if (!active)
				return;
			// The counters decremented belong to the list where the user was found. A user in
			// neither list changes nothing, but the lists are still saved.
			if(userInfoList.Contains(userInfo))
			{
				userInfoList.Remove(userInfo);
				if(userInfo.isViewer)
					viewerCount--;
				if(userInfo.isDesigner)
					designerCount--;
			}
			else
			{
				if(namedUserInfoList.Contains (userInfo))
				{
				namedUserInfoList.Remove(userInfo);
					if(userInfo.isViewer)
						namedViewerCount--;
					if(userInfo.isDesigner)
						namedDesignerCount--;
				}

			}
			SaveUsersToDisc ();
		}


	
		internal void RequestDesigner(UserInfo userInfo)
		{
			if (!active)
				return;
			if(userInfo.IsDesigner)
				return;
			// The limit check reads designerCount. At or over the limit the request returns
			// without setting the flag or saving.
			if(maxDesigners <= designerCount)
				return;
			userInfo.isDesigner = true;
			// Users with CurrentUserNotSet count in designerCount; all others count in
			// namedDesignerCount.
			if(userInfo.CurrentUserNotSet)
				designerCount++;
				else
				namedDesignerCount++;
			SaveUsersToDisc();
		}


		internal void RequestViewer(UserInfo userInfo)
		{
			if (!active)
				return;
			if(userInfo.IsViewer)
				return;
			if(maxViewers <= viewerCount)
				return;
			userInfo.isViewer = true;
			if (userInfo.CurrentUserNotSet)
				viewerCount++;
			else
				namedViewerCount++;

			SaveUsersToDisc();
		}


		internal void ChangeDesignersLimit(int designersLimit)
		{
			if (!active)
				return;
			maxDesigners = designersLimit;
		}

		internal void ChangeViewersLimit(int viewerslimit)
		{
			if (!active)
				return;
			maxViewers = viewerslimit;
		}
		internal void ChangeLimits(int designersLimit, int viewersLimit)
		{
			if (!active)
				return;
			this.ChangeDesignersLimit (designersLimit);
			this.ChangeViewersLimit (viewersLimit);

		}

		internal UserInfo CreateNewUserInfo()
		{
			if (!active)
				return null;
			string id = null;
			bool setNull = false;

			// The key is the current user name when the license uses that property and a name is
			// set; otherwise it is a new GUID. setNull marks the case where the property is used
			// but no name was set.
			if (License.Current.UseCurrentUserNameProperty)
			{
				if (AdHocContext.CurrentUserName != null)
					id = AdHocContext.CurrentUserName;
				else
					setNull = true;
			}

			if (id == null)
				id = Guid.NewGuid().ToString();
		
			UserInfo userInfo = new UserInfo(this, DateTime.Now, false, false,id);
			userInfo.CurrentUserNotSet = setNull;
			userInfoList.Add(userInfo);
			SaveUsersToDisc();
			return userInfo;
		}

		internal UserInfo CreateNewNamedUserInfo()
		{
			if (!active)
				return null;
			// Named users are keyed by AdHocContext.CurrentUserName with no fallback.
			UserInfo userInfo = new UserInfo(this, DateTime.Now, false, false, AdHocContext.CurrentUserName);
			userInfo.CurrentUserNotSet = false;
			namedUserInfoList.Add(userInfo);
			SaveUsersToDisc();
			return userInfo;
		}

		internal UsersRigistry(int maxDesigners, int maxViewers, float keyVersion, bool isTrial)
		{
			// active stays false for versions below 70.0 or for trial keys, which makes the disk
			// read below do nothing.
			if (keyVersion >= 70.0 && !isTrial)
				active = true;

			this.maxViewers = maxViewers;
			this.maxDesigners = maxDesigners;
			// Only the lists are read back; designerCount and the other counters start at zero in
			// each new registry.
			GetUsersFromDisc();
		}

		internal void GetUsersFromDisc()
		{
			if (!active)
				return;
			this.GetUsersFromDisc (UsersFileName, false);
			this.GetUsersFromDisc (NamedUsersFileName, true);
		}
		private void GetUsersFromDisc(string filename, bool isNamedUsersArray)
		{
			if (!active)
				return;
			if (!File.Exists(filename))
				return;
			try
			{
				Stream stream = File.Open(filename, FileMode.Open);
				BinaryFormatter formatter = new BinaryFormatter();
				formatter.Binder = new UsersFileBinder();
				// Deserialization goes through UsersFileBinder. A bad type or any other error is
				// swallowed and leaves the current list in place.
				ArrayList res = (ArrayList)formatter.Deserialize(stream);
				stream.Close();
				if (res != null)
				{
					if (isNamedUsersArray)
						this.namedUserInfoList = res;
					else
						this.userInfoList = res;
				}

			}
			catch(Exception)
			{
			}
		}

		internal void SaveUsersToDisc()
		{
			if (!active)
				return;
			// Nothing is written while either role count exceeds its limit, for example after the
			// limits were lowered through ChangeLimits.
			if (this.ViewersCount <= this.MaxViewers && this.DesignersCount <= this.MaxDesigners)
			{
				this.SaveUsersToDisc(UsersFileName, userInfoList);
				this.SaveUsersToDisc(NamedUsersFileName, namedUserInfoList);
			}
		}

		private void SaveUsersToDisc(string filename, ArrayList usersList)
		{
			if (!active)
				return;
			try
			{
				// Creates the CurrentUsersCache folder when needed; any IO or serialization error
				// is swallowed.
				if(!Directory.Exists(Path.GetDirectoryName(filename)))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(filename));
				}
				Stream stream = System.IO.File.Open(filename, FileMode.OpenOrCreate);
				BinaryFormatter formatter = new BinaryFormatter();
				stream.Position = 0;
				formatter.Serialize(stream, usersList);
				stream.Close();
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// Resolves each serialized type name and accepts only ArrayList, object[], UserInfo,
		/// UsersRigistry and DateTime. UsersRigistry is admitted because every UserInfo refers back
		/// to its registry. Any other type throws SerializationException, which the loader catches.
		/// </summary>
		private sealed class UsersFileBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				Type type = Type.GetType(typeName + ", " + assemblyName, false);
				if (type == typeof(ArrayList) || type == typeof(object[]) || type == typeof(UserInfo)
					|| type == typeof(UsersRigistry) || type == typeof(DateTime))
					return type;
				throw new SerializationException("Unexpected type in users cache: " + typeName);
			}
		}
	}
}
