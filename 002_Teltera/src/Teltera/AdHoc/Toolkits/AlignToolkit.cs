using System.Web.UI.WebControls;

namespace Teltera.AdHoc.Toolkits
{
    internal static class AlignToolkit
    {
        /// <summary>
        ///     Returns default letter represents specified align style
        /// </summary>
        /// <param name="align">Align style of object</param>
        /// <returns>Letter represents specified align style</returns>
        internal static string AlignToString(HorizontalAlign align)
        {
            switch (align)
            {
                case HorizontalAlign.NotSet:
                    return " ";
                case HorizontalAlign.Left:
                    return "L";
                case HorizontalAlign.Right:
                    return "R";
                case HorizontalAlign.Center:
                    return "M";
                case HorizontalAlign.Justify:
                    return "J";
                default:
                    return " ";
            }
        }

        /// <summary>
        ///     Returns string that can be used to set align of HTML or another object
        /// </summary>
        /// <param name="align">Align style of object</param>
        /// <param name="isCss3">CSS3 [example: start/end] or CSS2 [example: left/right] values</param>
        internal static string AlignToCssTextAlign(HorizontalAlign align, bool isCss3 = false)
        {
            switch (align)
            {
                case HorizontalAlign.NotSet:
                    return "inherit";
                case HorizontalAlign.Left:
                    return !isCss3 ? "left" : "start";
                case HorizontalAlign.Right:
                    return !isCss3 ? "right" : "end";
                case HorizontalAlign.Center:
                    return "center";
                case HorizontalAlign.Justify:
                    return "justify";
                default:
                    return "initial";
            }
        }

        /// <summary>
        ///     Returns align enumeration value for iTextSharp library
        /// </summary>
        /// <param name="align">WebControls.Align style of object</param>
        internal static int AlignToItextSharpAlign(HorizontalAlign align)
        {
            switch (align)
            {
                case HorizontalAlign.Left:
                    return 0;
                case HorizontalAlign.Center:
                    return 1;
                case HorizontalAlign.Right:
                    return 2;
                case HorizontalAlign.Justify:
                    return 3;
                default:
                    return 0;
            }
        }

        /// <summary>
        ///     Returns PiT align style from string value
        /// </summary>
        /// <param name="justificationString">String that represents align style</param>
        /// <param name="defaultValue">Default value that returns if real value could not be defined</param>
        /// <returns>PiT align style</returns>
        internal static HorizontalAlign StringToAlign(string justificationString, HorizontalAlign defaultValue = HorizontalAlign.Left)
        {
            if (justificationString == null)
            {
                return defaultValue;
            }
            if (justificationString.Trim() == "")
            {
                justificationString = " ";
            }
            switch (justificationString)
            {
                case " ":
                    return HorizontalAlign.NotSet;
                case "L":
                    return HorizontalAlign.Left;
                case "R":
                    return HorizontalAlign.Right;
                case "M":
                    return HorizontalAlign.Center;
                case "J":
                    return HorizontalAlign.Justify;
                default:
                    return defaultValue;
            }
        }

        /// <summary>
        ///     Returns WebControls.Align style from object value
        /// </summary>
        /// <param name="justificationRaw">Object that represent WebControls.Align style</param>
        /// <param name="defaultValue">Default value that returns if real value could not be defined</param>
        /// <returns>PiT align style</returns>
        internal static HorizontalAlign ObjectToAlign(object justificationRaw, HorizontalAlign defaultValue = HorizontalAlign.Left)
        {
            return StringToAlign(justificationRaw as string, defaultValue);
        }

        /// <summary>
        ///     Returns default letter represents specified align style from object value
        /// </summary>
        /// <param name="justificationRaw">Object that represent WebControls.Align style</param>
        /// <param name="defaultValue">Default value that returns if real value could not be defined</param>
        internal static string ObjectToAlignString(object justificationRaw, HorizontalAlign defaultValue = HorizontalAlign.Left)
        {
            return AlignToString(ObjectToAlign(justificationRaw, defaultValue));
        }
    }
}
