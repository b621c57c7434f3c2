/*
 * Integer-property SQL builder for CountProperty, whose value is not a table column.
 * GetPropertyName forwards every argument to CountProperty.GetPropertyName, so the column becomes
 * the parenthesised COUNT subquery and its parameters are added to dbCmdParams.
 */
namespace Aras.QueryBuilder.GetItemProxy
{
    using Server.Core;

    internal class CountPropertyInfoSqlQueryBuilder : IntegerPropertyInfoSqlQueryBuilder
    {
        private readonly CountProperty _countProperty;

        internal CountPropertyInfoSqlQueryBuilder(CountProperty countProperty)
            : base(countProperty)
        {
            this._countProperty = countProperty;
        }

        internal override string GetPropertyName(
            IInnovatorDatabase innovatorDatabase,
            string tableName,
            string condition,
            string languageCode,
            InnovatorDBCommandParameterCollection dbCmdParams)
        {
            return this._countProperty.GetPropertyName(
                innovatorDatabase,
                tableName,
                condition,
                languageCode,
                dbCmdParams);
        }
    }
}
