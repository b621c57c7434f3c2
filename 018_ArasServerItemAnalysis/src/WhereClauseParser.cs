/*
 * Parses a bare SQL condition by placing it after a fixed SELECT prefix and running the T-SQL 100
 * parser, then takes the WHERE clause out of the resulting syntax tree. Static helpers walk a
 * fragment for column references and split their multipart names into column and table parts.
 * GetColumnNamesFromWhereClause combines these to list each distinct column name the condition
 * mentions, and on a parse failure it either throws or returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Aras.Server.ItemAnalysis.Analyzers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Aras.Server.ItemAnalysis
{
    internal class WhereClauseParser
    {
        private const string SqlCommandPrefix = "SELECT * FROM [USER] WHERE ";
        protected readonly TSqlParser Parser;

        internal WhereClauseParser()
        {
            // The true argument turns on quoted identifiers, so double-quoted names are read as
            // identifiers rather than strings.
            Parser = new TSql100Parser(true);
        }

        internal WhereClause ParseWhereClause(string whereClauseSql, out IList<ParseError> errors)
        {
            TSqlFragment result;
            // The condition is parsed inside a full statement, so error positions also count the
            // prefix.
            using (var input = new StringReader(SqlCommandPrefix + whereClauseSql))
            {
                result = Parser.Parse(input, out errors);
                if (errors.Any())
                {
                    // Returns null on any error; errors stays filled for the caller to check.
                    return null;
                }
            }

            // Casts hold because the prefix fixes the statement shape; a clause that adds
            // statements or set operations still parses and only the first query is read.
            QueryExpression query = ((SelectStatement) ((TSqlScript) result).Batches[0].Statements[0]).QueryExpression;
            // Each step takes the left operand, so nested set operations are followed down to the
            // leftmost plain query.
            while (query is BinaryQueryExpression)
            {
                query = ((BinaryQueryExpression) query).FirstQueryExpression;
            }

            return ((QuerySpecification) query).WhereClause;
        }

        internal static ICollection<ColumnReferenceExpression> FindColumnReferences(TSqlFragment fragment)
        {
            var visitor = new ColumnReferenceVisitor();
            fragment.Accept(visitor);
            return visitor.ColumnReferences;
        }

        internal static string ExtractColumnName(ColumnReferenceExpression columnReference)
        {
            // Last part of the name: for dbo.t.col this is col.
            return columnReference.MultiPartIdentifier.Identifiers.Last().Value;
        }

        internal static string ExtractTableName(ColumnReferenceExpression columnReference)
        {
            IList<Identifier> identifiers = columnReference.MultiPartIdentifier.Identifiers;
            // An unqualified name has no table part and yields an empty string.
            if (identifiers.Count <= 1)
            {
                return string.Empty;
            }

            // Second-to-last part: for dbo.t.col this is t, not the schema.
            return identifiers[identifiers.Count - 2].Value;
        }

        internal IEnumerable<string> GetColumnNamesFromWhereClause(string whereClause, bool doThrowException)
        {
            var result = new List<string>();
            IList<ParseError> errors;
            // clause is null whenever errors is non-empty, so it is used only after that check.
            WhereClause clause = ParseWhereClause(whereClause, out errors);
            if (errors.Any())
            {
                if (doThrowException)
                    throw new InvalidOperationException(ComposeParseErrorMessage(errors));
                return result;
            }

            ICollection<ColumnReferenceExpression> columnReferenceExpressions = FindColumnReferences(clause);
            foreach (ColumnReferenceExpression reference in columnReferenceExpressions)
            {
                string columnName = ExtractColumnName(reference);

                // Case-sensitive match, so Name and NAME are both kept.
                if (result.Contains(columnName))
                    continue;

                result.Add(columnName);
            }

            return result;
        }

        internal static string ComposeParseErrorMessage(IList<ParseError> errors)
        {
            // Joins every parser message with CRLF after a fixed heading.
            return string.Format(CultureInfo.InvariantCulture, "Parse error occurred during analyze where attribute:\r\n {0}", string.Join("\r\n", errors.Select(e => e.Message)));
        }
    }
}
