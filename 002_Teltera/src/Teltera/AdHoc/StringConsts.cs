/*
 * Provides fixed gauge style and theme strings as read-only properties returning upper-case
 * literals.
 */
using System;

namespace Teltera.AdHoc
{
   public static class StringConsts
   {
      public static String GaugeStyleCircular
      {
         get { return @"CIRCULAR"; }
      }
      public static String GaugeStyleHalf
      {
         get { return @"HALF"; }
      }
      public static String GaugeStyleQuarter
      {
         get { return @"QUARTER"; }
      }
      public static String GaugeStyleHorizontal
      {
         get { return @"HORIZONTAL"; }
      }
      public static String GaugeStyleVertical
      {
         get { return @"VERTICAL"; }
      }
      /// <summary>
      /// The theme property names differ from their values: ArcticWhite yields LIGHT, BlackIce
      /// yields DARK and MediumGrey yields NORMAL, so look values up by property name.
      /// </summary>
      public static String GaugeThemeArcticWhite
      {
         get { return @"LIGHT"; }
      }
      public static String GaugeThemeBlackIce
      {
         get { return @"DARK"; }
      }
      public static String GaugeThemeMediumGrey
      {
         get { return @"NORMAL"; }
      }
      public static String GaugeStyleGlass
      {
         get { return @"GLASS"; }
      }
   }
}
