/*
 * Matches a parsed SQL query against a parsed template token by token, skipping whitespace and
 * comments on both sides. Ordinary template tokens must equal the query's next token in both type
 * and exact text. A template variable named @Parameter consumes one literal from the query, and
 * @ParametersList consumes a comma-separated run of literals. Variables with any other name are
 * compared like ordinary tokens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Aras.Server.ItemAnalysis.Suppressions
{
    /// <summary>
    /// Allows to check that supplied sql query suites suppression sql template. 
    /// <see cref="IsQuerySuitableForPattern"/>
    /// </summary>
    internal sealed class IgnoreParametersSqlFragmentEqualityComparer
    {
        /// <summary>
        /// The Where is deferred, so the filter is re-run each time IsQuerySuitableForPattern
        /// iterates the pattern.
        /// </summary>
        private readonly IEnumerable<TSqlParserToken> _normalizedPatternTokens;

        public IgnoreParametersSqlFragmentEqualityComparer(TSqlFragment pattern)
        {
            _normalizedPatternTokens = pattern.ScriptTokenStream.Where(t => !HasCommentOrWhitespaceTokenType(t));
        }

        /// <summary>
        /// Determines whether query matches the pattern.
        /// </summary>
        /// <param name="query">Sql query</param>
        /// <returns>True, if query matches pattern</returns>
        public bool IsQuerySuitableForPattern(TSqlFragment query)
        {
            // A queue lets the parameter handlers consume a varying number of query tokens, with
            // the main loop resuming at the first token they leave.
            var queryTokens = new Queue<TSqlParserToken>(query.ScriptTokenStream.Where(t => !HasCommentOrWhitespaceTokenType(t)));
            foreach (TSqlParserToken patternToken in _normalizedPatternTokens)
            {
                if (IsSingleOrMultipleValueParameter(patternToken))
                {
                    if (!CheckValueIsSuitableForParameter(patternToken, queryTokens))
                        return false;
                }
                else
                {
                    TSqlParserToken queryToken = queryTokens.Dequeue();
                    if (!CheckQueryTokenIsSuitableForPatternToken(patternToken, queryToken))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Both type and text must match, and the ordinal comparison means select and SELECT are
        /// different tokens.
        /// </summary>
        private static bool CheckQueryTokenIsSuitableForPatternToken(TSqlParserToken patternToken, TSqlParserToken queryToken)
        {
            return patternToken.TokenType == queryToken.TokenType
                && string.Equals(patternToken.Text, queryToken.Text, StringComparison.Ordinal);
        }

        private static bool CheckValueIsSuitableForParameter(TSqlParserToken parameterToken, Queue<TSqlParserToken> query)
        {
            return IsVariableSingleValueParameter(parameterToken)
                ? DoesValueSuiteForSingleValueParameter(query)
                : DoesValueSuiteForMultipleValueParameter(query);
        }

        private static bool HasVariableType(TSqlParserToken token)
        {
            return token.TokenType == TSqlTokenType.Variable;
        }

        private static bool HasCommentOrWhitespaceTokenType(TSqlParserToken token)
        {
            return token.TokenType == TSqlTokenType.MultilineComment
                || token.TokenType == TSqlTokenType.SingleLineComment
                || token.TokenType == TSqlTokenType.WhiteSpace;
        }

        /// <summary>
        /// Literal kinds a parameter accepts: ASCII and Unicode strings, integers, numerics and
        /// NULL; an identifier or a variable in that position fails.
        /// </summary>
        private static bool HasConstantType(TSqlParserToken token)
        {
            return token.TokenType == TSqlTokenType.AsciiStringLiteral
                || token.TokenType == TSqlTokenType.UnicodeStringLiteral
                || token.TokenType == TSqlTokenType.Integer
                || token.TokenType == TSqlTokenType.Numeric
                || token.TokenType == TSqlTokenType.Null;
        }

        private static bool IsVariableSingleValueParameter(TSqlParserToken token)
        {
            return token.Text.Equals("@Parameter", StringComparison.Ordinal);
        }

        private static bool IsVariableMultipleValuesParameter(TSqlParserToken token)
        {
            return token.Text.Equals("@ParametersList", StringComparison.Ordinal);
        }

        private static bool IsSingleOrMultipleValueParameter(TSqlParserToken token)
        {
            return HasVariableType(token)
                && (IsVariableSingleValueParameter(token) || IsVariableMultipleValuesParameter(token));
        }

        /// <summary>
        /// Consumes exactly one query token, whether or not it is a literal.
        /// </summary>
        private static bool DoesValueSuiteForSingleValueParameter(Queue<TSqlParserToken> query)
        {
            return HasConstantType(query.Dequeue());
        }

        /// <summary>
        /// Example: for query tokens 1 , 2 , 3 ) it takes 1, then comma, 2, comma, 3, then peeks )
        /// while expecting a comma and stops, leaving ) for the template; result true. For 1 , )
        /// the token after the comma is not a literal, so the result is false.
        /// </summary>
        private static bool DoesValueSuiteForMultipleValueParameter(Queue<TSqlParserToken> query)
        {
            TSqlParserToken token = query.Dequeue();
            if (!HasConstantType(token))
                return false;

            bool expectConstantType = true;
            while (query.Count > 0)
            {
                token = query.Peek();
                if (expectConstantType)
                {
                    if (token.TokenType != TSqlTokenType.Comma)
                        break;

                    expectConstantType = false;
                }
                else
                {
                    if (!HasConstantType(token))
                        return false;

                    expectConstantType = true;
                }

                query.Dequeue();
            }

            // True only when the list ended on a literal; if the tokens run out right after a
            // comma this is false.
            return expectConstantType;
        }
    }
}
