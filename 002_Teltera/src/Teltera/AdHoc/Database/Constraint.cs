/*
 * Links a primary column to a foreign column for joining, with a direction flag, an optional
 * advanced join type and an operator that defaults to AND.
 */
using System;

namespace Teltera.AdHoc.Database
{
	[Serializable]
	public class Constraint
	{
		private readonly Column primaryColumn;
		private readonly Column foreignColumn;

		public Column PrimaryColumn
		{
			get { return primaryColumn; }
		}
		public Column ForeignColumn
		{
			get { return foreignColumn; }
		}

		/// <summary>
		/// The bell character separates the two full names, giving one string key that
		/// ConstraintCollection uses to spot duplicates.
		/// </summary>
		internal static string GetConstraintKey(string primaryColumnFullName, string foreignColumnFullName)
		{
			return String.Format("{0}{1}{2}", primaryColumnFullName, '\a', foreignColumnFullName);
		}
		internal string Key
		{
			get
            {
                return GetConstraintKey(PrimaryColumn.FullName, ForeignColumn.FullName);
            }
		}

        public bool IsStrictDirection { get; set; }
        
        internal bool IsAdvanced { get; set; }

        internal JoinType AdvancedType { get; set; }

        public ConditionOperator Operator { get; set; }

		/// <summary>
		/// Marks both passed columns as indexed, which changes the caller's Column objects.
		/// </summary>
		public Constraint(Column primaryColumn, Column foreignColumn)
		{
			this.primaryColumn = primaryColumn;
			this.primaryColumn.Indexed = true;

		    this.foreignColumn = foreignColumn;
		    this.foreignColumn.Indexed = true;

            IsAdvanced = false;
            this.Operator = ConditionOperator.AND;
		}
	}
}
