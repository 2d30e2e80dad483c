/*
 * One cell of a grid: its column, its row and its integer value.
 */
namespace D07.Client.UIModels
{
    public class TableData
    {
        public int ColumnIndex { get; set; }

        public int RowIndex { get; set; }

        public int Value { get; set;}
    }
}
