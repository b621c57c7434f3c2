/*
 * COM-visible IDispatch view of a license check result: a validity flag, the license text and an
 * integer key.
 */
using System;
using System.Runtime.InteropServices;

namespace Aras.ConversionFramework.Converter.Hoops.Inspector
{
    [ComVisible(true)]
    [Guid("2A90A98E-3866-4AA9-84FF-A1BB988980FA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ISubscriptionStructure
    {
        bool IsValidSubscription { get; }

        string License { get; }

        int Key { get; }
    }
}
