/*
 * Maps a join row that grants one role to one group, held both as the keys GroupId and RoleId and
 * as EntityRef references. The Group and Role setters keep both ends in step: they take this row
 * out of the old parent's GroupRoles, store the new parent, add the row to its GroupRoles and copy
 * its Id into the key, or set the key to 0 when the parent is null. Once a parent is loaded or
 * assigned, the raw key setters refuse any change, so key and reference cannot disagree.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using ralmeVio.DataCore;

namespace ralmeVio.CMS.Data.Entities
{
    /// <summary>
    /// Row of dbo.GroupRoles: grants one Role to every member of one Group.
    /// </summary>
    [global::System.Data.Linq.Mapping.TableAttribute(Name = "dbo.GroupRoles")]
    public class GroupRole : INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
    {
        /// <summary>
        /// Static args with an empty property name, shared by every PropertyChanging this class
        /// raises.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _Id;

        private int _GroupId;

        private int _RoleId;

        private EntityRef<Group> _Group;

        private EntityRef<Role> _Role;

        public GroupRole()
        {
            // A default EntityRef has no loaded or assigned value, so GroupId and RoleId may be
            // set directly until Group or Role is assigned or loaded.
            this._Group = default(EntityRef<Group>);
            this._Role = default(EntityRef<Role>);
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

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_GroupId", DbType = "Int NOT NULL")]
        public int GroupId
        {
            get
            {
                return this._GroupId;
            }
            set
            {
                if ((this._GroupId != value))
                {
                    // Once Group is loaded or set, the id has to come from that object. Changing
                    // the raw key then throws ForeignKeyReferenceAlreadyHasValueException instead
                    // of leaving GroupId and Group pointing at different rows.
                    if (this._Group.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._GroupId = value;
                    this.SendPropertyChanged("GroupId");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_RoleId", DbType = "Int NOT NULL")]
        public int RoleId
        {
            get
            {
                return this._RoleId;
            }
            set
            {
                if ((this._RoleId != value))
                {
                    // The same lock as GroupId: with Role loaded or assigned, a new RoleId throws
                    // rather than disagree with Role.Id.
                    if (this._Role.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._RoleId = value;
                    this.SendPropertyChanged("RoleId");
                }
            }
        }

        /// <summary>
        /// Joins GroupId here to Group.Id; IsForeignKey marks this side as the one holding the key.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "Group_GroupRole", Storage = "_Group", ThisKey = "GroupId", OtherKey = "Id", IsForeignKey = true)]
        public Group Group
        {
            get
            {
                return this._Group.Entity;
            }
            set
            {
                Group previousValue = this._Group.Entity;
                // The second test lets the first assignment run even when it equals the current
                // entity. For example, on a new GroupRole, Group = null still marks the reference
                // as assigned and sets GroupId to 0.
                if (((previousValue != value)
                            || (this._Group.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        // The reference is cleared before the row leaves the old group's set. When
                        // the detach callback then sets Group = null, previousValue and value are
                        // both null and the reference counts as assigned, so the setter does
                        // nothing and does not recurse.
                        this._Group.Entity = null;
                        previousValue.GroupRoles.Remove(this);
                    }
                    this._Group.Entity = value;
                    if ((value != null))
                    {
                        value.GroupRoles.Add(this);
                        // The key is copied from the group as it is now, so a group that has not
                        // been inserted yet still gives 0 here.
                        this._GroupId = value.Id;
                    }
                    else
                    {
                        // A null group leaves GroupId at 0, which the NOT NULL column accepts but
                        // which matches no identity-generated group id unless one is 0.
                        this._GroupId = default(int);
                    }
                    this.SendPropertyChanged("Group");
                }
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "Role_GroupRole", Storage = "_Role", ThisKey = "RoleId", OtherKey = "Id", IsForeignKey = true)]
        public Role Role
        {
            get
            {
                return this._Role.Entity;
            }
            set
            {
                // Runs the same steps as the Group setter, but against Role.GroupRoles, and copies
                // Role.Id into RoleId.
                Role previousValue = this._Role.Entity;
                if (((previousValue != value)
                            || (this._Role.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        this._Role.Entity = null;
                        previousValue.GroupRoles.Remove(this);
                    }
                    this._Role.Entity = value;
                    if ((value != null))
                    {
                        value.GroupRoles.Add(this);
                        this._RoleId = value.Id;
                    }
                    else
                    {
                        this._RoleId = default(int);
                    }
                    this.SendPropertyChanged("Role");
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
    }
}
