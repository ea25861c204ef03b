// Stands in for DevExpress.Data (sort order enum).
namespace DevExpress.Data
{
    public enum ColumnSortOrder { None, Ascending, Descending }
}
