/*
 * Maps support requests for LINQ to SQL, each with an optional link to a User. UserId and User are
 * two views of that key. The User setter keeps UserId and the User's Support collection in step,
 * and UserId refuses a new value once User is loaded or assigned. ReplaceUserIdWithNull queries,
 * uses the User setter to clear the link on each request of one user, and then submits.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using ralmeVio.CMS.Data.DataContext;
using ralmeVio.DataCore;

namespace ralmeVio.CMS.Data.Entities
{
    /// <summary>
    /// Row of dbo.Support: a support request, linked through the nullable UserId to the User who
    /// made it.
    /// </summary>
    [global::System.Data.Linq.Mapping.TableAttribute(Name = "dbo.Support")]
    public class Support : INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
    {
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _Id;

        /// <summary>
        /// Nullable because a request need not belong to a user; null is also what
        /// ReplaceUserIdWithNull leaves behind.
        /// </summary>
        private System.Nullable<int> _UserId;

        private EntityRef<User> _User;

        public Support()
        {
            // A default EntityRef is neither loaded nor assigned, so UserId can be set freely
            // until User is.
            this._User = default(EntityRef<User>);
        }

        /// <summary>
        /// The database makes the identity value, and AutoSync.OnInsert copies it back after the
        /// insert is submitted.
        /// </summary>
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

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_UserId", DbType = "Int")]
        public System.Nullable<int> UserId
        {
            get
            {
                return this._UserId;
            }
            set
            {
                if ((this._UserId != value))
                {
                    // With a User loaded or assigned, changing only the key would contradict the
                    // reference, so this throws.
                    if (this._User.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._UserId = value;
                    this.SendPropertyChanged("UserId");
                }
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "User_Support", Storage = "_User", ThisKey = "UserId", OtherKey = "Id", IsForeignKey = true)]
        public User User
        {
            get
            {
                return this._User.Entity;
            }
            set
            {
                User previousValue = this._User.Entity;
                // The second test lets an assignment of null to a never-loaded reference still
                // run, which marks the reference assigned and sets UserId to null.
                if (((previousValue != value)
                            || (this._User.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        // Cleared before Remove so that a call back into this setter during Remove
                        // sees nothing left to change.
                        this._User.Entity = null;
                        previousValue.Support.Remove(this);
                    }
                    this._User.Entity = value;
                    if ((value != null))
                    {
                        value.Support.Add(this);
                        // Written to the field directly, skipping the UserId setter's check; a
                        // User with Id 12 gives UserId 12, and null gives a null UserId.
                        this._UserId = value.Id;
                    }
                    else
                    {
                        this._UserId = default(System.Nullable<int>);
                    }
                    this.SendPropertyChanged("User");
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
        /// Detaches every request of the user (UserId becomes null) and submits, so the user row
        /// can then be deleted. The link is cleared through the User property, which also works
        /// when that reference is already loaded.
        /// </summary>
        public static void ReplaceUserIdWithNull(int userId)
        {
            var f = new Factory();
            // ToList reads every matching row before the loop changes any of them. For a user with
            // three requests, all three get a null UserId once submitted; a user with none leaves
            // nothing to change.
            foreach (Support item in f.FactoryContext.Support.Where(s => s.UserId == userId).ToList())
            {
                item.User = null;
            }
            Factory<DataCMSDataContext>.SubmitChanges();
        }
    }
}
