/*
 * Text placed at a column and row index of a grid.
 */
namespace Wms.Model
{
    public class FieldDescriptionInGrid
    {
        public string Text { get; set; }
        public int ColumnIndex { get; set; }
        public int RowIndex { get; set; }
    }
}
