/*
 * LINQ to SQL context for the action log database, whose only table, ActionLogs, is mapped from
 * the attributes on ActionLog.
 */
using System.Configuration;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace ralmeVio.Log.DAO
{
    /// <summary>The action log database; its connection string is the appSetting syriVo_LogConnectionString.</summary>
    [Database(Name = "syriVo_Log")]
    public class LogDataContext : System.Data.Linq.DataContext
    {
        /// <summary>
        /// Static, so every context built here shares one attribute mapping source instead of
        /// creating its own.
        /// </summary>
        private static readonly MappingSource mappingSource = new AttributeMappingSource();

        public LogDataContext()
            : base(ConfigurationManager.AppSettings["syriVo_LogConnectionString"], mappingSource)
        {
        }

        public Table<ActionLog> ActionLogs
        {
            get { return this.GetTable<ActionLog>(); }
        }
    }
}
