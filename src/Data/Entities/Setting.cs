/*
 * Maps a key/value setting row in dbo.Settings, scoped to a site, a section, or neither (global),
 * for LINQ to SQL. Property setters raise change events and pass old and new values of Id, SiteId,
 * SectionId, Key and Value to the action log in a fixed order. Static readers query through the
 * DataCore factories, caching lists under keys built from a type name and an id; site lists merge
 * in the global rows, and a site row wins over a global row with the same key. The NoCache
 * variants run the same queries without the cache. Write and delete helpers submit changes, then
 * or before that call RemoveFromCache, which rewrites two dependency files and drops every cache
 * key the readers build for the touched site, section and globals.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using ralmeVio.CMS.Data.DataContext;
using ralmeVio.DataCore;
using ralmeVio.DataCore.Data;
using ralmeVio.Log;
using ralmeVio.DataCore.Utils;
using ralmeVio.CMS.Data.Entities.Lookups;
using ralmeVio.Log.DTO;
using ralmeVio.Files;
using System.Web;
using System.Configuration;
using System.IO;
using System.Web.UI.WebControls;

namespace ralmeVio.CMS.Data.Entities
{
    /// <summary>
    /// A row with neither SiteId nor SectionId is a global setting that is merged into every site's
    /// list. The private On...Changing and On...Changed pairs below are the hooks the property
    /// setters call around each assignment to feed AddActionLog and CommitActionLog.
    /// </summary>
    [global::System.Serializable]
    [global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Settings")]
    public class Setting : ralmeVio.Log.DAO.ActionLogBase, System.ComponentModel.INotifyPropertyChanging, System.ComponentModel.INotifyPropertyChanged, IIdentifier<System.Guid>
    {

        /// <summary>
        /// Backing store for the primary key; OnCreated gives each new instance a fresh Guid, and a
        /// row loaded from the database overwrites it through this storage field.
        /// </summary>
        private System.Guid id;

        private System.Nullable<int> siteId;

        private System.Nullable<int> sectionId;

        private string settingsKey;

        private string settingsValue;

        /// <summary>
        /// Database-generated rowversion; LINQ to SQL fills it after insert and update and compares
        /// it for optimistic concurrency.
        /// </summary>
        private System.Data.Linq.Binary lastUpdated;

        /// <summary>
        /// Holds the related Section once it is loaded or assigned; from then on SectionId can no
        /// longer be set directly.
        /// </summary>
        private EntityRef<Section> section;

        /// <summary>
        /// Same role as section, for the related Site and the SiteId key.
        /// </summary>
        private EntityRef<Site> site;

        /// <summary>
        /// One shared args object with an empty property name is reused for every PropertyChanging
        /// event, so changing listeners are not told which property is about to change.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
        /// <summary>
        /// Runs from the constructor, so every new instance starts with a unique key.
        /// </summary>
        private void OnCreated()
        {
            // Goes through the Id setter rather than the field: the new Guid differs from the
            // empty default, so OnIdChanging logs the change from Guid.Empty and OnIdChanged
            // commits it.
            this.Id = System.Guid.NewGuid();
        }
        /// <summary>
        /// Each Changing hook records the old value (read from the property before assignment) and
        /// the incoming value; the matching Changed hook commits that entry after the field is set,
        /// so the pair must stay on both sides of the assignment.
        /// </summary>
        private void OnIdChanging(System.Guid value)
        {
            this.AddActionLog("Id", this.Id, value, ralmeVio.Log.ActionType.Modified);
        }

        private void OnIdChanged()
        {
            this.CommitActionLog("Id");
        }

        /// <summary>
        /// Logs a SiteId move, for example from null to 5, before the field changes.
        /// </summary>
        private void OnSiteIdChanging(System.Nullable<int> value)
        {
            this.AddActionLog("SiteId", this.SiteId, value, ralmeVio.Log.ActionType.Modified);
        }

        private void OnSiteIdChanged()
        {
            this.CommitActionLog("SiteId");
        }

        /// <summary>
        /// Logs a SectionId move before the field changes; assignments through the Section property
        /// skip this hook.
        /// </summary>
        private void OnSectionIdChanging(System.Nullable<int> value)
        {
            this.AddActionLog("SectionId", this.SectionId, value, ralmeVio.Log.ActionType.Modified);
        }

        private void OnSectionIdChanged()
        {
            this.CommitActionLog("SectionId");
        }

        /// <summary>
        /// Logs the old and new Key under the name "Key".
        /// </summary>
        private void OnKeyChanging(string value)
        {
            this.AddActionLog("Key", this.Key, value, ralmeVio.Log.ActionType.Modified);
        }

        private void OnKeyChanged()
        {
            this.CommitActionLog("Key");
        }

        /// <summary>
        /// Logs the old and new Value under the name "Value".
        /// </summary>
        private void OnValueChanging(string value)
        {
            this.AddActionLog("Value", this.Value, value, ralmeVio.Log.ActionType.Modified);
        }

        private void OnValueChanged()
        {
            this.CommitActionLog("Value");
        }

        /// <summary>
        /// Both references start in their default unloaded state, so HasLoadedOrAssignedValue is
        /// false and SiteId and SectionId can still be set directly.
        /// </summary>
        public Setting()
        {           
            this.section = default(EntityRef<Section>);
            this.site = default(EntityRef<Site>);
            OnCreated();
        }
        
        /// <summary>
        /// Stored in column SettingsId; UpdateCheck.Never leaves concurrency checks to the
        /// LastUpdated rowversion.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="SettingsId", Storage="id", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
        public System.Guid Id
        {
            get
            {
                return this.id;
            }
            set
            {
                // Assigning the value already held raises no events and writes no log entry.
                if ((this.id != value))
                {
                    // Order: log hook, changing event, assignment, changed event, commit; the log
                    // reads the old value, so it must run before the field is written.
                    this.OnIdChanging(value);
                    this.SendPropertyChanging();
                    this.id = value;
                    this.SendPropertyChanged("Id");
                    this.OnIdChanged();
                }
            }
        }
        
        /// <summary>
        /// Nullable foreign key to Site; null means the setting is not tied to a site.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="siteId", DbType="Int", UpdateCheck=UpdateCheck.Never)]
        public System.Nullable<int> SiteId
        {
            get
            {
                return this.siteId;
            }
            set
            {
                if ((this.siteId != value))
                {
                    // Once Site has been loaded or assigned, the key can only change through the
                    // Site property; a direct change throws
                    // ForeignKeyReferenceAlreadyHasValueException.
                    if (this.site.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.OnSiteIdChanging(value);
                    this.SendPropertyChanging();
                    this.siteId = value;
                    this.SendPropertyChanged("SiteId");
                    this.OnSiteIdChanged();
                }
            }
        }
        
        /// <summary>
        /// Nullable foreign key to Section; null means the setting is not tied to a section.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="sectionId", DbType="Int", UpdateCheck=UpdateCheck.Never)]
        public System.Nullable<int> SectionId
        {
            get
            {
                return this.sectionId;
            }
            set
            {
                if ((this.sectionId != value))
                {
                    // Same guard as SiteId: after Section is loaded or assigned, a direct key
                    // change throws.
                    if (this.section.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.OnSectionIdChanging(value);
                    this.SendPropertyChanging();
                    this.sectionId = value;
                    this.SendPropertyChanged("SectionId");
                    this.OnSectionIdChanged();
                }
            }
        }
        
        /// <summary>
        /// Required column, at most 256 characters; string comparison here and in the lookups below
        /// is case-sensitive.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="SettingsKey", Storage="settingsKey", DbType="NVarChar(256) NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
        public string Key
        {
            get
            {
                return this.settingsKey;
            }
            set
            {
                // Compares strings by value, so assigning an equal string is a no-op.
                if ((this.settingsKey != value))
                {
                    this.OnKeyChanging(value);
                    this.SendPropertyChanging();
                    this.settingsKey = value;
                    this.SendPropertyChanged("Key");
                    this.OnKeyChanged();
                }
            }
        }
        
        /// <summary>
        /// Nullable column of up to 1024 characters; SaveOrUpdate stores an empty input as null.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="SettingsValue", Storage="settingsValue", DbType="NVarChar(1024)", UpdateCheck=UpdateCheck.Never)]
        public string Value
        {
            get
            {
                return this.settingsValue;
            }
            set
            {
                if ((this.settingsValue != value))
                {
                    this.OnValueChanging(value);
                    this.SendPropertyChanging();
                    this.settingsValue = value;
                    this.SendPropertyChanged("Value");
                    this.OnValueChanged();
                }
            }
        }
        
        /// <summary>
        /// AutoSync.Always refreshes this value from the database after every insert and update;
        /// the setter has no log hooks, so version changes never reach the action log.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="lastUpdated", AutoSync=AutoSync.Always, DbType="rowversion", IsDbGenerated=true, IsVersion=true, UpdateCheck=UpdateCheck.Never)]
        public System.Data.Linq.Binary LastUpdated
        {
            get
            {
                return this.lastUpdated;
            }
            set
            {
                // Binary compares by content, so an equal version raises no events.
                if ((this.lastUpdated != value))
                {
                    this.SendPropertyChanging();
                    this.lastUpdated = value;
                    this.SendPropertyChanged("LastUpdated");
                }
            }
        }

        /// <summary>
        /// Setting this keeps both sides in step: the setting leaves the old section's Settings
        /// collection, joins the new one, and the key follows.
        /// </summary>
        [Association(Name = "Section_Setting", Storage = "section", ThisKey = "SectionId", OtherKey = "Id", IsForeignKey = true)]
        public Section Section
        {
            get
            {
                return this.section.Entity;
            }
            set
            {
                Section previousValue = this.section.Entity;
                // Also runs when the reference was never loaded or assigned, so a first assignment
                // of null still marks it assigned and clears the key.
                if (((previousValue != value)
                            || (this.section.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    // The reference is cleared before Remove so the old section's collection sees
                    // this setting already detached.
                    if ((previousValue != null))
                    {
                        this.section.Entity = null;
                        previousValue.Settings.Remove(this);
                    }
                    this.section.Entity = value;
                    if ((value != null))
                    {
                        value.Settings.Add(this);
                        // Writes the field directly: the SectionId setter would throw now that the
                        // reference is assigned, and it would also log the change; this path
                        // writes no action-log entry.
                        this.sectionId = value.Id;
                    }
                    else
                    {
                        // Assigning null detaches the setting and makes it no longer
                        // section-scoped.
                        this.sectionId = default(Nullable<int>);
                    }
                    this.SendPropertyChanged("Section");
                }
            }
        }

        /// <summary>
        /// Same two-sided update as Section, for the Site reference and SiteId.
        /// </summary>
        [Association(Name = "Site_Setting", Storage = "site", ThisKey = "SiteId", OtherKey = "Id", IsForeignKey = true)]
        public Site Site
        {
            get
            {
                return this.site.Entity;
            }
            set
            {
                Site previousValue = this.site.Entity;
                // Runs for a different site or for a reference not yet loaded or assigned.
                if (((previousValue != value)
                            || (this.site.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        this.site.Entity = null;
                        previousValue.Settings.Remove(this);
                    }
                    this.site.Entity = value;
                    if ((value != null))
                    {
                        value.Settings.Add(this);
                        // Direct field write, as for Section, bypassing the throwing guard and the
                        // log hooks.
                        this.siteId = value.Id;
                    }
                    else
                    {
                        this.siteId = default(Nullable<int>);
                    }
                    this.SendPropertyChanged("Site");
                }
            }
        }
        
        public event PropertyChangingEventHandler PropertyChanging;
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Called before each field change; raises only when a handler is attached.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }
        
        /// <summary>
        /// Unlike the changing event, this one carries the property name.
        /// </summary>
        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Returneaza toate setarile
        /// </summary>
        /// <returns>query cu setari</returns>
        public static IQueryable<Setting> AllSetting()
        {
            // Returns an unexecuted query on a new context, so callers can add Where clauses that
            // run in SQL before enumeration.
            Factory f = new Factory();
            return f.FactoryContext.Settings;
        }

        /// <summary>
        /// Returneaza setarile unui site
        /// </summary>
        /// <param name="siteId">siteId</param>
        /// <returns>Lista cu setari al unui site</returns>
        public static List<Setting> SiteSettings(int siteId)
        {
            // Result is the site's own rows plus each global row whose key the site lacks, built
            // once per site id under the key below and handed back through Copy.
            List<Setting> siteSettings = new List<Setting>();

            var cu = new CacheUtil();

            // Example: siteId 5 gives "ralmeVio.CMS.Data.Entities.Setting_SiteId5". RemoveFromCache
            // rebuilds the same format to clear it.
            string key = string.Format("{0}_SiteId{1}", typeof(Setting).FullName, siteId);

            // The lambda queries the site's rows and merges in the globals; the merged list is
            // what is stored under the key.
            var list = cu.GetFromCache(key, () =>
            {
                var lst = ralmeVio.DataCore.Factory<DataCMSDataContext>.List<Setting>(
                    new List<Criteria>{
                        new Criteria{
                            Key="SiteId",
                             Operand=Operand.Equal,
                              Value=siteId
                        }
                    });
                // Global rows are first gathered into a separate list that the merge loop walks.
                List<Setting> settings = new List<Setting>();
                //
                // Adauga setarile globale
                //
                foreach (Setting i in ApplicationSettings())
                {
                    settings.Add(i);
                }
                //
                //verifica daca exista i setarile globale
                //nu adauga setarile duplicate
                //atentie trebuie suprascris cu setarile locale ale site-ului
                //
                foreach (Setting appSetting in settings)
                {
                    // Example: site 5 has Theme=dark and globals hold Theme=light and Lang=en;
                    // Theme stays dark and Lang=en is appended. Two site rows sharing a key make
                    // SingleOrDefault throw; a second global with a key already added is skipped.
                    if (lst.SingleOrDefault(s => s.Key.Equals(appSetting.Key)) == null)
                        lst.Add(appSetting);
                }
                return lst;
            });

            // Callers get a list from Copy rather than the list object held under the key.
            siteSettings = list.Copy();

            return siteSettings;
        }

        /// <summary>
        /// Returneaza o setare din site pe baza cheii
        /// </summary>
        /// <param name="siteId">Id-ul site-ului</param>
        /// <param name="settingKey"> cheia</param>
        /// <returns>string</returns>
        public static string SiteSettings(int siteId, string settingKey)
        {
            // Reads through the cached SiteSettings, so the value reflects site-over-global
            // precedence, and the lookup by key goes through the list's Key method.
            return SiteSettings(siteId).Key(settingKey);
        }

        #region Site no cache
        /// <summary>
        /// Returneaza setarile unui site
        /// </summary>
        /// <param name="siteId">siteId</param>
        /// <returns>Lista cu setari al unui site</returns>
        public static List<Setting> SiteSettingsNoCache(int siteId)
        {
            // Same merge as SiteSettings, read straight from the database each call, with globals
            // from ApplicationSettingsNoCache.
            List<Setting> siteSettings = new List<Setting>();
            var lst = ralmeVio.DataCore.Factory<DataCMSDataContext>.List<Setting>(
                    new List<Criteria>{       
                        new Criteria{
                            Key="SiteId",
                             Operand=Operand.Equal,
                              Value=siteId
                        }
                    });
            List<Setting> settings = new List<Setting>();
            //
            // Adauga setarile globale
            //
            foreach (Setting i in ApplicationSettingsNoCache())
            {
                settings.Add(i);
            }
            //
            //verifica daca exista i setarile globale
            //nu adauga setarile duplicate
            //atentie trebuie suprascris cu setarile locale ale site-ului
            //
            foreach (Setting appSetting in settings)
            {
                // Same precedence rule: a global is added only when no site row has its key, and
                // duplicate site keys make SingleOrDefault throw.
                if (lst.Where(s => s.Key.Equals(appSetting.Key)).SingleOrDefault() == null)
                    lst.Add(appSetting);
            }

            siteSettings = lst.Copy();
           
            return siteSettings;
        }
        #endregion Site no cache

        #region Setari Sectiune

        /// <summary>
        /// Returneaza setarile asociate unei sectiuni
        /// </summary>
        /// <param name="sectionId">sectionId</param>
        /// <returns>coleciton of settings</returns>
        public static List<Setting> SectionSettings(int sectionId)
        {
            // Only the section's own rows; unlike SiteSettings, no global rows are merged in.
            var lst = new List<Setting>();
            var cu = new CacheUtil();

            // Example: sectionId 12 gives "ralmeVio.CMS.Data.Entities.Setting_SectionId12".
            string key = string.Format("{0}_SectionId{1}",
                typeof(Setting).FullName,
                sectionId);

            // Cached per section id; RemoveFromCache clears this key by the same format when that
            // section's settings change.
            var list = cu.GetFromCache(key, () =>
            {
                var l = ralmeVio.DataCore.Factory<DataCMSDataContext>.List<Setting>(
                    new List<Criteria>{
                        new Criteria{
                            Key="SectionId",
                             Operand=Operand.Equal,
                              Value=sectionId
                        }
                });
                return l;
            });

            lst = list.Copy();

            return lst;
        }

        /// <summary>
        /// Returneaza setarile asociate unei sectiuni
        /// </summary>
        /// <param name="sectionId">sectionId</param>
        /// <returns>coleciton of settings</returns>
        public static List<Setting> SectionSettingsNoCache(int sectionId)
        {
            // Uncached form of SectionSettings, returning the factory's list as is.
            var list = ralmeVio.DataCore.Factory<DataCMSDataContext>.List<Setting>(
                    new List<Criteria>{
                        new Criteria{
                            Key="SectionId",
                             Operand=Operand.Equal,
                              Value=sectionId
                        }
                });
            return list;
        }

        #endregion Setari Sectiune

        /// <summary>
        /// Returneaza setarile aplicatiei
        /// </summary>
        /// <returns>application settings</returns>
        public static List<Setting> ApplicationSettings()
        {
            // Reads the settings stored with neither a section nor a site through one cache entry
            // shared by all sites.
            var lst = new List<Setting>();
            //
            // accesul in baza de date se va face
            // numai daca in cache nu exita setarile
            var cu = new CacheUtil();
            // Gives "ApplicationSettings_ralmeVio.CMS.Data.Entities.Setting". Every RemoveFromCache
            // call clears this entry.
            string key = string.Format("ApplicationSettings_{0}", typeof(Setting).FullName);
            var list = cu.GetFromCache(key, () =>
            {
                // Both criteria pass the string "NULL" as their value, one for SectionId and one
                // for SiteId.
                var l = ralmeVio.DataCore.Factory<DataCMSDataContext>.List<Setting>(
                   new List<Criteria>{
                        new Criteria{
                            Key="SectionId",
                             Operand=Operand.Equal,
                              Value="NULL"
                        },
                        new Criteria{
                            Key="SiteId",
                             Operand=Operand.Equal,
                              Value="NULL" }
                    });

                return l;                
            });

            // Returned through Copy, like the other cached readers.
            lst = list.Copy();
            return lst;
        }

        /// <summary>
        /// Returneaza setarile aplicatiei
        /// </summary>
        /// <returns>application settings</returns>
        public static List<Setting> ApplicationSettingsNoCache()
        {
            var lst = new List<Setting>();
            // Same criteria as ApplicationSettings, queried on each call without the cache.
            var l = ralmeVio.DataCore.Factory<DataCMSDataContext>.List<Setting>(
               new List<Criteria>{
                        new Criteria{
                            Key="SectionId",
                             Operand=Operand.Equal,
                              Value="NULL"
                        },
                        new Criteria{
                            Key="SiteId",
                             Operand=Operand.Equal,
                              Value="NULL"
                        }
                });
            lst = l.Copy();

            return lst;
        }

        /// <summary>
        /// Returneaza toate Setting-urile
        /// </summary>
        /// <returns>list of settings</returns>
        public static IEnumerable SettingsList()
        {
            // A new context per call; ToList runs the query at once and returns anonymous rows
            // with the Id as text.
            Factory factory = new Factory();

            // Site and Section are navigations in a translated query, so a row without a site or
            // section gets a null name, not an exception.
            return (from s in factory.FactoryContext.Settings
                    select new
                    {
                        Id = s.Id.ToString(),
                        SiteName = s.Site.Name,
                        SectionName = s.Section.Title,
                        Key = s.Key
                    }).ToList();
        }

        /// <summary>
        /// Afiseaza lista cu setarile identificate dupa SiteId si settingsKey
        /// </summary>
        /// <param name="siteId">SiteId</param>
        /// <param name="settkey">SettingsKey</param>
        /// <returns>lista </returns>
        public static IEnumerable SettingsListBySiteAndSettingsKey(string siteId, string settkey)
        {
            Factory factory = new Factory();
            // Four cases by which filters are non-empty: site only, key only, neither (all rows
            // via SettingsList), both. Example: ("5", "") gives rows with SiteId 5. Text that is
            // not a number makes int.Parse throw, and a null siteId takes the last branch.
            if (siteId != string.Empty && settkey == string.Empty)
            {
                return (from s in factory.FactoryContext.Settings
                        where s.SiteId == int.Parse(siteId)
                        select new
                        {
                            Id = s.Id.ToString(),
                            SiteName = s.Site.Name,
                            SectionName = s.Section.Title,
                            Key = s.Key
                        }).ToList();
            }
            else if (siteId == string.Empty && settkey != string.Empty)
            {
                // Matches the key exactly across every site and section.
                return (from s in factory.FactoryContext.Settings
                        where (s.Key == settkey)
                        select new
                        {
                            Id = s.Id.ToString(),
                            SiteName = s.Site.Name,
                            SectionName = s.Section.Title,
                            Key = s.Key
                        }).ToList();
            }
            else if (siteId == string.Empty && settkey == string.Empty)
            {
                return SettingsList();
            }
            else
            {
                // Both filters given: rows of that site with that exact key.
                return (from s in factory.FactoryContext.Settings
                        where s.Key == settkey && s.SiteId == int.Parse(siteId)
                        select new
                        {
                            Id = s.Id.ToString(),
                            SiteName = s.Site.Name,
                            SectionName = s.Section.Title,
                            Key = s.Key
                        }).ToList();
            }
        }

        /// <summary>
        /// Afiseaza lista cu setarile identificate dupa SectionId si settingsKey
        /// </summary>
        /// <param name="sectionId">SectionId</param>
        /// <param name="settkey">SettingsKey</param>
        /// <returns>lista </returns>
        public static IEnumerable SettingsListBySectionAndSettingsKey(string sectionId, string settkey)
        {
            // Same four cases as the site version, filtering on SectionId; non-numeric sectionId
            // text makes int.Parse throw.
            Factory factory = new Factory();
            if (sectionId != string.Empty && settkey == string.Empty)
            {
                return (from s in factory.FactoryContext.Settings
                        where s.SectionId == int.Parse(sectionId)
                        select new
                        {
                            Id = s.Id.ToString(),
                            SiteName = s.Site.Name,
                            SectionName = s.Section.Title,
                            Key = s.Key
                        }).ToList();
            }
            else if (sectionId == string.Empty && settkey != string.Empty)
            {
                // Key-only filter, across all sites and sections.
                return (from s in factory.FactoryContext.Settings
                        where (s.Key == settkey)
                        select new
                        {
                            Id = s.Id.ToString(),
                            SiteName = s.Site.Name,
                            SectionName = s.Section.Title,
                            Key = s.Key
                        }).ToList();
            }
            else if (sectionId == string.Empty && settkey == string.Empty)
            {
                return SettingsList();
            }
            else
            {
                // Both filters given: rows of that section with that exact key.
                return (from s in factory.FactoryContext.Settings
                        where s.Key == settkey && s.SectionId == int.Parse(sectionId)
                        select new
                        {
                            Id = s.Id.ToString(),
                            SiteName = s.Site.Name,
                            SectionName = s.Section.Title,
                            Key = s.Key
                        }).ToList();
            }
        }
        
        /// <summary>
        /// Returneaza lista cu adresele de email, inclusiv adresa "default" (site, fara prefix)
        /// </summary>
        /// <param name="CurrentSiteId">SiteId curent</param>
        /// <param name="to">Prefixul "To"</param>
        /// <param name="cc">Prefixul "Cc"</param>
        /// <param name="bcc">Prefixul "Bcc"</param>
        public static IEnumerable GetSiteEmails(int CurrentSiteId, string to, string cc, string bcc)
        {
            // Reads the site-level rows for the three given keys; SingleOrDefault gives null when
            // a key is missing and throws when the site has two rows for one key.
            Factory factory = new Factory();
            Setting sTo = factory.FactoryContext.Settings.Where(s => s.SiteId.Equals(CurrentSiteId) && s.Key.Equals(to)).SingleOrDefault();
            Setting sCc = factory.FactoryContext.Settings.Where(s => s.SiteId.Equals(CurrentSiteId) && s.Key.Equals(cc)).SingleOrDefault();
            Setting sBcc = factory.FactoryContext.Settings.Where(s => s.SiteId.Equals(CurrentSiteId) && s.Key.Equals(bcc)).SingleOrDefault();

            // One row per section on the site's pages whose module type class name is ContactBase:
            // its own to, cc and bcc settings, plus the site rows as d-prefixed defaults.
            var values = (from f in factory.FactoryContext.Sections
                          where f.Page.SiteId == CurrentSiteId && f.ModuleType.ClassName == "ContactBase"
                          select new
                          {
                              Pagina = f.Page.Title,
                              Sectiune = f.Title,
                              IdSectiune = f.Id.ToString(),
                              To = f.Settings.Where(a => a.Key.Equals(to)).SingleOrDefault(),
                              Cc = f.Settings.Where(a => a.Key.Equals(cc)).SingleOrDefault(),
                              Bcc = f.Settings.Where(a => a.Key.Equals(bcc)).SingleOrDefault(),
                              dTo = sTo,
                              dCc = sCc,
                              dBcc = sBcc,
                          }).ToList();
            // The first row has blank page and section and the site rows in both column sets. It
            // has the query's anonymous type only because names, order and types all match;
            // changing either projection breaks the Insert.
            values.Insert(0, new { Pagina = "", Sectiune = "", IdSectiune = "", To = sTo, Cc = sCc, Bcc = sBcc, dTo = sTo, dCc = sCc, dBcc = sBcc});
            return values;
        }

        /// <summary>
        /// Selecteaza o setare identificate dupa SiteId si SettingsKey
        /// </summary>
        /// <param name="iSiteID">SiteId</param>
        /// <param name="sSettingsKey">SettingsKey</param>
        /// <returns></returns>
        public static Setting SelSettingBySiteIdSettingsKey(int iSiteID, string sSettingsKey)
        {
            // Site-scoped row only (section rows of the site are not matched); with several
            // matches the first one returned by the database wins.
            var query = AllSetting();
            query = query.Where(s => s.SiteId == iSiteID && s.Key == sSettingsKey);
            return query.FirstOrDefault();
        }
        /// <summary>
        /// Selecteaza o setare identificate dupa SiteId si SettingsKey
        /// </summary>
        /// <param name="iSiteID">SiteId</param>
        /// <param name="sSettingsKey">SettingsKey</param>
        /// <param name="sSettingsValue"></param>
        /// <returns></returns>
        public static Setting SelSettingBySiteIdSettingsKeySettingsValue(int iSiteID, string sSettingsKey, string sSettingsValue)
        {
            var query = AllSetting();
            // Matches a site row or a section row on one of the site's pages; the first match is
            // returned. A null value matches a row whose value is null.
            query = query.Where(s => (s.SiteId == iSiteID || s.Section.Page.SiteId == iSiteID) && s.Key == sSettingsKey && (s.Value == sSettingsValue || (sSettingsValue == null && s.Value == null)));
            return query.FirstOrDefault();
        }

        /// <summary>
        /// Selecteaza o setare identificate dupa SectionId si SettingsKey
        /// </summary>
        /// <param name="iSectionID">SectionId</param>
        /// <param name="sSettingsKey">SettingsKey</param>
        /// <returns></returns>
        public static Setting SelSettingBySectionIdSettingsKey(int iSectionID, string sSettingsKey)
        {
            var query = AllSetting();
            // Section-scoped lookup; returns null when the section has no row with this key.
            query = query.Where(s => s.SectionId == iSectionID && s.Key == sSettingsKey);
            return query.FirstOrDefault();
        }
        
        /// <summary>
        /// Selecteaza un singur Setting dupa Id
        /// </summary>
        /// <param name="Setid"></param>
        /// <returns>object</returns>
        public static Setting GetSettingById(Guid Setid)
        {
            // Loads through the shared Factory of DataCMSDataContext, the same one the save and
            // delete helpers submit through.
            return ralmeVio.DataCore.Factory<DataCMSDataContext>.GetEntity<Setting, Guid>(Setid);
        }

        /// <summary>
        /// Selecteaza Setarile identificate dupa SiteId
        /// </summary>
        /// <param name="siteId">SiteId</param>
        /// <returns>lista </returns>
        public static List<Setting> GetSettingsBySiteId(int siteId)
        {
            // Only rows stored with this site id: no globals, no section rows, and no cache.
            Factory dataFactory = new Factory();
            return (from s in dataFactory.FactoryContext.Settings
                    where s.SiteId == siteId
                    select s).ToList();
        }

        /// <summary>
        /// Collects the distinct values of a key across the site and the sections on its pages, one
        /// list item per value. Example: value blue first found on section 7 titled Header of page
        /// alias home gives text "Page:home,Section:Header,Key:Color" and value blue.
        /// </summary>
        public static List<ListItem> GetSimilarSettingsBySiteIdAndSettingKey(int siteId, string sKey)
        {
            Factory dataFactory = new Factory();
            List<ListItem> ltSettings = new List<ListItem>();
            List<string> getSettings = (from s in dataFactory.FactoryContext.Settings
                                        where (s.SiteId.HasValue && s.SiteId.Value.Equals(siteId) || s.SectionId.HasValue && s.Section.Page.SiteId.Equals(siteId)) && s.Key.Equals(sKey)
                                        select s.Value).Distinct().ToList();
            // Each value is traced back to its first row with the same site-or-section filter, so
            // the label names where that value is stored.
            for (int i = 0; i < getSettings.Count(); i++)
            {
                Setting st = SelSettingBySiteIdSettingsKeySettingsValue(siteId, sKey, getSettings[i]);
                // A section row loads its section twice per item; a site row names the site from
                // siteId.
                ltSettings.Add(new ListItem(st.SectionId.HasValue ? string.Format("Page:{0},Section:{1},Key:{2}", Section.GetSectionById(st.SectionId.Value).Page.PageAlias, Section.GetSectionById(st.SectionId.Value).Title, st.Key) : string.Format("Site:{0},key:{1}", Site.GetSiteById(siteId).Name, st.Key), st.Value));
            }
            // Sorted by label text with culture-aware string comparison.
            ltSettings.Sort((a, b) =>
            {
                return a.Text.CompareTo(b.Text);
            });
            return ltSettings;
        }
        /// <summary>
        /// Selecteaza un singur setting Nou dupa Id
        /// </summary>
        /// <param name="siteId"></param>
        /// <param name="key"></param>
        /// <returns>object</returns>
        public static Setting GetSettingOrNewBySiteIdAndKey(int siteId, string key)
        {
            // The existence check uses its own context, but the returned entity comes from the
            // shared factory whose SubmitChanges the save helpers call. A new entity has an empty
            // Key, which is how callers tell the two apart.
            var factory = new Factory();
            var setting = factory.FactoryContext.Settings.Where(x => x.SiteId == siteId && x.Key == key).FirstOrDefault();
            if (setting == null)
                return ralmeVio.DataCore.Factory<DataCMSDataContext>.GetNewEntity<Setting, Guid>();
            else
                return ralmeVio.DataCore.Factory<DataCMSDataContext>.GetEntity<Setting, Guid>(setting.Id);
        }

        /// <summary>
        /// Selecteaza un singur setting Nou dupa Id
        /// </summary>
        /// <param name="sectionId"></param>
        /// <param name="key"></param>
        /// <returns>object</returns>
        public static Setting GetSettingOrNewBySectionIdAndKey(int sectionId, string key)
        {
            var factory = new Factory();
            // Same lookup-or-new rule for a section and key.
            var setting = factory.FactoryContext.Settings.Where(s => s.SectionId == sectionId && s.Key == key).FirstOrDefault();
            if (setting == null)
                return ralmeVio.DataCore.Factory<DataCMSDataContext>.GetNewEntity<Setting, Guid>();
            else
                return ralmeVio.DataCore.Factory<DataCMSDataContext>.GetEntity<Setting, Guid>(setting.Id);
        }

        public static string GetValueBySectionAndKey(int sectionId, string key)
        {
            var factory = new Factory();
            // Null both when there is no row and when the row's value is null.
            return factory.FactoryContext.Settings.Where(s=>s.SectionId == sectionId && s.Key == key).Select(s=>s.Value).FirstOrDefault();
        }
        /// <summary>
        /// Selecteaza tipul de pagina pentru la Details. Daca este diferita de Property, verifica daca in pagina exita vreun setting "DetailsPageType" setat varianta diferita de Property.
        /// </summary>
        /// <param name="pageId"></param>
        /// <returns>Details page type: "Property", "Subscribe", "Photo"</returns>
        public static string GetDetailsPageTypeSetting(int pageId, string key)
        {
            // Scans every section of the page, comparing keys case-insensitively; the last
            // matching section wins. Example: sections with Photo and then Subscribe give
            // Subscribe. A missing page, no match or an empty value gives Property.
            string type = string.Empty;
            Page pg = Page.GetPageById(pageId);
            if (pg != null)
            {
                foreach (Section se in pg.PageSections) //parcurg sectionile paginii curente
                {
                    foreach (SettingModel s in se.SectionSettings)
                    {
                        if (s.Key.Equals(key, StringComparison.InvariantCultureIgnoreCase)) type = s.Value;//arata tipul de pagina
                    }
                }
            }
            if (string.IsNullOrEmpty(type))
            {
                type = PageType.Property.ToString();
            }
            return type;
        }
        /// <summary>
        /// Referencea a fisierului de dependesa
        /// </summary>
        private static string StorageFile
        {
            get
            {
                // During a web request the configured path is mapped under the site root.
                // Otherwise a per-machine key (name plus "_Local_" plus machine name) is tried,
                // then the "_Local" key; the result is null when neither is set.
                if(HttpContext.Current != null)
                    return HttpContext.Current.Server.MapPath(ConfigurationManager.AppSettings["CountListingsDependencyFile"]);
                string key = "CountListingsDependencyFile";
                string path = ConfigurationManager.AppSettings[key + "_Local_" + Environment.MachineName];
                if (string.IsNullOrEmpty(path))
                    path = ConfigurationManager.AppSettings[key + "_Local"];
                return path;
            }
        }

        /// <summary>
        /// Overwrites both dependency files with a single newline. Any exception, such as a null
        /// path or a missing folder, is logged through ObjectDumper.Error and swallowed, and when
        /// the first write fails the second is skipped.
        /// </summary>
        public static void RefreshStorageFile()
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(StorageFile))
                {
                    sw.WriteLine();
                    sw.Close();
                }
                using (StreamWriter sw = new StreamWriter(RewriteStorageFile))
                {
                    sw.WriteLine();
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                ralmeVio.DataCore.ObjectDumper.Error(ex);
            }
           
        }

        private static string RewriteStorageFile
        {
            get
            {
                // Same mapping as StorageFile during a request; outside one the configured value
                // is used as is, with no per-machine fallback.
                if (HttpContext.Current != null)
                    return HttpContext.Current.Server.MapPath(ConfigurationManager.AppSettings["RewriteRulesFileDependency"]);
                return ConfigurationManager.AppSettings["RewriteRulesFileDependency"];
            }
        }

        /// <summary>
        /// Salveaza sau updateaza o setare
        /// </summary>
        /// <param name="setId">*(Guid.Empty)Id-ul setarii</param>
        /// <param name="siteId">*(int.MinValue)Id-ul site-ului</param>
        /// <param name="sectionId">*(int.MinValue)Id-ul sectiunii</param>
        /// <param name="key">*(Empty)Cheia</param>
        /// <param name="value">*(Empty)Valoarea</param>
        public static void SaveOrUpdate(Guid setId, string siteId, string sectionId, string key, string value)
        {
            // Empty or non-numeric ids parse to 0, which stores null. Example: siteId "5" and
            // sectionId "" give SiteId 5 and SectionId null; "0" and "0" give a global setting.
            int _siteId = 0;
            int _sectionId = 0;
            int.TryParse(siteId, out _siteId);
            int.TryParse(sectionId, out _sectionId);//global tb sa aiba sectionId=0 si siteId=0

            // The cache is cleared before saving, using the parsed ids. For a global setting the
            // section and site keys end in "0", for example
            // "ralmeVio.CMS.Data.Entities.Setting_SectionId0".
            RemoveFromCache(setId, _sectionId, _siteId);
            //
            //   Returneaza fie o setare noua fie o seetare existenta
            //
            Setting setting = ralmeVio.DataCore.Factory<DataCMSDataContext>.GetEntityOrNew<Setting, Guid>(setId);
            //
            //   In cazul in care nu este transmis siteId si sectionId ele nu se vor salva
            //
            if (_siteId != 0)
                setting.SiteId = _siteId;
            else
                setting.SiteId = null;
            if (_sectionId != 0)
                setting.SectionId = _sectionId;
            else
                setting.SectionId = null;
            setting.Key = key; 
            // Both an empty string and null store null.
            if (value != string.Empty)
                setting.Value = value;
            else
                setting.Value = null;
            //
            // Executa insert sau update
            //
            ralmeVio.DataCore.Factory<DataCMSDataContext>.SubmitChanges();
            //
            // salveaza logurile
            setting.Save();
        }
        /// <summary>
        /// An empty Key marks the entity as new, so SiteId and Key are set only then; the value is
        /// stored as given, an empty string included.
        /// </summary>
        public static void SaveOrUpdateBySiteIdAndKey(int siteId, string key, string value)
        {
            Setting setting = GetSettingOrNewBySiteIdAndKey(siteId, key);
            if (string.IsNullOrEmpty(setting.Key))
            {
                setting.SiteId = siteId;
                setting.Key = key;
            }
            setting.Value = value;
            ralmeVio.DataCore.Factory<DataCMSDataContext>.SubmitChanges();
            // The cache is cleared after the submit, so a failed submit leaves it unchanged. The
            // null section id formats as "ralmeVio.CMS.Data.Entities.Setting_SectionId".
            RemoveFromCache(setting.Id, null, siteId);
        }
        /// <summary>
        /// Section counterpart of SaveOrUpdateBySiteIdAndKey.
        /// </summary>
        public static void SaveBySectionIdAndKey(int sectionId, string key, string value)
        {
            Setting setting = GetSettingOrNewBySectionIdAndKey(sectionId, key);
            if (string.IsNullOrEmpty(setting.Key))
            {
                setting.SectionId = sectionId;
                setting.Key = key;
            }
            setting.Value = value;
            ralmeVio.DataCore.Factory<DataCMSDataContext>.SubmitChanges();
            // Example: section 12 with a null site clears only section 12's keys and the globals;
            // neither prefix sweep runs, so merged site lists are left untouched.
            RemoveFromCache(setting.Id, sectionId, null);
        }
        /// <summary>
        /// Salveaza  o setare; insert sau update
        /// </summary>
        /// <param name="bInsertOrUpdate">1)</param>
        public void Save(bool bInsertOrUpdate)
        {
            // A true argument queues this instance for insert; false assumes it is already tracked
            // and only submits.
            Factory fc = new Factory();
            if (bInsertOrUpdate)
            {
                fc.FactoryContext.Settings.InsertOnSubmit(this);
            }
            ralmeVio.DataCore.Factory<DataCMSDataContext>.SubmitChanges();
            // Cache is cleared after the submit with the setting's current ids.
            RemoveFromCache(this.Id, this.SectionId, this.SiteId);
            this.SetObjectId(this.Id);
            AddLogsToCurrentTransaction();
            // Salvez sectiunea; Ma asigur ca e salvat
            if (this.Section != null)
                this.Section.save();
            if (this.Site != null)
                this.Site.Save();
        }

        /// <summary>
        /// Attaches pending action-log entries to the current transaction for this setting's id; it
        /// does not write the row.
        /// </summary>
        internal void Save()
        {
            this.SetObjectId(this.Id);
            AddLogsToCurrentTransaction();
        }


        /// <summary>
        /// Curata cache-ul cu setarii site = sectionId sau global = null
        /// </summary>
        /// <param name="settingsId">SettingsId</param>
        /// <param name="sectionId">pentru sectiuni = !null</param>
        private static void RemoveFromCache(Guid settingsId, int? sectionId, int? siteId)
        {
            // The dependency files are rewritten first. Then the entries are dropped: globals,
            // the given section and the given site, as Setting and as SettingModel lists. A null
            // id clears a key with an empty suffix. A site or global value also reaches every
            // section's merged list, and a global one (no site, no section, or both 0) every site's.
            RefreshStorageFile();
            // Each key matches the format of one cached reader in this class.
            CacheUtil cu = new CacheUtil();
            string key = string.Format("ApplicationSettings_{0}", typeof(Setting).FullName);
            cu.RemoveFromCache(key);
            key = string.Format("{0}_SectionId{1}", typeof(Setting).FullName, sectionId);
            cu.RemoveFromCache(key);
            key = string.Format("{0}_SiteId{1}", typeof(Setting).FullName, siteId);
            cu.RemoveFromCache(key);
            cu.RemoveFromCache(string.Format("{0}_SectionId{1}", typeof(SettingModel).FullName, sectionId));
            cu.RemoveFromCache(string.Format("{0}_SectionSettings_SectionId:{1}", typeof(SettingModel).FullName, sectionId));
            cu.RemoveFromCache(string.Format("{0}_SiteId{1}", typeof(SettingModel).FullName, siteId));
            // Example: site 5 with null section gives 5 not 0, so every SettingModel section list
            // is dropped; null site with section 12 gives false on both sides, so none are.
            if ((siteId ?? 0) != 0 || (sectionId ?? 0) == 0)
                cu.RemoveFromCacheStartingWith(string.Format("{0}_SectionSettings_SectionId:", typeof(SettingModel).FullName));
            // Example: a global save (null or 0 for both) drops every Setting and SettingModel
            // site list, since each of them has the globals merged in.
            if ((siteId ?? 0) == 0 && (sectionId ?? 0) == 0)
            {
                cu.RemoveFromCacheStartingWith(string.Format("{0}_SiteId", typeof(Setting).FullName));
                cu.RemoveFromCacheStartingWith(string.Format("{0}_SiteId", typeof(SettingModel).FullName));
            }
        }

        /// <summary>
        /// Returneaza un clon al entitatii curente
        /// </summary>
        /// <returns>Clon of the ObjectCore</returns>
        public Setting Clone()
        {
            // Shallow copy: the clone keeps the same Id, shares the Section and Site references
            // through the copied EntityRef values, and copies the event delegates, so the
            // original's subscribers also hear the clone.
            return (Setting)this.MemberwiseClone();
        }

        /// <summary>
        /// Stearge o setare identificata dupa primary key(Id)
        /// </summary>
        /// <param name="id"></param>
        public static void DelSetting(Guid id)
        {
            // A missing id does nothing; the cache is cleared before the delete is submitted.
            Setting st = GetSettingById(id);
            if (st != null)
            {
                RemoveFromCache(id, st.SectionId, st.SiteId);
                ralmeVio.DataCore.Factory<DataCMSDataContext>.Remove(st);
                ralmeVio.DataCore.Factory<DataCMSDataContext>.SubmitChanges();
            }
        }

        /// <summary>
        /// Stearge un setting identificat dupa SettingKey si SiteId
        /// </summary>
        /// <param name="siteId">int</param>
        /// <param name="key">string</param>
        public static void DelSettingBySiteIdAndKey(int siteId,string key)
        {
            // Lookup uses the same site-and-key rule as GetSettingOrNewBySiteIdAndKey; the cache
            // is cleared after the submit with a null section.
            Setting s = GetSettingOrNewBySiteIdAndKey(siteId, key);
            ralmeVio.DataCore.Factory<DataCMSDataContext>.Remove(s);
            ralmeVio.DataCore.Factory<DataCMSDataContext>.SubmitChanges();
            RemoveFromCache(s.Id, null, siteId);
        }
        /// <summary>
        /// Delete section settings
        /// </summary>
        /// <param name="iSectionID">sectionId</param>
        public static void DelSectionSettings(int iSectionID)
        {
            // Each matching row is cleared from cache, removed and submitted on its own, so a
            // failure partway leaves the earlier rows deleted.
            var query = AllSetting();
            query = query.Where(s => s.SectionId == iSectionID);
            foreach (Setting s in query)
            {
                if (s != null)
                {
                    RemoveFromCache(s.Id, s.SectionId, s.SiteId);
                    ralmeVio.DataCore.Factory<DataCMSDataContext>.Remove(s);
                    ralmeVio.DataCore.Factory<DataCMSDataContext>.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// Returneaza setarea pentru link-uri letter to investment page
        /// </summary>
        /// <param name="siteId">siteId</param>
        /// <returns>true or false</returns>
        public static bool RedirectDetailsLinkToPropertyWebsite(int siteId)
        {
            // Reads the merged site list, so a global value applies when the site has none; a
            // missing, null or non-boolean value gives false, and TryParse accepts true in any
            // letter case.
            bool returnValue = false;
            bool.TryParse(Setting.SiteSettings(siteId).Key("RedirectDetailsLinkToPropertyWebsite"), out returnValue);
            return returnValue;
        }

        /// <summary>
        /// Salveaza  o setare; insert sau update
        /// </summary>
        public void SaveSettingForGenerator(bool insertOrUpdate)
        {
            // Unlike Save(bool), clears no cache and writes no action log.
            Factory fc = new Factory();
            if (insertOrUpdate)
            {
                fc.FactoryContext.Settings.InsertOnSubmit(this);
            }
            ralmeVio.DataCore.Factory<DataCMSDataContext>.SubmitChanges();
        }

        public void SaveSettingForGenerator()
        {
            Factory fc = new Factory();
            // Inserts only a setting whose Id is not stored yet; the constructor always sets a new
            // Guid, so a new setting never has Guid.Empty.
            if (!fc.FactoryContext.Settings.Any(s => s.Id == this.Id))
            {
                fc.FactoryContext.Settings.InsertOnSubmit(this);
            }
            ralmeVio.DataCore.Factory<DataCMSDataContext>.SubmitChanges();
        }

        public static void SaveSettingForGenerator(Setting setting)
        {
            Factory fc = new Factory();
            // Inserts the given setting only when its Id is not stored yet, then submits through
            // the shared factory; no cache or log step follows.
            if (!fc.FactoryContext.Settings.Any(s => s.Id == setting.Id))
            {
                fc.FactoryContext.Settings.InsertOnSubmit(setting);
            }
            ralmeVio.DataCore.Factory<DataCMSDataContext>.SubmitChanges();
        }

        #region GetSiteSettings
        /// <summary>
        /// Get site settings
        /// </summary>
        /// <param name="siteId">siteId</param>
        /// <returns>Lista cu setari al unui site</returns>
        public static List<SettingModel> GetSiteSettings(int siteId)
        {
            // Same site-over-global merge as SiteSettings, but as SettingModel pairs of Key and
            // Value only, cached under the SettingModel type name so it never shares an entry with
            // the Setting lists.
            var settingsList = new List<SettingModel>();

            var cu = new CacheUtil();

            string key = string.Format("{0}_SiteId{1}", typeof(SettingModel).FullName, siteId);

            var list = cu.GetFromCache(key, () =>
            {
                var lst = ralmeVio.DataCore.Factory<DataCMSDataContext>.List<Setting>(
                    new List<Criteria>{
                        new Criteria{
                            Key="SiteId",
                             Operand=Operand.Equal,
                              Value=siteId
                        }
                    });

                //aici se face conversie de la Entity la Model
                var settings = lst.Select(s => new SettingModel { Key = s.Key, Value = s.Value }).ToList();

                //
                // Adauga setarile globale
                //
                var appSettingsList = new List<SettingModel>();
                foreach (Setting i in ApplicationSettings())
                {
                    appSettingsList.Add(new SettingModel { Key = i.Key, Value = i.Value });
                }
                //
                //verifica daca exista i setarile globale
                //nu adauga setarile duplicate
                //atentie trebuie suprascris cu setarile locale ale site-ului
                //
                foreach (var appSetting in appSettingsList)
                {
                    // Key match is case-sensitive; two site rows with the same key make
                    // SingleOrDefault throw.
                    if (settings.Where(s => s.Key.Equals(appSetting.Key)).SingleOrDefault() == null)
                        settings.Add(new SettingModel { Key = appSetting.Key, Value = appSetting.Value });
                }
                return settings;
            });
            settingsList = list.Copy();

            return settingsList;
        }
        #endregion GetSiteSettings

        #region GetSectionSettings
        /// <summary>
        /// Returneaza setarile asociate unei sectiuni
        /// </summary>
        /// <param name="sectionId">sectionId</param>
        /// <returns>coleciton of settings</returns>
        public static List<SettingModel> GetSectionSettings(int sectionId)
        {
            // Section rows only, as Key and Value pairs, with no globals merged.
            var settingsList = new List<SettingModel>();
            var cu = new CacheUtil();

            // Cleared by RemoveFromCache through the SettingModel section key built from the same
            // id.
            string key = string.Format("{0}_SectionId{1}", typeof(SettingModel).FullName, sectionId);
            var list = cu.GetFromCache(key, () =>
            {
                var lst = ralmeVio.DataCore.Factory<DataCMSDataContext>.List<Setting>(
                     new List<Criteria>{
                        new Criteria{
                            Key="SectionId",
                             Operand=Operand.Equal,
                              Value=sectionId
                        }
                    });
                // The entities are reduced to Key and Value before caching, so section and site
                // identity are not kept.
                var settings = lst.Select(s => new SettingModel { Key = s.Key, Value = s.Value }).ToList();
                return settings;
            });
            // Returned through Copy rather than as the list held under the key.
            settingsList = list.Copy();

            return settingsList;
        }
        #endregion GetSectionSettings
    }
}
