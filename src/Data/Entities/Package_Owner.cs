/*
 * Maps a link between a package and an owner, flagged as agent or not and tied to a site, to a
 * LINQ to SQL row. Each row has a reference to its Package and a set of Screenflow rows joined on
 * Package_OwnerId. The Package setter, together with the package's attach and detach callbacks,
 * keeps both ends of the link in step and keeps PackageId in line with the reference. Static
 * methods find an owner by owner id or site and count a site's active credits. GetSource filters
 * generated screenflows by role, turns each into a CompleteSource row, and then searches, sorts
 * and pages them in memory.
 */
using ralmeVio.Data.Entities;
using ralmeVio.DataCore;
using ralmeVio.Files;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;

namespace ralmeVio.CMS.Data.Entities
{
	/// <summary>
	/// Same change-notification pattern as Package, so the context can track edits to these rows.
	/// </summary>
	[Table(Name = "dbo.Package_Owner")]
	public class Package_Owner : INotifyPropertyChanging, INotifyPropertyChanged
	{
		public event System.ComponentModel.PropertyChangingEventHandler PropertyChanging;
		#region DataProperties

		/// <summary>
		/// Primary key not generated by the database, so it must be assigned before the row is
		/// inserted.
		/// </summary>
		private Guid _Id;
		private int _PackageId;
		private int _OwnerId;
		private bool _IsAgent;
		private int _SiteId;
		private DateTime _Date;
		private EntitySet<Screenflow> _Screenflows;
		/// <summary>
		/// Starts empty; HasLoadedOrAssignedValue stays false until the package is loaded or
		/// assigned, which both PackageId and Package check.
		/// </summary>
		private EntityRef<Package> _Package;

		#region public properties

		/// <summary>
		/// Property Id.
		/// </summary>
		[Column(Storage = "_Id", DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true)]
		public Guid Id
		{
			get { return this._Id; }
			set
			{
				if (this._Id != value)
				{
					this.SendPropertyChanging();
					this._Id = value;
					this.SendPropertyChanged("Id");
				}
			}
		}

