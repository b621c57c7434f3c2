/*
 * Builds a join plan for a set of data source names. GetJoinedTables asks GetConstrainsList for an
 * ordered list of ConstraintTuples. It then turns the first tuple's primary table into the base
 * table, and each tuple into one joined table with its condition columns and join type.
 * GetConstrainsList tries each data source as a starting point and attaches the others recursively
 * through GetApplicableConstraints. That method looks first at AdvancedConstraints and falls back
 * to the database schema's constraints, honouring the forced left-outer-join settings. Data
 * sources that no path reaches are reported through NoJoinPathException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Exceptions;

namespace Teltera.AdHoc
{
    /// <summary>
    /// Groups every constraint linking one table pair: the first constraint becomes the join
    /// condition and the rest become additional conditions. For example, three constraints give
    /// Leading [0] and Secondary [1], [2]. An empty list leaves both fields null, and callers test
    /// LeadingConstraint for that.
    /// </summary>
    class ConstraintTuple
    { 
        internal Constraint LeadingConstraint;
        internal Constraint[] SecondaryConstraints;

        internal ConstraintTuple(List<Constraint> constraints)
        {
            if (constraints.Count > 0)
            {
                LeadingConstraint = constraints[0];
                SecondaryConstraints = constraints.GetRange(1, constraints.Count-1).ToArray();
            }
        }
    }

    class JoinEngine
    {
        /// <summary>
        /// User-defined constraints, consulted before the schema's own constraints for any table
        /// pair.
        /// </summary>
        public List<Constraint> AdvancedConstraints { get; set; }

        public JoinEngine()
        {
            AdvancedConstraints = new List<Constraint>();
        }

        public JoinEngine(List<Constraint> advancedConstraints)
        {
            AdvancedConstraints = advancedConstraints;
        }

        /// <summary>
        /// Every tuple joins its ForeignColumn table onto its PrimaryColumn table, which is already
        /// in the plan. For tuples (A-&gt;B) and (B-&gt;C), the result is base A, then B joined on
        /// A, then C joined on B. An empty constraint list yields an empty collection.
        /// </summary>
        public JoinedTableCollection GetJoinedTables(string[] datasources)
        {
            JoinedTableCollection resultTables = new JoinedTableCollection();

            resultTables.UseAutoConditions = true;
            var constraintlist = this.GetConstrainsList(datasources);
            
            if (constraintlist.Count > 0)
            {
                var baseTable = new JoinedTable();
                baseTable.TableName = constraintlist[0].LeadingConstraint.PrimaryColumn.Table.FullName;

                resultTables.Add(baseTable);
            }

            foreach (var constraintTuple in constraintlist)
            {
                var jointTable = new JoinedTable();
                jointTable.TableName = constraintTuple.LeadingConstraint.ForeignColumn.Table.FullName;

                jointTable.LeftConditionColumn = constraintTuple.LeadingConstraint.ForeignColumn.FullName;
                jointTable.RightConditionTable = constraintTuple.LeadingConstraint.PrimaryColumn.Table.FullName;
                jointTable.RightConditionColumn =
                    constraintTuple.LeadingConstraint.PrimaryColumn.FullName;

                // Uses LEFT_OUTER when GetApplicableConstraints marked the pair through a forced
                // left-join rule and INNER otherwise. An advanced constraint replaces this with
                // its own AdvancedType.
                jointTable.JoinType = constraintTuple.LeadingConstraint.IsStrictDirection
                    ? JoinType.LEFT_OUTER
                    : JoinType.INNER;

                if(constraintTuple.LeadingConstraint.IsAdvanced)
                {
                    jointTable.IsBasedOnAdvancedConstraint = true;
                    jointTable.JoinType = constraintTuple.LeadingConstraint.AdvancedType;
                }

                // AdditionalConstraints is created only when there are secondary constraints; with
                // none, the loop below adds nothing.
                if (constraintTuple.SecondaryConstraints.Length > 0
                        && jointTable.AdditionalConstraints == null)
                        jointTable.AdditionalConstraints = new List<Constraint>();
                foreach(Constraint c in constraintTuple.SecondaryConstraints)
                    jointTable.AdditionalConstraints.Add(c);

                resultTables.Add(jointTable);
            }

            return resultTables;
        }

        /// <summary>
        /// For each start index i, that source alone counts as used and the recursive search
        /// returns the tuples it could chain. The distinct tables those tuples touch are counted,
        /// and the largest set is kept in bestJoinResult. The loop stops early when there are n-1
        /// tuples, meaning every source was joined. For example, with [A, B, C] and links A-B and
        /// B-C, starting at A gives (A-&gt;B) and (B-&gt;C); 2 equals 3-1, so it breaks.
        /// </summary>
        List<ConstraintTuple> GetConstrainsList(string[] datasources)
        {
            List<ConstraintTuple> constraints = new List<ConstraintTuple>();

            List<Table> bestJoinResult = new List<Table>();

            for (int i = 0; i < datasources.Length; i++)
            {
                List<string> usedDataSources = new List<string>();
                List<string> unusedDataSources = new List<string>((string[])datasources);

                usedDataSources.Add(datasources[i]);
                unusedDataSources.RemoveAt(i);
                constraints = this.GetConstraintsList(new List<ConstraintTuple>(), unusedDataSources, usedDataSources);
                var unusedTables =
                    constraints.SelectMany(ct => new[] {ct.LeadingConstraint.PrimaryColumn.Table, 
                            ct.LeadingConstraint.ForeignColumn.Table})
                        .GroupBy(t => t.FullName).Select(g => g.First());
                if (unusedTables.Count() > bestJoinResult.Count)
                    bestJoinResult = new List<Table>(unusedTables);

                if (constraints.Count == datasources.Length - 1)
                    break;
            }

            // Names are checked case-insensitively against bestJoinResult, and any uncovered names
            // are thrown, joined with a '\a' separator. An empty datasources array skips the loop
            // and returns an empty list.
            var unusedDatasources = datasources.Where(ds =>
                    !bestJoinResult.Any(jt => string.Compare(jt.FullName, ds, StringComparison.OrdinalIgnoreCase) == 0)
                );
            if (unusedDatasources.Count() > 0)
            {
                throw new NoJoinPathException(string.Join('\a'.ToString(), unusedDatasources.ToArray()));
            }

            return constraints;
        }

        /// <summary>
        /// Depth-first search. datasources, the names still to attach, and usedDataSources are
        /// mutated in place and shared across the recursion. For each used source i, each remaining
        /// candidate is removed and tested against it. On a link, the tuple is appended, the
        /// candidate is marked used and the search recurses on the smaller list. With no link, the
        /// candidate is put back at index 0.
        /// </summary>
        private List<ConstraintTuple> GetConstraintsList(List<ConstraintTuple> constraints,
            List<string> datasources, List<string> usedDataSources)
        {
            // Base case: nothing is left to attach.
            if (datasources.Count == 0)
                return constraints;

            for (int i = 0; i < usedDataSources.Count; i ++)
            {
                for (int j = 0; j < datasources.Count; j++ )
                {
                    var foreignDs = datasources[j];
                    datasources.RemoveAt(j);

                    var constraint = GetApplicableConstraints(usedDataSources[i],  foreignDs);

                    if (constraint.LeadingConstraint != null)
                    {
                        constraints.Add(constraint);
                        usedDataSources.Add(foreignDs);
                        constraints = this.GetConstraintsList(constraints, datasources, usedDataSources);
                    }
                    else
                    {
                        datasources.Insert(0, foreignDs);
                    }
                }

                if (datasources.Count == 0)
                    break;
            }

            return constraints;
        }

        /// <summary>
        /// Every constraint in the returned tuple has primaryDs on its PrimaryColumn side and
        /// foreignDs on its ForeignColumn side, so reversed matches are swapped to fit that
        /// orientation.
        /// </summary>
        ConstraintTuple GetApplicableConstraints(string primaryDs, string foreignDs)
        {
            // Set to false when a ForcedLeftOuterJoin rule matches, comparing case-insensitively.
            // A rule matches either on the exact pair (LeftTable = primaryDs, RightTable =
            // foreignDs) or, when RightTable is empty, when LeftTable names either of the two
            // tables.
            bool strictTry = true;

            foreach (ForcedLeftOuterJoin leftJoin in AdHocSettings.LeftOuterJoins)
            {
                if(string.Compare(primaryDs, leftJoin.LeftTable, true) == 0
                        && string.Compare(foreignDs, leftJoin.RightTable, true) == 0)
                {
                    strictTry = false;
                    break;
                }
                if (string.IsNullOrEmpty(leftJoin.RightTable))
                {
                    if (string.Compare(primaryDs, leftJoin.LeftTable, true) == 0
                            || string.Compare(foreignDs, leftJoin.LeftTable, true) == 0)
                    {
                        strictTry = false;
                        break;
                    }
                }
            }

            var constraints = new HashSet<string>();
            var resultConstraints = new List<Constraint>();
            var found = false;

            // Matches in stored direction are copied as they are, and matches in reversed
            // direction are copied with their columns swapped. Reversed LEFT_OUTER and RIGHT_OUTER
            // constraints are skipped but still set found. So a pair linked only by such a
            // constraint returns an empty tuple, and the schema is not consulted. Constraint keys
            // are deduplicated through the HashSet.
            foreach (var constraint in AdvancedConstraints)
            {
                var dsPrimary = constraint.PrimaryColumn.Table.FullName;
                var dsForeign = constraint.ForeignColumn.Table.FullName;

                if (string.Compare(dsPrimary, primaryDs, StringComparison.OrdinalIgnoreCase) == 0
                    && string.Compare(dsForeign, foreignDs, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (constraints.Add(constraint.Key))
                        resultConstraints.Add(new Constraint(constraint.PrimaryColumn, constraint.ForeignColumn)
                            { IsAdvanced = constraint.IsAdvanced, AdvancedType = constraint.AdvancedType });
                    found = true;
                }
                else if (string.Compare(dsPrimary, foreignDs, StringComparison.OrdinalIgnoreCase) == 0
                    && string.Compare(dsForeign, primaryDs, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (constraint.AdvancedType != JoinType.LEFT_OUTER
                            && constraint.AdvancedType != JoinType.RIGHT_OUTER)
                        if(constraints.Add(constraint.Key))
                            resultConstraints.Add(new Constraint(constraint.ForeignColumn, constraint.PrimaryColumn)
                                { IsAdvanced = constraint.IsAdvanced, AdvancedType = constraint.AdvancedType });
                    found = true;
                }
            }

            // The schema is used only when no advanced constraint mentions the pair in either
            // direction. Entries with a null column or table are skipped, and the read lock is
            // held for the whole enumeration.
            if (!found)
            {
                var dbSchema = AdHocContext.Driver.DatabaseSchema;
                using (dbSchema.ReadLockConstraints)
                {
                    foreach (var constraint in dbSchema.Constraints)
                    {
                        if (constraint == null || constraint.ForeignColumn == null
                            || constraint.ForeignColumn.Table == null || constraint.PrimaryColumn == null
                            || constraint.PrimaryColumn.Table == null)
                            continue;

                        var constr = new Constraint(constraint.PrimaryColumn,
                                                    constraint.ForeignColumn);

                        var constr2 = new Constraint(constraint.ForeignColumn,
                                                    constraint.PrimaryColumn);

                        if (string.Compare(constr.PrimaryColumn.Table.FullName, primaryDs, StringComparison.OrdinalIgnoreCase) == 0
                            && string.Compare(constr.ForeignColumn.Table.FullName, foreignDs, StringComparison.OrdinalIgnoreCase) == 0
                            && constraints.Add(constr.Key))
                        {
                            resultConstraints.Add(constr);
                        }
                        else if (strictTry && string.Compare(constr2.PrimaryColumn.Table.FullName, primaryDs, StringComparison.OrdinalIgnoreCase) == 0 &&
                            string.Compare(constr2.ForeignColumn.Table.FullName, foreignDs, StringComparison.OrdinalIgnoreCase) == 0
                            && constraints.Add(constr2.Key))
                        {
                            resultConstraints.Add(constr2);
                        }
                    }
                }
            }
            
            // Marks every returned constraint the same way. For example, a rule with LeftTable
            // Orders and RightTable Customers makes the pair (Orders, Customers) set strictTry
            // false, so IsStrictDirection is true and GetJoinedTables builds a LEFT_OUTER join
            // unless the constraint is advanced.
            foreach (var resultConstraint in resultConstraints)
                resultConstraint.IsStrictDirection = !strictTry;

            return new ConstraintTuple(resultConstraints);
        }
    }
}
