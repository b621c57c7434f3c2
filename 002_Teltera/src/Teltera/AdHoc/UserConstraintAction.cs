/*
 * Serializable record that stores the left and right constraint strings and the RemovalAction flag
 * exactly as passed to its constructor.
 */
using System;
using System.Web;
using System.Runtime.Serialization.Formatters.Binary;

namespace Teltera.AdHoc
{
	[Serializable()]
	internal class UserConstraintAction
	{
		internal string LeftConstraint;
		internal string RightConstraint;
		internal bool RemovalAction;
		internal UserConstraintAction(string leftConstraint,string rightConstraint, bool removalAction)
		{
			this.LeftConstraint = leftConstraint;
			this.RightConstraint = rightConstraint;
			this.RemovalAction = removalAction;
		}
	}
}
