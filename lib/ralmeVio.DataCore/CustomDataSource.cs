using System.Collections;

namespace ralmeVio.DataCore
{
    /// <summary>One page of rows for a grid, with the count of all rows that matched.</summary>
    public class CustomDataSource
    {
        public CustomDataSource(IEnumerable dataSource, int totalCount)
        {
            this.DataSource = dataSource;
            this.TotalCount = totalCount;
        }

        public IEnumerable DataSource { get; private set; }
        public int TotalCount { get; private set; }
    }
}
