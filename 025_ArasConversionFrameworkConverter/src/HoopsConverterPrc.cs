/*
 * The same converter bound to a separate configuration section, set in the constructor so every
 * later Configuration lookup reads it.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Aras.ConversionFramework.Converter.Hoops
{
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Prc")]
    public class HoopsConverterPrc : HoopsConverter
    {
        public HoopsConverterPrc()
        {
            SetConverterSectionName("ConverterSettings/RendaRelPrc");
        }
    }
}
