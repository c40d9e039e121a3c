/*
 * Names one sort key for QueryExtensions.AddOrder: a dotted property path and a direction; the
 * uppercase members are aliases with the same two values.
 */
namespace ralmeVio.DataCore
{
    public enum OrderDirection
    {
        Ascending,
        Descending,
        ASCENDING = Ascending,
        DESCENDING = Descending
    }

    public struct OrderByStruct
    {
        public OrderByStruct(string fieldName, OrderDirection direction)
        {
            this.FieldName = fieldName;
            this.Direction = direction;
        }

        public string FieldName { get; set; }
        public OrderDirection Direction { get; set; }
    }
}
