namespace ralmeVio.DataCore
{
    /// <summary>A name and value pair, as bound to list controls.</summary>
    public class l<TName, TValue>
    {
        public TName Name { get; set; }
        public TValue Value { get; set; }
    }
}
