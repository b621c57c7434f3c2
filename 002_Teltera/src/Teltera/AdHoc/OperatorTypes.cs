// ReSharper disable once CheckNamespace
namespace Teltera.AdHoc
{
    /// <summary>
    /// Numbered by position: Equals is 0, In is 12, Unknown is 17 and Equals_TreeView is 28;
    /// appending keeps the earlier values, inserting shifts them.
    /// </summary>
    public enum OperatorTypes
    {
        Equals, EqualsCalendar, Like, BeginsWith, EndsWith, Between,
        True, False, LessThan, GreaterThan, LessThanNot, GreaterThanNot, In,
        /// <summary>
        /// Unknown sits in the middle at 17, so it is not the highest value.
        /// </summary>
        Blank, Equals_Select, InTimePeriod, UsePreviousOR, Unknown,
        InInnerSql, Equals_Multiple, BetweenTwoDates,
        LessThan_DaysOld, GreaterThan_DaysOld, Equals_DaysOld,
        EqualsPopup, Equals_TextArea, Equals_Autocomplete, Equals_CheckBoxes, Equals_TreeView
    }
}
