/*
 * Serializable per-user entry kept by UsersRigistry, holding a key, designer and viewer flags, the
 * last request time and a back reference to the owning registry. The registry sets the role flags
 * directly through the internal fields. It also persists whole lists of these objects with
 * BinaryFormatter, so every field here ends up in the users cache files.
 */
using System;
using System.Web;
using System.Runtime.Serialization.Formatters.Binary;

namespace Teltera.AdHoc
{
	[Serializable()]
	internal class UserInfo
	{
        private string key;
        /// <summary>
        /// Internal rather than private so UsersRigistry can grant a role by assigning the field.
        /// </summary>
        internal bool isDesigner;
        internal bool isViewer;
        private DateTime lastRequestTime;
        private UsersRigistry registry;
        private bool designerRequested;
        private bool viewerRequested;
        /// <summary>
        /// Set by UsersRigistry.CreateNewUserInfo: it is true when the license uses the current
        /// user name but none was available and a GUID key was used instead. It decides which
        /// counter RequestDesigner and RequestViewer increment.
        /// </summary>
        private bool currentUserNotSet;
        /// <summary>
        /// If this flag == true this user was registered as one using the CurrentUserName property
        /// </summary>
        public bool CurrentUserNotSet
        {
            get { return currentUserNotSet; }
            set { currentUserNotSet = value; }
        }

        public bool ViewerRequested
        {
            get { return viewerRequested; }
            set { viewerRequested = value; }
        }
        public bool DesignerRequested
        {
            get { return designerRequested; }
            set { designerRequested = value; }
        }


        internal string Key
        {
            get { return key; }
        }
        internal bool IsViewer
        {
            get { return isViewer; }
        }
        internal bool IsDesigner
        {
            get { return isDesigner; }
        }
        internal DateTime LastRequestTime
        {
            get { return lastRequestTime; }
        }
        internal UsersRigistry Registry
        {
            get { return registry; }
        }

		internal void UpdateRequestTime()
		{
			// Uses local time through DateTime.Now.
			lastRequestTime = DateTime.Now;
		}
        internal UserInfo(UsersRigistry registry, DateTime requestTime, bool isDesigner, bool isViewer, string key)
        {
            this.key = key;
            this.isDesigner = isDesigner;
            this.isViewer = isViewer;
            this.lastRequestTime = requestTime;
            this.registry = registry;
        }
	}
}
