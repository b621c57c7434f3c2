using System;

namespace Aras.TDF.Base
{
    /// <summary>
    /// Kinds of a document schema element, as bit flags: one element can carry several kinds at once,
    /// e.g. InteractiveElement | Mixed | List.
    /// </summary>
    [Flags]
    public enum SchemaNodeDataTypes
    {
        None = 0,
        SystemElement = 1 << 0,
        InteractiveElement = 1 << 1,

        /// <summary>Node can contain only plain text.</summary>
        Text = 1 << 2,

        /// <summary>Node can contain only plain text plus carriage return.</summary>
        String = 1 << 3,

        /// <summary>Node is a block: second level content element.</summary>
        Block = 1 << 4,

        /// <summary>Node has text and other child nodes as content.</summary>
        Mixed = 1 << 5,

        List = 1 << 6,
        ListItem = 1 << 7,
        Image = 1 << 8,

        /// <summary>Node shows an item of the PLM server (of a type derived from aras:itemType).</summary>
        Item = 1 << 9,

        Table = 1 << 10,
        TableRow = 1 << 11,
        TableCell = 1 << 12,

        /// <summary>Node is a shortcut of an item: published as its tag alone, without the item's content.</summary>
        ItemShortcut = 1 << 13,

        /// <summary>Node is the aras:block that a block reference resolves to: published as its content alone.</summary>
        BlockReferenceTarget = 1 << 14
    }
}
