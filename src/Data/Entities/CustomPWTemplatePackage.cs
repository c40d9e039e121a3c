/*
 * Maps one row of dbo.CustomPWTemplatePackages with LINQ to SQL, linking a CustomPWTemplate_Owner
 * to a PropertyWebsiteTemplate through two foreign-key ids. Each id has a matching EntityRef. The
 * reference setters keep both sides in step: they move this package between the parents'
 * CustomPWTemplatePackages sets and copy the parent's Id into the key field. Setters raise
 * PropertyChanging before and PropertyChanged after a real change. Static helpers query by id or
 * by template, and Save and Delete finish with Factory<DataCMSDataContext>.SubmitChanges.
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
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.CustomPWTemplatePackages")]
	public class CustomPWTemplatePackage : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One shared args instance with an empty property name is sent for every PropertyChanging
		/// event, so listeners learn that something is changing but not which property.
		/// </summary>
		private static System.ComponentModel.PropertyChangingEventArgs emptyChangingEventArgs = new System.ComponentModel.PropertyChangingEventArgs(String.Empty);

		private int _Id;

		private int _PropertyWebsiteTemplateId;

		private int _CustomPWTemplateOwnerId;

		/// <summary>
		/// While this reference has a loaded or assigned value, the raw CustomPWTemplateOwnerId
		/// setter refuses changes and throws.
		/// </summary>
		private EntityRef<CustomPWTemplate_Owner> _CustomPWTemplate_Owner;

		private EntityRef<PropertyWebsiteTemplate> _PropertyWebsiteTemplate;

		public CustomPWTemplatePackage()
		{
			this._CustomPWTemplate_Owner = default(EntityRef<CustomPWTemplate_Owner>);
			this._PropertyWebsiteTemplate = default(EntityRef<PropertyWebsiteTemplate>);

		}

		/// <summary>
		/// The database generates this identity key, and it is read back after insert
		/// (AutoSync.OnInsert); Save treats 0 as a row not yet inserted.
		/// </summary>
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PropertyWebsiteTemplateId", DbType="Int NOT NULL")]
		public int PropertyWebsiteTemplateId
		{
			get
			{
				return this._PropertyWebsiteTemplateId;
			}
			set
			{
				if ((this._PropertyWebsiteTemplateId != value))
				{
					// Once the PropertyWebsiteTemplate reference is loaded or assigned, the key
					// may change only through that reference, so that key and entity cannot
					// disagree; otherwise ForeignKeyReferenceAlreadyHasValueException is thrown.
					if (this._PropertyWebsiteTemplate.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._PropertyWebsiteTemplateId = value;
					this.SendPropertyChanged("PropertyWebsiteTemplateId");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CustomPWTemplateOwnerId", DbType="Int NOT NULL")]
		public int CustomPWTemplateOwnerId
		{
			get
			{
				return this._CustomPWTemplateOwnerId;
			}
			set
			{
				if ((this._CustomPWTemplateOwnerId != value))
				{
					if (this._CustomPWTemplate_Owner.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._CustomPWTemplateOwnerId = value;
					this.SendPropertyChanged("CustomPWTemplateOwnerId");
				}
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="CustomPWTemplate_Owner_CustomPWTemplatePackage", Storage="_CustomPWTemplate_Owner", ThisKey="CustomPWTemplateOwnerId", OtherKey="Id", IsForeignKey=true)]
		public CustomPWTemplate_Owner CustomPWTemplate_Owner
		{
			get
			{
				return this._CustomPWTemplate_Owner.Entity;
			}
			set
			{
				CustomPWTemplate_Owner previousValue = this._CustomPWTemplate_Owner.Entity;
				// The body also runs when the value is unchanged but the reference was never
				// loaded or assigned, so a first assignment of null still marks it assigned and
				// sets the key.
				if (((previousValue != value) 
							|| (this._CustomPWTemplate_Owner.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared before leaving the old owner's set because that
						// Remove runs the owner's detach handler, which sets this property to
						// null; the nested call then finds null already there and does nothing.
						this._CustomPWTemplate_Owner.Entity = null;
						previousValue.CustomPWTemplatePackages.Remove(this);
					}
					this._CustomPWTemplate_Owner.Entity = value;
					if ((value != null))
					{
						value.CustomPWTemplatePackages.Add(this);
						// Copies the owner's key, so an owner with Id 7 gives
						// CustomPWTemplateOwnerId 7; assigning null sets the key to 0, the int
						// default.
						this._CustomPWTemplateOwnerId = value.Id;
					}
					else
					{
						this._CustomPWTemplateOwnerId = default(int);
					}
					this.SendPropertyChanged("CustomPWTemplate_Owner");
				}
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="PropertyWebsiteTemplate_CustomPWTemplatePackage", Storage="_PropertyWebsiteTemplate", ThisKey="PropertyWebsiteTemplateId", OtherKey="Id", IsForeignKey=true)]
		public PropertyWebsiteTemplate PropertyWebsiteTemplate
		{
			get
			{
				return this._PropertyWebsiteTemplate.Entity;
			}
			set
			{
				PropertyWebsiteTemplate previousValue = this._PropertyWebsiteTemplate.Entity;
				if (((previousValue != value) 
							|| (this._PropertyWebsiteTemplate.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._PropertyWebsiteTemplate.Entity = null;
						// This does the same as the owner setter, but against the template's
						// CustomPWTemplatePackages and PropertyWebsiteTemplateId.
						previousValue.CustomPWTemplatePackages.Remove(this);
					}
					this._PropertyWebsiteTemplate.Entity = value;
					if ((value != null))
					{
						value.CustomPWTemplatePackages.Add(this);
						this._PropertyWebsiteTemplateId = value.Id;
					}
					else
					{
						this._PropertyWebsiteTemplateId = default(int);
					}
					this.SendPropertyChanged("PropertyWebsiteTemplate");
				}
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

		/// <summary>
		/// Returns the package whose Id equals packageId, or null when no row matches.
		/// </summary>
		public static CustomPWTemplatePackage Get(int packageId) {
			var f = new Factory();

			var result = from c in f.FactoryContext.CustomPWTemplatePackages
				where c.Id == packageId
				select c;

			return result.FirstOrDefault();
		}

		/// <summary>
		/// Materializes every package whose PropertyWebsiteTemplateId equals templateId; the result
		/// is an empty list when there are none.
		/// </summary>
		public static List<CustomPWTemplatePackage> ListByTemplate(int templateId) {
			var f = new Factory();

			var result = from cpwtp in f.FactoryContext.CustomPWTemplatePackages
				where cpwtp.PropertyWebsiteTemplateId == templateId
				select cpwtp;

			return result.ToList();
		}

		/// <summary>
		/// Does nothing when no package has this id; otherwise it marks the package for removal and
		/// submits at once.
		/// </summary>
		public static void Delete(int packageId) {
			var p = Get(packageId);

			if (p != null) {
				Factory<DataCMSDataContext>.Remove(p);
				Factory<DataCMSDataContext>.SubmitChanges();
			}
		}

		public void Save() {
			// Id 0 means the row has never been inserted, so it is queued with InsertOnSubmit
			// first; SubmitChanges runs in both cases.
			if (this.Id == 0) {
				var f = new Factory();
				f.FactoryContext.CustomPWTemplatePackages.InsertOnSubmit(this);
			}

			Factory<DataCMSDataContext>.SubmitChanges();
		}

	}
}
