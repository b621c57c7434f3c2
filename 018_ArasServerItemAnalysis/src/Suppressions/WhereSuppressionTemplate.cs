/*
 * Names of the placeholders a where suppression template may use for one parameter or a list of
 * parameters.
 */
namespace Aras.Server.ItemAnalysis.Suppressions
{
  internal class WhereSuppressionTemplate
  {
    public const string ParameterName = "@Parameter";
    public const string ParametersListName = "@ParametersList";
  }
}
