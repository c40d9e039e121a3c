/*
 * Maps one row of dbo.Screenflows to a LINQ to SQL entity and adds data-access helpers for it. A
 * column setter writes only when the value differs, wrapping the write in
 * PropertyChanging/PropertyChanged notifications and partial hooks so the data context can track
 * edits. Two foreign-key associations keep their key column and the related object's Screenflows
 * collection in step. Each static helper queries through a new Factory. SaveScreenflow gives an
 * unsaved instance a key before queuing it, then submits.
 */
using System;
using System.Linq;
using System.Data.Linq.Mapping;
using System.Data.Linq;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Collections.Generic;
using ralmeVio.DataCore;
using ralmeVio.CMS.Data.DataContext;

namespace ralmeVio.CMS.Data.Entities
{
	[Table(Name="dbo.Screenflows")]
	public partial class Screenflow : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One shared instance with an empty property name is sent for every PropertyChanging
		/// event, so that event never says which property is about to change; PropertyChanged does
		/// name it.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Primary key. SaveScreenflow reads Guid.Empty as an instance not yet inserted.
		/// </summary>
		private System.Guid _ScreenflowId;
		
		private System.Nullable<int> _ListingId;
		
		private string _VirtualDirectory;
		
		private System.Nullable<int> _OwnerAgentId;
		
		private bool _AgentWebsite;
		
		private int _SessionStatus;
		
		private System.DateTime _Date;
		
		private string _SelectedDomain;
		
		private string _SuggestedDomain;
		
		private System.Nullable<decimal> _DomainPrice;
		
		private bool _UseFreeDomain;
		
		private System.Nullable<int> _PropertyWebsiteId;
		
		private System.Nullable<int> _PropertyWebsiteTemplateId;
		
		private int _PropertyWebsiteStatus;
		
		private System.Nullable<System.DateTime> _PropertyWebsiteDate;
		
		private System.Nullable<int> _DefaultPageId;
		
		private System.Nullable<int> _SiteId;
		
		private System.Nullable<int> _SelectedPackageId;

		private System.Nullable<System.Guid> _Package_OwnerId;
		
		private bool _PrivateScreenflow;
		
		private string _GoogleOrderNumber;
		
		private System.Nullable<System.DateTime> _LastPaymentDate;
		
		private System.Nullable<int> _LastLoggedUser;
		
		/// <summary>
		/// Holds the related Package_Owner once it is loaded or assigned; from then on, setting
		/// Package_OwnerId directly throws.
		/// </summary>
		private EntityRef<Package_Owner> _Package_Owner;
		
		/// <summary>
		/// Same role for PropertyWebsite; while it holds a value, PropertyWebsiteId cannot be set
		/// directly.
		/// </summary>
		private EntityRef<PropertyWebsite> _PropertyWebsite;

		#region Extensibility Method Definitions
		/// <summary>
		/// Partial hooks. Any that no other part of the class implements are removed by the
		/// compiler along with every call to them, so they cost nothing when unused.
		/// </summary>
		partial void OnCreated();
		partial void OnScreenflowIdChanging(System.Guid value);
		partial void OnScreenflowIdChanged();
		partial void OnListingIdChanging(System.Nullable<int> value);
		partial void OnListingIdChanged();
		partial void OnVirtualDirectoryChanging(string value);
		partial void OnVirtualDirectoryChanged();
		partial void OnOwnerAgentIdChanging(System.Nullable<int> value);
		partial void OnOwnerAgentIdChanged();
		partial void OnAgentWebsiteChanging(bool value);
		partial void OnAgentWebsiteChanged();
		partial void OnSessionStatusChanging(int value);
		partial void OnSessionStatusChanged();
		partial void OnDateChanging(System.DateTime value);
		partial void OnDateChanged();
		partial void OnSelectedDomainChanging(string value);
		partial void OnSelectedDomainChanged();
		partial void OnSuggestedDomainChanging(string value);
		partial void OnSuggestedDomainChanged();
		partial void OnDomainPriceChanging(System.Nullable<decimal> value);
		partial void OnDomainPriceChanged();
		partial void OnUseFreeDomainChanging(bool value);
		partial void OnUseFreeDomainChanged();
		partial void OnPropertyWebsiteIdChanging(System.Nullable<int> value);
		partial void OnPropertyWebsiteIdChanged();
		partial void OnPropertyWebsiteTemplateIdChanging(System.Nullable<int> value);
		partial void OnPropertyWebsiteTemplateIdChanged();
		partial void OnPropertyWebsiteStatusChanging(int value);
		partial void OnPropertyWebsiteStatusChanged();
		partial void OnPropertyWebsiteDateChanging(System.Nullable<System.DateTime> value);
		partial void OnPropertyWebsiteDateChanged();
		partial void OnDefaultPageIdChanging(System.Nullable<int> value);
		partial void OnDefaultPageIdChanged();
		partial void OnSiteIdChanging(System.Nullable<int> value);
		partial void OnSiteIdChanged();
		partial void OnSelectedPackageIdChanging(System.Nullable<int> value);
		partial void OnSelectedPackageIdChanged();
		partial void OnPackage_OwnerIdChanging(System.Nullable<System.Guid> value);
		partial void OnPackage_OwnerIdChanged();
		partial void OnPrivateScreenflowChanging(bool value);
		partial void OnPrivateScreenflowChanged();
		partial void OnGoogleOrderNumberChanging(string value);
		partial void OnGoogleOrderNumberChanged();
		partial void OnLastPaymentDateChanging(System.Nullable<System.DateTime> value);
		partial void OnLastPaymentDateChanged();
		partial void OnLastLoggedUserChanging(System.Nullable<int> value);
		partial void OnLastLoggedUserChanged();
		#endregion

