/*
 * Holds per-column settings: an id, data type, column position, width and default content style.
 */
namespace Aras.Cmf.Publishing.Excel
{
    class ColumnDefinition
    {
        public string Id { get; set; }
        public string DataType { get; set; }
        public uint ColumnIndex { get; set; }
        public int Width { get; set; }
        public Core.CmfStyle DefaultContentStyle { get; set; }

    }
}
