namespace ralmeVio.DataCore
{
    public enum Operand
    {
        Equal,
        EqualTo = Equal
    }

    /// <summary>One filter: the property named Key compared with Value ("NULL" stands for null).</summary>
    public class Criteria
    {
        public string Key { get; set; }
        public Operand Operand { get; set; }
        public object Value { get; set; }

        /// <summary>The key as the query-string name it came from.</summary>
        public CriteriaKey ObjectKey
        {
            get { return new CriteriaKey(this.Key); }
        }
    }

    public class CriteriaKey
    {
        public CriteriaKey(string qsValue)
        {
            this.QSValue = qsValue;
        }

        public string QSValue { get; private set; }
    }
}
