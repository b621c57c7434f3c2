namespace Teltera.AdHoc
{
	using System.Collections.Generic;

	/// <summary>
	/// A fixed join condition between two tables; when a join's condition columns are not set,
	/// a hint for the pair gives the ON clause.
	/// </summary>
	public class JoinHint
	{
		public string LeftTable;
		public string RightTable;
		public string ConditionSql;

		public JoinHint(string leftTable, string rightTable, string conditionSql)
		{
			LeftTable = leftTable;
			RightTable = rightTable;
			ConditionSql = conditionSql;
		}
	}

	/// <summary>
	/// The join hints of AdHocSettings.JoinHints.
	/// </summary>
	public class JoinHintCollection : List<JoinHint>
	{
		public void Add(string leftTable, string rightTable, string conditionSql)
		{
			Add(new JoinHint(leftTable, rightTable, conditionSql));
		}
	}
}
