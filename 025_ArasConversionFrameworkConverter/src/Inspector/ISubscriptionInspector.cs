/*
 * COM-visible IDispatch interface under which the inspector is handed to the native RunConversion
 * call, exposing its single license validation method.
 */
using System;
using System.Runtime.InteropServices;

namespace Aras.ConversionFramework.Converter.Hoops.Inspector
{
    [ComVisible(true)]
    [Guid("7A597753-EAE8-469A-BF52-EF704804AE32")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ISubscriptionInspector
    {
        ISubscriptionStructure ValidateSubscription();
    }
}
