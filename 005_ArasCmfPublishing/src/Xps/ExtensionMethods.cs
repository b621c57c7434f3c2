/*
 * Makes copies of WPF elements and converts a CmfStyle to the model Style. Clone takes one of two
 * routes. A TextBlock is rebuilt by assigning a fixed set of its properties to a new TextBlock.
 * Any other element is written to XAML in memory and read back as a new object. Null input gives
 * null on both routes.
 */
using System.Windows;
using System.Windows.Controls;
using Aras.Cmf.Publishing.Core;
using Aras.Cmf.Publishing.Xps.Model.GlobalModel;
using System.IO;
using System.Windows.Markup;

namespace Aras.Cmf.Publishing.Xps
{
    internal static class ExtensionMethods
    {
        /// <summary>
        /// Extension that returns the copy typed as the caller's T. Text blocks keep only the
        /// properties listed in CloneTextBlock, while every other element type goes through the
        /// XAML round trip.
        /// </summary>
        internal static T Clone<T>(this T original)
            where T : UIElement
        {
            if (original == null)
                return null;
            TextBlock textBlock;
            if ((textBlock = original as TextBlock) != null)
                return (T)CloneTextBlock(textBlock);
            return XamlClone(original);
        }

        /// <summary>
        /// Sets only the listed properties on the new TextBlock, and anything not listed stays at
        /// its default. Values are assigned directly rather than cloned, so reference values such
        /// as Style, Resources and brushes are the same objects the original holds.
        /// </summary>
        private static UIElement CloneTextBlock(TextBlock textBlock)
        {
            return new TextBlock()
            {
                FlowDirection = textBlock.FlowDirection,
                FontStyle = textBlock.FontStyle,
                Style = textBlock.Style,

                Background = textBlock.Background,
                BaselineOffset = textBlock.BaselineOffset,
                CacheMode = textBlock.CacheMode,
                Clip = textBlock.Clip,
                ClipToBounds = textBlock.ClipToBounds,
                Cursor = textBlock.Cursor,
                Effect = textBlock.Effect,
                FontFamily = textBlock.FontFamily,
                FontSize = textBlock.FontSize,
                FontStretch = textBlock.FontStretch,
                FontWeight = textBlock.FontWeight,
                Foreground = textBlock.Foreground,
                Height = textBlock.Height,
                HorizontalAlignment = textBlock.HorizontalAlignment,
                IsHyphenationEnabled = textBlock.IsHyphenationEnabled,
                Language = textBlock.Language,
                LayoutTransform = textBlock.LayoutTransform,
                LineHeight = textBlock.LineHeight,
                LineStackingStrategy = textBlock.LineStackingStrategy,
                Margin = textBlock.Margin,
                MaxHeight = textBlock.MaxHeight,
                MaxWidth = textBlock.MaxWidth,
                MinHeight = textBlock.MinHeight,
                MinWidth = textBlock.MinWidth,
                Opacity = textBlock.Opacity,
                OpacityMask = textBlock.OpacityMask,
                OverridesDefaultStyle = textBlock.OverridesDefaultStyle,
                Padding = textBlock.Padding,
                RenderTransform = textBlock.RenderTransform,
                RenderTransformOrigin = textBlock.RenderTransformOrigin,
                Resources = textBlock.Resources,
                Text = textBlock.Text,
                TextAlignment = textBlock.TextAlignment,
                TextDecorations = textBlock.TextDecorations,
                TextEffects = textBlock.TextEffects,
                TextTrimming = textBlock.TextTrimming,
                TextWrapping = textBlock.TextWrapping,
                ToolTip = textBlock.ToolTip,
                UseLayoutRounding = textBlock.UseLayoutRounding,
                VerticalAlignment = textBlock.VerticalAlignment,
                Width = textBlock.Width,
            };
        }

        /// <summary>
        /// Writes the element as XAML into a MemoryStream and loads it back, which gives a separate
        /// object tree. Only what XamlWriter can serialize is carried over.
        /// </summary>
        private static T XamlClone<T>(T original)
            where T : UIElement
        {
            if (original == null)
                return null;
            object result;
            using (var memoryStream = new MemoryStream())
            {
                XamlWriter.Save(original, memoryStream);
                // Rewinds the stream after writing; without this, XamlReader.Load would start
                // reading at the end of the data.
                memoryStream.Seek(0, SeekOrigin.Begin);

                result = XamlReader.Load(memoryStream);
            }

            // The as cast gives null instead of throwing when the loaded root object is not a T.
            return result as T;
        }
          
        /// <summary>
        /// Uses the full type name because System.Windows, imported above, also has a type named
        /// Style.
        /// </summary>
        internal static Aras.Cmf.Publishing.Xps.Model.GlobalModel.Style ToStyle(this CmfStyle style)
        {
            return Aras.Cmf.Publishing.Xps.Model.GlobalModel.Style.FromTextStyle(style);
        }
    }
}
