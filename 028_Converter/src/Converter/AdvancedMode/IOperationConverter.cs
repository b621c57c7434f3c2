/*
 * Contract for converters that take their arguments as a loose array and return AML text.
 */
namespace Converter.AdvancedMode
{
    internal interface IOperationConverter
    {
        string ToAml(params object[] parameters);
    }
}
