/*
 * Contract for choosing an operation converter from an Operation value.
 */
using Aras.Client.Controls;

namespace Converter.AdvancedMode
{
    internal interface IOperationConverterFactory
    {
        IOperationConverter CreateOperationConverter(Operation operation);
    }
}
