namespace Models.AML.Enums
{
    /// <summary>
    /// Form field types as written in field_type, spaces left out; Null is a field with no or an
    /// unknown type.
    /// </summary>
    public enum FieldType
    {
        Null,
        Text,
        TextArea,
        Password,
        Date,
        Item,
        Dropdown,
        ListboxSingle,
        ListboxMulti,
        Checkbox,
        CheckboxList,
        RadioButtonList,
        Color,
        ColorList,
        Image,
        Html,
        FormattedText,
        Button,
        GroupBox,
        Ruler,
        Label,
        FileItem,
        Classification
    }
}