		/// <summary>
		/// Both references start as default EntityRefs with no loaded or assigned value. OnCreated
		/// runs last, so a hook implementation sees the initialised fields.
		/// </summary>
		public Screenflow()
		{
			this._Package_Owner = default(EntityRef<Package_Owner>);
			this._PropertyWebsite = default(EntityRef<PropertyWebsite>);
			OnCreated();
		}
		
		/// <summary>
		/// The pattern shared by every column setter is: skip if equal, run the Changing hook,
		/// raise PropertyChanging, store, raise PropertyChanged with the property name, then run
		/// the Changed hook. Assigning the current value raises nothing.
		/// </summary>
		[Column(Storage="_ScreenflowId", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
		public System.Guid ScreenflowId
		{
			get
			{
				return this._ScreenflowId;
			}
			set
			{
				if ((this._ScreenflowId != value))
				{
					this.OnScreenflowIdChanging(value);
					this.SendPropertyChanging();
					this._ScreenflowId = value;
					this.SendPropertyChanged("ScreenflowId");
					this.OnScreenflowIdChanged();
				}
			}
		}
		
		/// <summary>
		/// The nullable != treats null and null as equal, so assigning null twice is no change,
		/// while null versus 0 is one.
		/// </summary>
		[Column(Storage="_ListingId", DbType="Int")]
		public System.Nullable<int> ListingId
		{
			get
			{
				return this._ListingId;
			}
			set
			{
				if ((this._ListingId != value))
				{
					this.OnListingIdChanging(value);
					this.SendPropertyChanging();
					this._ListingId = value;
					this.SendPropertyChanged("ListingId");
					this.OnListingIdChanged();
				}
			}
		}
		
		/// <summary>
		/// Appended after the Agent or Broker prefix in FreeUrl.
		/// </summary>
		[Column(Storage="_VirtualDirectory", DbType="NVarChar(MAX)")]
		public string VirtualDirectory
		{
			get
			{
				return this._VirtualDirectory;
			}
			set
			{
				if ((this._VirtualDirectory != value))
				{
					this.OnVirtualDirectoryChanging(value);
					this.SendPropertyChanging();
					this._VirtualDirectory = value;
					this.SendPropertyChanged("VirtualDirectory");
					this.OnVirtualDirectoryChanged();
				}
			}
		}
		
		[Column(Storage="_OwnerAgentId", DbType="Int")]
		public System.Nullable<int> OwnerAgentId
		{
			get
			{
				return this._OwnerAgentId;
			}
			set
			{
				if ((this._OwnerAgentId != value))
				{
					this.OnOwnerAgentIdChanging(value);
					this.SendPropertyChanging();
					this._OwnerAgentId = value;
					this.SendPropertyChanged("OwnerAgentId");
					this.OnOwnerAgentIdChanged();
				}
			}
		}
		
		/// <summary>
		/// Chooses between the Agent and Broker prefixes in FreeUrl.
		/// </summary>
		[Column(Storage="_AgentWebsite", DbType="Bit NOT NULL")]
		public bool AgentWebsite
		{
			get
			{
				return this._AgentWebsite;
			}
			set
			{
				if ((this._AgentWebsite != value))
				{
					this.OnAgentWebsiteChanging(value);
					this.SendPropertyChanging();
					this._AgentWebsite = value;
					this.SendPropertyChanged("AgentWebsite");
					this.OnAgentWebsiteChanged();
				}
			}
		}
		
		/// <summary>
		/// GetByPackageOwner matches only rows where this is 0.
		/// </summary>
		[Column(Storage="_SessionStatus", DbType="Int NOT NULL")]
		public int SessionStatus
		{
			get
			{
				return this._SessionStatus;
			}
			set
			{
				if ((this._SessionStatus != value))
				{
					this.OnSessionStatusChanging(value);
					this.SendPropertyChanging();
					this._SessionStatus = value;
					this.SendPropertyChanged("SessionStatus");
					this.OnSessionStatusChanged();
				}
			}
		}
		
		/// <summary>
		/// ListInactive selects rows whose Date lies more than one day in the past.
		/// </summary>
		[Column(Storage="_Date", DbType="DateTime NOT NULL")]
		public System.DateTime Date
		{
			get
			{
				return this._Date;
			}
			set
			{
				if ((this._Date != value))
				{
					this.OnDateChanging(value);
					this.SendPropertyChanging();
					this._Date = value;
					this.SendPropertyChanged("Date");
					this.OnDateChanged();
				}
			}
		}
		
		[Column(Storage="_SelectedDomain", DbType="NVarChar(MAX)")]
		public string SelectedDomain
		{
			get
			{
				return this._SelectedDomain;
			}
			set
			{
				if ((this._SelectedDomain != value))
				{
					this.OnSelectedDomainChanging(value);
					this.SendPropertyChanging();
					this._SelectedDomain = value;
					this.SendPropertyChanged("SelectedDomain");
					this.OnSelectedDomainChanged();
				}
			}
		}
		
		[Column(Storage="_SuggestedDomain", DbType="NVarChar(MAX)")]
		public string SuggestedDomain
		{
			get
			{
				return this._SuggestedDomain;
			}
			set
			{
				if ((this._SuggestedDomain != value))
				{
					this.OnSuggestedDomainChanging(value);
					this.SendPropertyChanging();
					this._SuggestedDomain = value;
					this.SendPropertyChanged("SuggestedDomain");
					this.OnSuggestedDomainChanged();
				}
			}
		}
		
		/// <summary>
		/// The column type keeps two decimal places.
		/// </summary>
		[Column(Storage="_DomainPrice", DbType="Decimal(18,2)")]
		public System.Nullable<decimal> DomainPrice
		{
			get
			{
				return this._DomainPrice;
			}
			set
			{
				if ((this._DomainPrice != value))
				{
					this.OnDomainPriceChanging(value);
					this.SendPropertyChanging();
					this._DomainPrice = value;
					this.SendPropertyChanged("DomainPrice");
					this.OnDomainPriceChanged();
				}
			}
		}
		
		[Column(Storage="_UseFreeDomain", DbType="Bit NOT NULL")]
		public bool UseFreeDomain
		{
			get
			{
				return this._UseFreeDomain;
			}
			set
			{
				if ((this._UseFreeDomain != value))
				{
					this.OnUseFreeDomainChanging(value);
					this.SendPropertyChanging();
					this._UseFreeDomain = value;
					this.SendPropertyChanged("UseFreeDomain");
					this.OnUseFreeDomainChanged();
				}
			}
		}
		
		/// <summary>
		/// Raw key behind the PropertyWebsite association.
		/// </summary>
		[Column(Storage="_PropertyWebsiteId", DbType="Int")]
		public System.Nullable<int> PropertyWebsiteId
		{
			get
			{
				return this._PropertyWebsiteId;
			}
			set
			{
				if ((this._PropertyWebsiteId != value))
				{
					// Once the association holds an object, a different key here throws
					// ForeignKeyReferenceAlreadyHasValueException; change the PropertyWebsite
					// property instead, which rewrites this field. The check sits inside the
					// inequality test, so re-assigning the same key is allowed.
					if (this._PropertyWebsite.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnPropertyWebsiteIdChanging(value);
					this.SendPropertyChanging();
					this._PropertyWebsiteId = value;
					this.SendPropertyChanged("PropertyWebsiteId");
					this.OnPropertyWebsiteIdChanged();
				}
			}
		}
		
		/// <summary>
		/// Unlike PropertyWebsiteId, no association guards this column, so it can be set at any
		/// time.
		/// </summary>
		[Column(Storage="_PropertyWebsiteTemplateId", DbType="Int")]
		public System.Nullable<int> PropertyWebsiteTemplateId
		{
			get
			{
				return this._PropertyWebsiteTemplateId;
			}
			set
			{
				if ((this._PropertyWebsiteTemplateId != value))
				{
					this.OnPropertyWebsiteTemplateIdChanging(value);
					this.SendPropertyChanging();
					this._PropertyWebsiteTemplateId = value;
					this.SendPropertyChanged("PropertyWebsiteTemplateId");
					this.OnPropertyWebsiteTemplateIdChanged();
				}
			}
		}
		
		[Column(Storage="_PropertyWebsiteStatus", DbType="Int NOT NULL")]
		public int PropertyWebsiteStatus
		{
			get
			{
				return this._PropertyWebsiteStatus;
			}
			set
			{
				if ((this._PropertyWebsiteStatus != value))
				{
					this.OnPropertyWebsiteStatusChanging(value);
					this.SendPropertyChanging();
					this._PropertyWebsiteStatus = value;
					this.SendPropertyChanged("PropertyWebsiteStatus");
					this.OnPropertyWebsiteStatusChanged();
				}
			}
		}
		
		[Column(Storage="_PropertyWebsiteDate", DbType="DateTime")]
		public System.Nullable<System.DateTime> PropertyWebsiteDate
		{
			get
			{
				return this._PropertyWebsiteDate;
			}
			set
			{
				if ((this._PropertyWebsiteDate != value))
				{
					this.OnPropertyWebsiteDateChanging(value);
					this.SendPropertyChanging();
					this._PropertyWebsiteDate = value;
					this.SendPropertyChanged("PropertyWebsiteDate");
					this.OnPropertyWebsiteDateChanged();
				}
			}
		}
		
		[Column(Storage="_DefaultPageId", DbType="Int")]
		public System.Nullable<int> DefaultPageId
		{
			get
			{
				return this._DefaultPageId;
			}
			set
			{
				if ((this._DefaultPageId != value))
				{
					this.OnDefaultPageIdChanging(value);
					this.SendPropertyChanging();
					this._DefaultPageId = value;
					this.SendPropertyChanged("DefaultPageId");
					this.OnDefaultPageIdChanged();
				}
			}
		}
		
		[Column(Storage="_SiteId", DbType="Int")]
		public System.Nullable<int> SiteId
		{
			get
			{
				return this._SiteId;
			}
			set
			{
				if ((this._SiteId != value))
				{
					this.OnSiteIdChanging(value);
					this.SendPropertyChanging();
					this._SiteId = value;
					this.SendPropertyChanged("SiteId");
					this.OnSiteIdChanged();
				}
			}
		}
		
		[Column(Storage="_SelectedPackageId", DbType="Int")]
		public System.Nullable<int> SelectedPackageId
		{
			get
			{
				return this._SelectedPackageId;
			}
			set
			{
				if ((this._SelectedPackageId != value))
				{
					this.OnSelectedPackageIdChanging(value);
					this.SendPropertyChanging();
					this._SelectedPackageId = value;
					this.SendPropertyChanged("SelectedPackageId");
					this.OnSelectedPackageIdChanged();
				}
			}
		}
		
		/// <summary>
		/// Raw key behind the Package_Owner association, guarded the same way as PropertyWebsiteId.
		/// </summary>
		[Column(Storage="_Package_OwnerId", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> Package_OwnerId
		{
			get
			{
				return this._Package_OwnerId;
			}
			set
			{
				if ((this._Package_OwnerId != value))
				{
					// Throws if an owner object is already loaded or assigned; set Package_Owner
					// instead.
					if (this._Package_Owner.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnPackage_OwnerIdChanging(value);
					this.SendPropertyChanging();
					this._Package_OwnerId = value;
					this.SendPropertyChanged("Package_OwnerId");
					this.OnPackage_OwnerIdChanged();
				}
			}
		}
		
		[Column(Storage="_PrivateScreenflow", DbType="Bit NOT NULL")]
		public bool PrivateScreenflow
		{
			get
			{
				return this._PrivateScreenflow;
			}
			set
			{
				if ((this._PrivateScreenflow != value))
				{
					this.OnPrivateScreenflowChanging(value);
					this.SendPropertyChanging();
					this._PrivateScreenflow = value;
					this.SendPropertyChanged("PrivateScreenflow");
					this.OnPrivateScreenflowChanged();
				}
			}
		}
		
		[Column(Storage="_GoogleOrderNumber", DbType="NVarChar(MAX)")]
		public string GoogleOrderNumber
		{
			get
			{
				return this._GoogleOrderNumber;
			}
			set
			{
				if ((this._GoogleOrderNumber != value))
				{
					this.OnGoogleOrderNumberChanging(value);
					this.SendPropertyChanging();
					this._GoogleOrderNumber = value;
					this.SendPropertyChanged("GoogleOrderNumber");
					this.OnGoogleOrderNumberChanged();
				}
			}
		}
		
		[Column(Storage="_LastPaymentDate", DbType="DateTime")]
		public System.Nullable<System.DateTime> LastPaymentDate
		{
			get
			{
				return this._LastPaymentDate;
			}
			set
			{
				if ((this._LastPaymentDate != value))
				{
					this.OnLastPaymentDateChanging(value);
					this.SendPropertyChanging();
					this._LastPaymentDate = value;
					this.SendPropertyChanged("LastPaymentDate");
					this.OnLastPaymentDateChanged();
				}
			}
		}
		
		[Column(Storage="_LastLoggedUser", DbType="Int")]
		public System.Nullable<int> LastLoggedUser
		{
			get
			{
				return this._LastLoggedUser;
			}
			set
			{
				if ((this._LastLoggedUser != value))
				{
					this.OnLastLoggedUserChanging(value);
					this.SendPropertyChanging();
					this._LastLoggedUser = value;
					this.SendPropertyChanged("LastLoggedUser");
					this.OnLastLoggedUserChanged();
				}
			}
		}
		
		/// <summary>
		/// The setter updates both sides. It runs when the object differs, or when nothing has been
		/// loaded or assigned yet, so even a first assignment of null records a value.
		/// </summary>
		[Association(Name="Package_Owner_Screenflow", Storage="_Package_Owner", ThisKey="Package_OwnerId", OtherKey="Id", IsForeignKey=true)]
		public Package_Owner Package_Owner
		{
			get
			{
				return this._Package_Owner.Entity;
			}
			set
			{
				Package_Owner previousValue = this._Package_Owner.Entity;
				if (((previousValue != value) 
							|| (this._Package_Owner.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					// The old owner loses this entity from its Screenflows only after the
					// reference here is cleared.
					if ((previousValue != null))
					{
						this._Package_Owner.Entity = null;
						previousValue.Screenflows.Remove(this);
					}
					this._Package_Owner.Entity = value;
					if ((value != null))
					{
						// The new owner gains this entity, and its Id becomes the key.
						value.Screenflows.Add(this);
						// Written straight to the field, so the Package_OwnerId setter's guard,
						// hooks and events do not run; only the Package_Owner notifications fire.
						this._Package_OwnerId = value.Id;
					}
					else
					{
						// A null owner leaves no key: Package_OwnerId becomes null.
						this._Package_OwnerId = default(Nullable<System.Guid>);
					}
					this.SendPropertyChanged("Package_Owner");
				}
			}
		}
		
		/// <summary>
		/// Same two-sided update as Package_Owner, keyed on PropertyWebsiteId and the website's
		/// Screenflows collection.
		/// </summary>
		[Association(Name="PropertyWebsite_Screenflow", Storage="_PropertyWebsite", ThisKey="PropertyWebsiteId", OtherKey="Id", IsForeignKey=true)]
		public PropertyWebsite PropertyWebsite
		{
			get
			{
				return this._PropertyWebsite.Entity;
			}
			set
			{
				PropertyWebsite previousValue = this._PropertyWebsite.Entity;
				if (((previousValue != value) 
							|| (this._PropertyWebsite.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._PropertyWebsite.Entity = null;
						previousValue.Screenflows.Remove(this);
					}
					this._PropertyWebsite.Entity = value;
					if ((value != null))
					{
						value.Screenflows.Add(this);
						// Direct field write, so the PropertyWebsiteId guard that would otherwise
						// throw here is not met.
						this._PropertyWebsiteId = value.Id;
					}
					else
					{
						this._PropertyWebsiteId = default(Nullable<int>);
					}
					this.SendPropertyChanged("PropertyWebsite");
				}
			}
		}

		/// <summary>
		/// Raised before each change with no property name, through emptyChangingEventArgs.
		/// </summary>
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Does nothing when no handler is subscribed.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		/// <summary>
		/// A new args object per call carries the name passed in. Association setters pass the
		/// association name, such as "PropertyWebsite", not the key column that also changed.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}

namespace ralmeVio.CMS.Data.Entities
{
	public partial class Screenflow
	{
		/// <summary>
		/// Prefix/directory. For example, AgentWebsite true with VirtualDirectory "site1" gives
		/// "Agent/site1", and false gives "Broker/site1". A null VirtualDirectory formats as empty,
		/// giving "Agent/".
		/// </summary>
		public string FreeUrl
		{
			get
			{
				string type = AgentWebsite ? "Agent" : "Broker";
				return string.Format("{0}/{1}", type, VirtualDirectory);
			}
		}
		/// <summary>
		/// Returns every screenflow whose Date is earlier than now minus one day. For example, run
		/// at noon, rows dated before noon of the previous day qualify. The query runs once, when
		/// ToList materialises it.
		/// </summary>
		public static List<Screenflow> ListInactive()
		{
			Factory dataLayer = new Factory();

			IQueryable<Screenflow> query = from s in dataLayer.FactoryContext.Screenflows
										   where s.Date < DateTime.Now.AddDays(-1)
										   select s;

			return query.ToList();
		}

		/// <summary>
		/// Looks the screenflow up by primary key.
		/// </summary>
		public static Screenflow GetById(Guid screenflowId)
		{
			Factory dataLayer = new Factory();

			IQueryable<Screenflow> query = from s in dataLayer.FactoryContext.Screenflows
										   where s.ScreenflowId == screenflowId
										   select s;

			// Null when no row has this key.
			Screenflow output = query.FirstOrDefault();
			return output;
		}

		/// <summary>
		/// Returns the first screenflow of this owner whose SessionStatus and ListingId are both 0,
		/// or null if there is none. In SQL, a null ListingId does not equal 0, so such rows are
		/// excluded. No ordering is applied, so with several matches which one comes back is not
		/// fixed.
		/// </summary>
		public static Screenflow GetByPackageOwner(Guid packageOwnerId)
		{
			Factory dataLayer = new Factory();

			IQueryable<Screenflow> query = from s in dataLayer.FactoryContext.Screenflows
										   where s.Package_OwnerId == packageOwnerId
										   where s.SessionStatus == 0 && s.ListingId == 0
										   select s;

			return query.FirstOrDefault();
		}

        /// <summary>
        /// Saves this instance. A key of Guid.Empty marks a new instance. The save relies on
        /// Factory&lt;DataCMSDataContext&gt;.SubmitChanges committing the context that tracks this
        /// instance or holds the queued insert.
        /// </summary>
        public void SaveScreenflow()
        {
			Factory dataLayer = new Factory();

			if (ScreenflowId == Guid.Empty)
			{
				// The key is set before InsertOnSubmit so the queued row carries it. Setting it
				// raises the ScreenflowId change events and hooks.
				ScreenflowId = Guid.NewGuid();
				dataLayer.FactoryContext.Screenflows.InsertOnSubmit(this);
			}

			// For an instance that already has a key, nothing is attached here, so only edits
			// already tracked by that context are written.
			Factory<DataCMSDataContext>.SubmitChanges();
        }

		/// <summary>
		/// Queues this entity for deletion on a new Factory's context and submits at once.
		/// DeleteOnSubmit needs the entity to be attached to that context.
		/// </summary>
		public void Delete()
		{
			Factory dataLayer = new Factory();

			if (this != null)
			{
				dataLayer.FactoryContext.Screenflows.DeleteOnSubmit(this);
				dataLayer.FactoryContext.SubmitChanges();
			}
		}
	}
}