		/// <summary>
		/// Property PackageId.
		/// </summary>
		[Column(Storage = "_PackageId", DbType = "Int NOT NULL")]
		public int PackageId
		{
			get { return this._PackageId; }
			set
			{
				if (this._PackageId != value)
				{
					// Once the reference holds a package, the raw id may no longer change on its
					// own, so the id and the reference cannot disagree; change the Package
					// property instead.
					if (this._Package.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._PackageId = value;
					this.SendPropertyChanged("PackageId");
				}
			}
		}

		/// <summary>
		/// Property OwnerId.
		/// </summary>
		[Column(Storage = "_OwnerId", DbType = "Int NOT NULL")]
		public int OwnerId
		{
			get { return this._OwnerId; }
			set
			{
				if (this._OwnerId != value)
				{
					this.SendPropertyChanging();
					this._OwnerId = value;
					this.SendPropertyChanged("OwnerId");
				}
			}
		}

		/// <summary>
		/// Property IsAgent.
		/// </summary>
		[Column(Storage = "_IsAgent", DbType = "Bit NOT NULL")]
		public bool IsAgent
		{
			get { return this._IsAgent; }
			set
			{
				if (this._IsAgent != value)
				{
					this.SendPropertyChanging();
					this._IsAgent = value;
					this.SendPropertyChanged("IsAgent");
				}
			}
		}

		/// <summary>
		/// Property SiteId.
		/// </summary>
		[Column(Storage = "_SiteId", DbType = "Int NOT NULL")]
		public int SiteId
		{
			get { return this._SiteId; }
			set
			{
				if (this._SiteId != value)
				{
					this.SendPropertyChanging();
					this._SiteId = value;
					this.SendPropertyChanged("SiteId");
				}
			}
		}

		/// <summary>
		/// Property Date.
		/// </summary>
		[Column(Storage = "_Date", DbType = "DateTime NOT NULL")]
		public DateTime Date
		{
			get { return this._Date; }
			set
			{
				if (this._Date != value)
				{
					this.SendPropertyChanging();
					this._Date = value;
					this.SendPropertyChanged("Date");
				}
			}
		}

		/// <summary>
		/// Property Screenflows.
		/// </summary>
		[Association(Name = "Package_Owner_Screenflow", Storage = "_Screenflows", ThisKey = "Id", OtherKey = "Package_OwnerId")]
		public EntitySet<Screenflow> Screenflows
		{
			get { return this._Screenflows; }
			set { this._Screenflows.Assign(value); }
		}

		/// <summary>
		/// Property Package.
		/// </summary>
		[Association(Name = "Package_Package_Owner", Storage = "_Package", ThisKey = "PackageId", OtherKey = "Id", IsForeignKey = true, DeleteOnNull = true, DeleteRule = "CASCADE")]
		public Package Package
		{
			get { return this._Package.Entity; }
			set
			{
				Package previousValue = this._Package.Entity;
				// The second test lets a first assignment run even when it matches the current
				// value. For example, setting Package to null on a new row still marks the
				// reference as assigned and sets PackageId to 0.
				if (((previousValue != value)
                            || (this._Package.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared before removing from the old set; the detach
						// callback then sets Package to null, finds nothing to change and returns,
						// which stops the two sides calling each other without end.
						this._Package.Entity = null;
						previousValue.Package_Owners.Remove(this);
					}
					this._Package.Entity = value;
					if ((value != null))
					{
						// The reference is already set, so the attach callback this Add triggers
						// assigns the same package and changes nothing.
						value.Package_Owners.Add(this);
						// The id is copied at assignment time, so a package that has not been
						// inserted yet passes its Id of 0.
						this._PackageId = value.Id;
					}
					else
					{
						// With DeleteOnNull on this association, a row whose package is cleared is
						// deleted at the next submit.
						this._PackageId = default(int);
					}
					this.SendPropertyChanged("Package");
				}
			}
		}


		#endregion
		#endregion

		public Package_Owner()
		{
			// Screenflows added to or removed from this set get their Package_Owner reference set
			// or cleared by the callbacks.
			this._Screenflows = new EntitySet<Data.Entities.Screenflow>(new Action<Data.Entities.Screenflow>(this.attach_Screenflows), new Action<Data.Entities.Screenflow>(this.detach_Screenflows));
			this._Package = default(EntityRef<Package>);
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Sets the screenflow's Package_Owner back-reference to this owner when it is added to the
		/// set.
		/// </summary>
		private void attach_Screenflows(Data.Entities.Screenflow entity)
		{
			this.SendPropertyChanging();
			entity.Package_Owner = this;
		}

		private void detach_Screenflows(Data.Entities.Screenflow entity)
		{
			this.SendPropertyChanging();
			entity.Package_Owner = null;
		}

		#region business functions

		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		/// <summary>
		/// Returns the first row matching both the owner and the agent flag, or null; the query has
		/// no ordering, so which of several matches comes back is not fixed.
		/// </summary>
		public static Package_Owner GetPackageOwner(int ownerId, bool isAgent)
        {
            Factory factory = new Factory();
            return factory.FactoryContext.Package_Owners.FirstOrDefault(po => po.OwnerId == ownerId && po.IsAgent == isAgent);
        }

        /// <summary>
        /// Same as GetPackageOwner but matched on site; null when no row fits.
        /// </summary>
        public static Package_Owner GetPackageOwnerBySite(int siteId, bool isAgent)
        {
            Factory factory = new Factory();
            return factory.FactoryContext.Package_Owners.FirstOrDefault(po => po.SiteId == siteId && po.IsAgent == isAgent);
        }

        /// <summary>
        /// Returns all credits that a user can use.
        /// </summary>
        public List<Screenflow> GetAvailable()
        {
            // Reads the lazily loaded Screenflows set of this entity and filters it in memory, so
            // each call loads the whole set. A session with no website yet is no usable credit.
            var screenFlows = Screenflows.Where(s => s.PropertyWebsite != null && s.PropertyWebsite.Active);
            return screenFlows.ToList();
        }
        #endregion

        #region business functions

        /// <summary>
        /// Counted by the database in one query over all screenflows with this SiteId, without
        /// going through any Package_Owner.
        /// </summary>
        public static int GetActiveCreditsCount(int siteId)
        {
            Factory factory = new Factory();
            int activeCredits = factory.FactoryContext.Screenflows.Count(s => s.SiteId == siteId && s.PropertyWebsite.Active);
            return activeCredits;
        }


        #endregion

        /// <summary>
        /// Paged grid source. masteradmin sees every generated screenflow whose owner row belongs
        /// to siteId; a broker sees their own agent rows plus the site's non-agent rows; anyone
        /// else sees only their own agent rows. Page 1 with size 20 skips 20 rows, and a negative
        /// index skips none.
        /// </summary>
        public static CustomDataSource GetSource(string searchFor, string searchIn, OrderByStruct orderBy, bool masteradmin, bool broker, int siteId, int ownerId, int curentPageIndex, int pageSize)
        {
            Factory factory = new Factory();

            int topNumber = Math.Max(pageSize * curentPageIndex, 0);

            // Only screenflows whose website is generated are listed.
            var source = factory.FactoryContext.Screenflows.Where(s => s.PropertyWebsiteStatus == (int)PropertyWebsiteStatus.Generated);

            if (masteradmin)
            {
                source = source.Where(s => s.Package_Owner.SiteId == siteId);
            }
            else
            {
                if (broker)
                {
                    source = source.Where(s => (s.Package_Owner.OwnerId == ownerId && s.Package_Owner.IsAgent) || (s.Package_Owner.SiteId == siteId && !s.Package_Owner.IsAgent));
                }
                else
                {
                    source = source.Where(s => s.Package_Owner.OwnerId == ownerId && s.Package_Owner.IsAgent);
                }
            }

            // The variable is typed IEnumerable, so every later Where and OrderBy runs in memory.
            // Building each CompleteSource runs its own listing and website lookups, so search and
            // sort see every filtered row.
            IEnumerable<Package_Owner.CompleteSource> workingSource = source.Select(ds => new Package_Owner.CompleteSource(ds));

            if (!string.IsNullOrEmpty(searchFor))
            {
                // Both sides are lowercased, so "Main" finds "main street"; this is done in memory
                // with the current culture's casing rules.
                searchFor = searchFor.ToLower();
                // Any other searchIn value, null included, searches name and address together.
                switch (searchIn)
                {
                    case "ListingName":
                        // A screenflow without a listing leaves ListingName and ListingAddress
                        // null, and matches no search.
                        workingSource = workingSource.Where(d => d.ListingName != null && d.ListingName.ToLower().Contains(searchFor));
                        break;
                    case "ListingAddress":
                        workingSource = workingSource.Where(d => d.ListingAddress != null && d.ListingAddress.ToLower().Contains(searchFor));
                        break;
                    default:
                        workingSource = workingSource.Where(d => (d.ListingName != null && d.ListingName.ToLower().Contains(searchFor)) || (d.ListingAddress != null && d.ListingAddress.ToLower().Contains(searchFor)));
                        break;
                }
            }

            // An unknown field name falls back to ListingName. With the default string comparer,
            // rows with no listing have null names and sort first when ascending.
            switch (orderBy.FieldName)
            {
                case "ListingName":
                    if (orderBy.Direction == OrderDirection.ASCENDING)
                        workingSource = workingSource.OrderBy(d => d.ListingName);
                    else
                        workingSource = workingSource.OrderByDescending(d => d.ListingName);
                    break;
                case "ListingAddress":
                    if (orderBy.Direction == OrderDirection.ASCENDING)
                        workingSource = workingSource.OrderBy(d => d.ListingAddress);
                    else
                        workingSource = workingSource.OrderByDescending(d => d.ListingAddress);
                    break;
                // Type is only "Agent" or "Broker", so ascending puts agent websites first.
                case "Type":
                    if (orderBy.Direction == OrderDirection.ASCENDING)
                        workingSource = workingSource.OrderBy(d => d.Type);
                    else
                        workingSource = workingSource.OrderByDescending(d => d.Type);
                    break;
                default:
                    if (orderBy.Direction == OrderDirection.ASCENDING)
                        workingSource = workingSource.OrderBy(d => d.ListingName);
                    else
                        workingSource = workingSource.OrderByDescending(d => d.ListingName);
                    break;
            }

            // Count runs the whole chain, including every CompleteSource lookup. The paged
            // sequence stays deferred, so enumerating it later runs the chain again.
            int rowsCount = workingSource.Count();
            workingSource = workingSource.Skip(topNumber).Take(pageSize);

            return new CustomDataSource(workingSource, rowsCount);
        }

        /// <summary>
        /// Flat row for the grid, built from one screenflow plus separate listing and website
        /// lookups.
        /// </summary>
        public class CompleteSource
        {
            public Guid ScreenflowId { get; set; }
            public string DefaultListingMedia { get; set; }
            public bool ActivepRropertyWebsite { get; set; }
            public int ListingId { get; set; }
            public int PropertyWebsiteId { get; set; }
            public string ListingName { get; set; }
            public string ListingAddress { get; set; }
            public string Url { get; set; }
            public string Type { get; set; }
            public bool AgentPropWebsite { get; set; }

            public CompleteSource(Screenflow screenflow)
            {
                // Without a listing id, ListingId stays 0 and the name, address and media fields
                // stay null.
                if (screenflow.ListingId != null)
                {
                    // The address comes from the listing's property AddressId, and the media url
                    // from the screenflow's listing id.
                    Listing listing = Listing.GetByListingId(screenflow.ListingId.Value);
                    ListingId = listing.Id;
                    ListingName = listing.ListingName;
                    ListingAddress = Listing.GetListingAddress(listing.Property.AddressId);
                    DefaultListingMedia = Listing.DefaultMediaUrl(screenflow.ListingId.Value);
                }
                ScreenflowId = screenflow.ScreenflowId;
                // A screenflow with no property website id shows 0 and an inactive website.
                PropertyWebsiteId = screenflow.PropertyWebsiteId ?? 0;
                ActivepRropertyWebsite = screenflow.PropertyWebsite != null && screenflow.PropertyWebsite.Active;
                if (screenflow.PropertyWebsiteId != null)
                {
                    // Url is loaded by its own lookup and stays null when the website id is
                    // missing or no website is found.
                    PropertyWebsite propertyWebsite = PropertyWebsite.Get(screenflow.PropertyWebsiteId.Value);
                    if (propertyWebsite != null)
                        Url = propertyWebsite.Url;
                }
                // A true AgentWebsite shows as "Agent" and a false one as "Broker"; the flag is
                // also kept as a bool in AgentPropWebsite.
                Type = screenflow.AgentWebsite ? "Agent" : "Broker";
                AgentPropWebsite = screenflow.AgentWebsite;
            }
        }
    }
}
