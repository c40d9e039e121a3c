/*
 * Maps a group row with its name and two child collections, user memberships and role grants. Each
 * collection is an EntitySet whose attach and detach callbacks set or clear the child's Group
 * reference. GroupRole's Group setter in turn adds itself to or removes itself from GroupRoles, so
 * the link stays in step from whichever side it is changed. Column setters notify only on a real
 * change.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using ralmeVio.DataCore;

namespace ralmeVio.CMS.Data.Entities
{
    /// <summary>
    /// Row of dbo.Groups: a named user group. Users join it through UserGroups and it grants the
    /// roles listed in GroupRoles.
    /// </summary>
    [global::System.Data.Linq.Mapping.TableAttribute(Name = "dbo.Groups")]
    public class Group : INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
    {
        /// <summary>
        /// Static args with an empty property name, reused for every PropertyChanging this class
        /// raises.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _Id;

        private string _Name;

        private EntitySet<UserGroup> _UserGroups;

        private EntitySet<GroupRole> _GroupRoles;

        public Group()
        {
            // The callbacks are wired here so that adding a child to either set links it back to
            // this group and removing it unlinks it.
            this._UserGroups = new EntitySet<UserGroup>(new Action<UserGroup>(this.attach_UserGroups), new Action<UserGroup>(this.detach_UserGroups));
            this._GroupRoles = new EntitySet<GroupRole>(new Action<GroupRole>(this.attach_GroupRoles), new Action<GroupRole>(this.detach_GroupRoles));
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Id", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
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

        /// <summary>
        /// Mapped as NOT NULL and at most 50 characters; the setter checks neither, so those limits
        /// are left to the database when changes are submitted.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Name", DbType = "NVarChar(50) NOT NULL", CanBeNull = false)]
        public string Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                if ((this._Name != value))
                {
                    this.SendPropertyChanging();
                    this._Name = value;
                    this.SendPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Rows are matched by UserGroup.GroupId equal to this group's Id.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "Group_UserGroup", Storage = "_UserGroups", ThisKey = "Id", OtherKey = "GroupId")]
        public EntitySet<UserGroup> UserGroups
        {
            get
            {
                return this._UserGroups;
            }
            set
            {
                // Assign replaces the contents of the existing set instead of swapping in the
                // given object, so the attach and detach callbacks stay in force.
                this._UserGroups.Assign(value);
            }
        }

        /// <summary>
        /// Rows are matched by GroupRole.GroupId equal to this group's Id.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "Group_GroupRole", Storage = "_GroupRoles", ThisKey = "Id", OtherKey = "GroupId")]
        public EntitySet<GroupRole> GroupRoles
        {
            get
            {
                return this._GroupRoles;
            }
            set
            {
                this._GroupRoles.Assign(value);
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

        private void attach_UserGroups(UserGroup entity)
        {
            // Raising PropertyChanging first tells a tracking context that this group changes
            // before the child is linked.
            this.SendPropertyChanging();
            entity.Group = this;
        }

        private void detach_UserGroups(UserGroup entity)
        {
            this.SendPropertyChanging();
            entity.Group = null;
        }

        /// <summary>
        /// Setting the child's Group runs GroupRole's Group setter, which also copies this group's
        /// Id into its GroupId.
        /// </summary>
        private void attach_GroupRoles(GroupRole entity)
        {
            this.SendPropertyChanging();
            entity.Group = this;
        }

        /// <summary>
        /// Clearing Group on a GroupRole also resets its GroupId to 0 through that setter.
        /// </summary>
        private void detach_GroupRoles(GroupRole entity)
        {
            this.SendPropertyChanging();
            entity.Group = null;
        }
    }
}
