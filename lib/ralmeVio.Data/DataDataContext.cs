using System.Configuration;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using ralmeVio.Data.Entities;

namespace ralmeVio.Data
{
    /// <summary>The members and listings database; its connection string is the appSetting syriVo_DataConnectionString.</summary>
    [Database(Name = "syriVo_Data")]
    public class DataDataContext : System.Data.Linq.DataContext
    {
        private static readonly MappingSource mappingSource = new AttributeMappingSource();

        public DataDataContext()
            : base(ConfigurationManager.AppSettings["syriVo_DataConnectionString"], mappingSource)
        {
        }

        public Table<MemberUser> MemberUsers { get { return this.GetTable<MemberUser>(); } }
        public Table<Listing> Listings { get { return this.GetTable<Listing>(); } }
        public Table<Property> Properties { get { return this.GetTable<Property>(); } }
        public Table<Address> Addresses { get { return this.GetTable<Address>(); } }
        public Table<ListingMedia> ListingMedia { get { return this.GetTable<ListingMedia>(); } }
    }

    /// <summary>The format a listings feed is written in; Portal.Advertise takes one.</summary>
    public class FormatFeedSerialize
    {
    }
}
