/*
 * Maps each row of the packages table to an object through LINQ to SQL attributes, and raises
 * change events around every column write so the data context can track edits. Each Package holds
 * an EntitySet of Package_Owner rows joined on PackageId. Adding an owner to that set sets the
 * owner's back-reference, and removing one clears it. The static lookup and list methods each
 * create a new Factory and query its FactoryContext.Packages. Save queues rows whose Id is still 0
 * for insert and then submits through Factory<DataCMSDataContext>, and Delete loads the row by id
 * before removing it and submitting.
 */
using ralmeVio.CMS.Data.DataContext;
using ralmeVio.DataCore;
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
	/// Implementing INotifyPropertyChanging lets LINQ to SQL wait for the changing event before it
	/// takes a copy of the original values, so every column setter must raise it before writing.
	/// </summary>
	[Table(Name = "dbo.Packages")]
	public class Package : INotifyPropertyChanging, INotifyPropertyChanged
	{
        public event System.ComponentModel.PropertyChangingEventHandler PropertyChanging;
		#region DataProperties

		/// <summary>
		/// Identity key filled in by the database; AutoSync.OnInsert copies the generated value
		/// back after insert, so it reads 0 until then, which Save relies on.
		/// </summary>
		private int _Id;
		private string _Name;
		private bool _Default;
		private double _Price;
		private Nullable<int> _MaxWebsites;
		private Nullable<int> _DiscountPercent;
		private string _PromoCode;
		/// <summary>
		/// GetActiveByPromoCode gives meaning only to 1 (matched with no date check) and 2 (matched
		/// only between StartDate and EndDate); any other value never matches there.
		/// </summary>
		private int _PromoPackageType;
		private bool _ShowOnline;
		private bool _IsActive;
		/// <summary>
		/// The parameterless ListAll sorts ascending on this value.
		/// </summary>
		private int _Weight;
		private Nullable<DateTime> _StartDate;
		private Nullable<DateTime> _EndDate;
        /// <summary>
        /// Built in the constructor with attach and detach callbacks, so adding or removing items
        /// updates each owner's Package reference.
        /// </summary>
        private EntitySet<Package_Owner> _Package_Owners;

		#region public properties

		/// <summary>
		/// Property Id.
		/// </summary>
		[Column(Storage = "_Id", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
		public int Id
		{
			get { return this._Id; }
			set
			{
				// Events fire only on a real change, changing before the write and changed after
				// it, so assigning the current value again marks nothing dirty.
				if (this._Id != value)
				{
					this.SendPropertyChanging();
					this._Id = value;
					this.SendPropertyChanged("Id");
				}
			}
		}

		/// <summary>
		/// Property Name.
		/// </summary>
		[Column(Storage = "_Name", DbType = "NVarChar(MAX)")]
		public string Name
		{
			get { return this._Name; }
			set
			{
				if (this._Name != value)
				{
					this.SendPropertyChanging();
					this._Name = value;
					this.SendPropertyChanged("Name");
				}
			}
		}

		/// <summary>
		/// Property Default.
		/// </summary>
		[Column(Name = "[Default]", Storage = "_Default", DbType = "Bit NOT NULL")]
		public bool Default
		{
			get { return this._Default; }
			set
			{
				if (this._Default != value)
				{
					this.SendPropertyChanging();
					this._Default = value;
					this.SendPropertyChanged("Default");
				}
			}
		}

		/// <summary>
		/// Property Price.
		/// </summary>
		[Column(Storage = "_Price", DbType = "Float NOT NULL")]
		public double Price
		{
			get { return this._Price; }
			set
			{
				if (this._Price != value)
				{
					this.SendPropertyChanging();
					this._Price = value;
					this.SendPropertyChanged("Price");
				}
			}
		}

		/// <summary>
		/// Property MaxWebsites.
		/// </summary>
		[Column(Storage = "_MaxWebsites", DbType = "Int")]
		public Nullable<int> MaxWebsites
		{
			get { return this._MaxWebsites; }
			set
			{
				// Nullable comparison is lifted: null against null counts as equal, while null
				// against 5 counts as different, so clearing a set value still raises both events.
				if ((this._MaxWebsites != value))
				{
					this.SendPropertyChanging();
					this._MaxWebsites = value;
					this.SendPropertyChanged("MaxWebsites");
				}
			}
		}

		/// <summary>
		/// Property DiscountPercent.
		/// </summary>
		[Column(Storage = "_DiscountPercent", DbType = "Int")]
		public Nullable<int> DiscountPercent
		{
			get { return this._DiscountPercent; }
			set
			{
				if ((this._DiscountPercent != value))
				{
					this.SendPropertyChanging();
					this._DiscountPercent = value;
					this.SendPropertyChanged("DiscountPercent");
				}
			}
		}

		/// <summary>
		/// Property PromoCode.
		/// </summary>
		[Column(Storage = "_PromoCode", DbType = "NVarChar(50)")]
		public string PromoCode
		{
			get { return this._PromoCode; }
			set
			{
				if (this._PromoCode != value)
				{
					this.SendPropertyChanging();
					this._PromoCode = value;
					this.SendPropertyChanged("PromoCode");
				}
			}
		}

		/// <summary>
		/// Property PromoPackageType.
		/// </summary>
		[Column(Storage = "_PromoPackageType", DbType = "Int NOT NULL")]
		public int PromoPackageType
		{
			get { return this._PromoPackageType; }
			set
			{
				if (this._PromoPackageType != value)
				{
					this.SendPropertyChanging();
					this._PromoPackageType = value;
					this.SendPropertyChanged("PromoPackageType");
				}
			}
		}

		/// <summary>
		/// Property ShowOnline.
		/// </summary>
		[Column(Storage = "_ShowOnline", DbType = "Bit NOT NULL")]
		public bool ShowOnline
		{
			get { return this._ShowOnline; }
			set
			{
				if (this._ShowOnline != value)
				{
					this.SendPropertyChanging();
					this._ShowOnline = value;
					this.SendPropertyChanged("ShowOnline");
				}
			}
		}

		/// <summary>
		/// Property IsActive.
		/// </summary>
		[Column(Storage = "_IsActive", DbType = "Bit NOT NULL")]
		public bool IsActive
		{
			get { return this._IsActive; }
			set
			{
				if (this._IsActive != value)
				{
					this.SendPropertyChanging();
					this._IsActive = value;
					this.SendPropertyChanged("IsActive");
				}
			}
		}

		/// <summary>
		/// Property Weight.
		/// </summary>
		[Column(Storage = "_Weight", DbType = "Int NOT NULL")]
		public int Weight
		{
			get { return this._Weight; }
			set
			{
				if (this._Weight != value)
				{
					this.SendPropertyChanging();
					this._Weight = value;
					this.SendPropertyChanged("Weight");
				}
			}
		}

		/// <summary>
		/// Property StartDate.
		/// </summary>
		[Column(Storage = "_StartDate", DbType = "DateTime")]
		public Nullable<DateTime> StartDate
		{
			get { return this._StartDate; }
			set
			{
				if ((this._StartDate != value))
				{
					this.SendPropertyChanging();
					this._StartDate = value;
					this.SendPropertyChanged("StartDate");
				}
			}
		}

		/// <summary>
		/// Property EndDate.
		/// </summary>
		[Column(Storage = "_EndDate", DbType = "DateTime")]
		public Nullable<DateTime> EndDate
		{
			get { return this._EndDate; }
			set
			{
				if ((this._EndDate != value))
				{
					this.SendPropertyChanging();
					this._EndDate = value;
					this.SendPropertyChanged("EndDate");
				}
			}
		}

		/// <summary>
		/// Property Package_Owners.
		/// </summary>
		[Association(Name = "Package_Package_Owner", Storage = "_Package_Owners", ThisKey = "Id", OtherKey = "PackageId")]
		public EntitySet<Package_Owner> Package_Owners
		{
			get { return this._Package_Owners; }
			// Assign loads the given items into the existing set rather than replacing the field,
			// so the attach and detach callbacks still run for each item.
			set { this._Package_Owners.Assign(value); }
		}


		#endregion
		#endregion

		public Package()
		{
			// Wiring the callbacks here means every owner added to or removed from the set has its
			// back-reference updated.
			this._Package_Owners = new EntitySet<Package_Owner>(new Action<Package_Owner>(this.attach_Package_Owners), new Action<Package_Owner>(this.detach_Package_Owners));
		}

        public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				// One shared args instance with an empty property name is passed each time, so
				// listeners to this event learn only that something is about to change.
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
		/// The owner's Package setter adds the owner to this set in turn; that Add finds the owner
		/// already present, so the two sides end up pointing at each other.
		/// </summary>
		private void attach_Package_Owners(Package_Owner entity)
		{
			this.SendPropertyChanging();
			entity.Package = this;
		}

		/// <summary>
		/// Setting the owner's Package to null clears its PackageId to 0, and because that
		/// association is marked DeleteOnNull, the owner row is deleted at the next submit.
		/// </summary>
		private void detach_Package_Owners(Package_Owner entity)
		{
			this.SendPropertyChanging();
			entity.Package = null;
		}

		#region business functions

		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		/// <summary>
		/// Returns null when no row has the id.
		/// </summary>
		public static Package Get(int id)
        {
            Factory factory = new Factory();
            return factory.FactoryContext.Packages.FirstOrDefault(p => p.Id == id);
        }

		public static Package GetActiveByPromoCode(string promoCode)
        {
            Factory factory = new Factory();

            // Inactive rows and codes that differ never match. With type 2, StartDate yesterday
            // and EndDate tomorrow, the row matches; once EndDate has passed it does not. Type 1
            // matches without any date check.
            return factory.FactoryContext.Packages.FirstOrDefault(p => p.IsActive == true && p.PromoCode == promoCode &&
                ((p.PromoPackageType == 2 && p.EndDate > DateTime.Now && p.StartDate < DateTime.Now)
                || p.PromoPackageType == 1));
        }

        public static List<Package> ListAll()
        {
            Factory factory = new Factory();
            // Only active packages, lightest Weight first; rows with equal weights come back in no
            // set order.
            var packages = factory.FactoryContext.Packages.Where(p => p.IsActive).OrderBy(p => p.Weight);
            return packages.ToList();
        }


        /// <summary>
        /// Paged list over all packages, inactive ones included, with the filter and sort given as
        /// strings. The page index starts at 0: index 2 with size 10 skips 20 rows, and Math.Max
        /// turns a negative index such as -1 into a skip of 0.
        /// </summary>
        public static CustomDataSource ListAll(string criteriaTree, List<OrderByStruct> orderBy, int curentPageIndex, int pageSize)
        {
            Factory factory = new Factory();
            int topNumber = Math.Max(pageSize * curentPageIndex, 0);

            var packages = factory.FactoryContext.Packages.AsQueryable<Package>().AddCriteriaTree(criteriaTree, true).AddOrder(orderBy, true);

            // Counted after filtering but before paging, so the total covers every matching row
            // and not just this page.
            int rowsCount = packages.Count();

            var packageList = packages.Skip(topNumber).Take(pageSize).ToList();
            return new CustomDataSource(packageList, rowsCount);
        }

        public static List<string> ListPromoCodes()
        {
            Factory factory = new Factory();
            // Skips null and empty codes but keeps duplicates and codes of inactive packages.
            return factory.FactoryContext.Packages.Where(p => p.PromoCode != null && p.PromoCode != "").Select(p => p.PromoCode).ToList();
        }

        public void Save()
        {
            // Because the key is an identity, 0 means the row has never been inserted; only such
            // rows are queued, and changes to loaded rows go through the submit alone.
            if (this.Id == 0)
            {
                Factory factory = new Factory();
                factory.FactoryContext.Packages.InsertOnSubmit(this);
            }
            Factory<DataCMSDataContext>.SubmitChanges();
        }

        public static void Delete(int iId)
        {
            // An unknown id does nothing; otherwise the row is loaded first so it can be removed
            // and the change submitted.
            Package package = Package.Get(iId);
            if (package != null)
            {
                Factory<DataCMSDataContext>.Remove(package);
                Factory<DataCMSDataContext>.SubmitChanges();
            }
        }


		#endregion

	}
}
