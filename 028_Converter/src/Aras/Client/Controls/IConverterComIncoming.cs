/*
 * Declares the COM IDispatch interface, with a fixed GUID, through which clients convert criteria
 * in advanced or simple form to AML and back.
 */
using System;
using System.Runtime.InteropServices;

using Converter.AdvancedMode;
using Converter.AmlMode;

namespace Aras.Client.Controls
{
    [Guid("294C8722-EC7E-4fb5-81A0-1706EF5753B6")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface IConverterComIncoming
    {
        string AdvancedToAml(string criteria, string operation, string nodeName);
        string AmlToAdvanced(string data);
        string SimpleToAml(string criteria, string nodeName);
        string AmlToSimple(string data);
    }
}
