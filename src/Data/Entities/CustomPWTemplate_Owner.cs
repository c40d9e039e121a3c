/*
 * Maps a row of dbo.CustomPWTemplate_Owners with LINQ to SQL: an optional OwnerId, an IsAgent
 * flag, a Code of up to 50 characters, and the set of packages that point at this owner. The
 * package EntitySet is wired to attach and detach handlers, so adding or removing a package also
 * sets or clears that package's owner reference and key. Static helpers fetch an owner, test for
 * an owner with the same three values, page through owners under criteria, and list owners lacking
 * a package for a given template. Delete removes an owner's packages before removing the owner
 * itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using ralmeVio.DataCore;
using ralmeVio.CMS.Data.DataContext;
using ralmeVio.CMS.Data.Entities;

namespace ralmeVio.CMS.Data.Entities
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.CustomPWTemplate_Owners")]
	public class CustomPWTemplate_Owner : INotifyPropertyChanging, INotifyPropertyChanged
	{

		private static System.ComponentModel.PropertyChangingEventArgs emptyChangingEventArgs = new System.ComponentModel.PropertyChangingEventArgs(String.Empty);

		private int _Id;

		private System.Nullable<int> _OwnerId;

		private bool _IsAgent;

		private string _Code;
		private EntitySet<CustomPWTemplatePackage> _CustomPWTemplatePackages;

		public CustomPWTemplate_Owner()
		{
			// These two callbacks run when a package is added to or removed from this set, and
			// they keep the package's side of the association in step.
			this._CustomPWTemplatePackages = new EntitySet<CustomPWTemplatePackage>(new Action<CustomPWTemplatePackage>(this.attach_CustomPWTemplatePackages), new Action<CustomPWTemplatePackage>(this.detach_CustomPWTemplatePackages));

		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int Id
		{
			get
			{
				return this._Id;
			}
			set
			{
				if ((this._Id != value))
				{
					this.SendPropertyChanging();
					this._Id = value;
					this.SendPropertyChanged("Id");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OwnerId", DbType="Int")]
		public System.Nullable<int> OwnerId
		{
			get
			{
				return this._OwnerId;
			}
			set
			{
				if ((this._OwnerId != value))
				{
					this.SendPropertyChanging();
					this._OwnerId = value;
					this.SendPropertyChanged("OwnerId");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsAgent", DbType="Bit NOT NULL")]
		public bool IsAgent
		{
			get
			{
				return this._IsAgent;
			}
			set
			{
				if ((this._IsAgent != value))
				{
					this.SendPropertyChanging();
					this._IsAgent = value;
					this.SendPropertyChanged("IsAgent");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Code", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string Code
		{
			get
			{
				return this._Code;
			}
			set
			{
				if ((this._Code != value))
				{
					this.SendPropertyChanging();
					this._Code = value;
					this.SendPropertyChanged("Code");
				}
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="CustomPWTemplate_Owner_CustomPWTemplatePackage", Storage="_CustomPWTemplatePackages", ThisKey="Id", OtherKey="CustomPWTemplateOwnerId")]
		public EntitySet<CustomPWTemplatePackage> CustomPWTemplatePackages
		{
			get
			{
				return this._CustomPWTemplatePackages;
			}
			set
			{
				// Assign replaces the contents of the existing set rather than the set object, so
				// the attach and detach handlers stay wired.
				this._CustomPWTemplatePackages.Assign(value);
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;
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

		#region Attachment handlers

		private void attach_CustomPWTemplatePackages(CustomPWTemplatePackage entity)
		{
			this.SendPropertyChanging();
			// Setting the package's owner reference also copies this owner's Id into the package's
			// CustomPWTemplateOwnerId.
			entity.CustomPWTemplate_Owner = this;
		}

		private void detach_CustomPWTemplatePackages(CustomPWTemplatePackage entity)
		{
			this.SendPropertyChanging();
			// Assigning null clears the package's owner reference and sets its
			// CustomPWTemplateOwnerId to 0.
			entity.CustomPWTemplate_Owner = null;
		}

		#endregion

		public static CustomPWTemplate_Owner Get(int cpwtOwnerId) {
			var f = new Factory();

			var result = from o in f.FactoryContext.CustomPWTemplate_Owners
				where o.Id == cpwtOwnerId
				select o;

			return result.FirstOrDefault();
		}

		/// <summary>
		/// Returns true when at least one owner matches all three values, for example OwnerId 5,
		/// IsAgent false and Code "A"; a row that differs in any one of them does not count.
		/// </summary>
		public static bool Exists(int ownerId, bool isAgent, string code) {
			var f = new Factory();

			var result = from c in f.FactoryContext.CustomPWTemplate_Owners
				where (c.OwnerId == ownerId) && (c.IsAgent == isAgent) && (c.Code == code)
				select c;

			return result.Any();
		}

		public static CustomDataSource List(string criteriaTree, List<OrderByStruct> orderBy, int curentPageIndex, int pageSize) {
			var f = new Factory();

			// Rows to skip are page size times the zero-based page index, never below 0; pageSize
			// 20 with page 2 skips 40 rows and takes the next 20.
			var index = Math.Max(pageSize * curentPageIndex, 0);

			var dataContext = f.FactoryContext;
			var owners = dataContext.CustomPWTemplate_Owners.AsQueryable();

			owners = owners.AddCriteriaTree(criteriaTree, true).AddOrder(orderBy, true);

			// The count is taken after filtering and ordering but before Skip and Take, so the
			// total covers every matching owner, not just this page.
			var total = owners.Count();

			var result = owners.Skip(index).Take(pageSize).ToList();

			return new CustomDataSource(result, total);
		}

		/// <summary>
		/// Returns owners that have no package for the given template; an owner with no packages at
		/// all always qualifies, since Any over an empty set is false.
		/// </summary>
		public static List<CustomPWTemplate_Owner> List(int propertyWebsiteTemplateId) {
			var f = new Factory();
			var result = from o in f.FactoryContext.CustomPWTemplate_Owners
				where !o.CustomPWTemplatePackages.Any(p => p.PropertyWebsiteTemplateId == propertyWebsiteTemplateId)
				select o;

			return result.ToList();
		}

		public void Save() {
			if (this.Id == 0) {
				var f = new Factory();
				f.FactoryContext.CustomPWTemplate_Owners.InsertOnSubmit(this);
			}

			Factory<DataCMSDataContext>.SubmitChanges();
		}

		public static void Delete(int ownerId) {
			var owner = Get(ownerId);

			if (owner != null) {
				// The packages are copied to a list first, so the loop walks a fixed snapshot
				// rather than the live set while each package is deleted and submitted in turn.
				var packages = owner.CustomPWTemplatePackages.ToList();
				foreach (var package in packages) {
					CustomPWTemplatePackage.Delete(package.Id);
				}

				// The owner row is removed only after every package in the snapshot has been
				// deleted.
				Factory<DataCMSDataContext>.Remove(owner);
				Factory<DataCMSDataContext>.SubmitChanges();
			}
		}

	}
}
