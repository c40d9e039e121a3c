using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using ralmeVio.DataCore;

namespace ralmeVio.Data.Entities
{
    /// <summary>A member account, linked to the CMS user site it logs in through.</summary>
    [Table(Name = "dbo.MemberUsers")]
    public class MemberUser : IIdentifier<int>
    {
        [Column(DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(DbType = "Int NOT NULL")]
        public int UserSiteId { get; set; }

        /// <summary>The id of the member linked to the user site, or 0 when there is none.</summary>
        public static int GetMemberId(int userSiteId)
        {
            return new Factory<DataDataContext>().FactoryContext.MemberUsers
                .Where(m => m.UserSiteId == userSiteId).Select(m => m.Id).FirstOrDefault();
        }
    }

    /// <summary>A listing for sale or rent, of one property.</summary>
    [Table(Name = "dbo.Listings")]
    public class Listing : IIdentifier<int>
    {
        private EntityRef<Property> _Property;

        [Column(DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(DbType = "NVarChar(256)")]
        public string ListingName { get; set; }

        [Column(DbType = "Int NOT NULL")]
        public int PropertyId { get; set; }

        [Association(Storage = "_Property", ThisKey = "PropertyId", OtherKey = "Id", IsForeignKey = true)]
        public Property Property
        {
            get { return this._Property.Entity; }
            set { this._Property.Entity = value; if (value != null) PropertyId = value.Id; }
        }

        public static Listing GetByListingId(int listingId)
        {
            return Factory<DataDataContext>.GetEntity<Listing, int>(listingId);
        }

        /// <summary>The address as one line, "street, city", or null when there is no such address.</summary>
        public static string GetListingAddress(int addressId)
        {
            Address address = Factory<DataDataContext>.GetEntity<Address, int>(addressId);
            return address == null ? null : string.Join(", ", new[] { address.Street, address.City }.Where(s => !string.IsNullOrEmpty(s)));
        }

        /// <summary>The URL of the listing's default picture, or of its first one; null when it has none.</summary>
        public static string DefaultMediaUrl(int listingId)
        {
            return new Factory<DataDataContext>().FactoryContext.ListingMedia.Where(m => m.ListingId == listingId)
                .OrderByDescending(m => m.IsDefault).ThenBy(m => m.Id).Select(m => m.Url).FirstOrDefault();
        }
    }

    /// <summary>A property (the building or lot) that listings offer.</summary>
    [Table(Name = "dbo.Properties")]
    public class Property : IIdentifier<int>
    {
        [Column(DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(DbType = "Int NOT NULL")]
        public int AddressId { get; set; }
    }

    [Table(Name = "dbo.Addresses")]
    public class Address : IIdentifier<int>
    {
        [Column(DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(DbType = "NVarChar(256)")]
        public string Street { get; set; }

        [Column(DbType = "NVarChar(128)")]
        public string City { get; set; }
    }

    /// <summary>A picture or other media file of a listing.</summary>
    [Table(Name = "dbo.ListingMedia")]
    public class ListingMedia : IIdentifier<int>
    {
        [Column(DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(DbType = "Int NOT NULL")]
        public int ListingId { get; set; }

        [Column(DbType = "NVarChar(512) NOT NULL", CanBeNull = false)]
        public string Url { get; set; }

        [Column(DbType = "Bit NOT NULL")]
        public bool IsDefault { get; set; }
    }
}
