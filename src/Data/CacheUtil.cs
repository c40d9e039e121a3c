/*
 * Runs a per-site cache over the CMS data context whose entries are tied to a marker file named
 * for the current site. SiteId lives in the logical call context, so each request or flow sets its
 * own site before an instance is created. The parameterless constructor resolves the file path
 * from SiteId at that moment. Every removal goes through the base cache and then appends a
 * timestamped line to that file.
 */
using System;
using System.Collections;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Web.Caching;
using System.Web;
using ralmeVio.DataCore;
using ralmeVio.CMS.Data.DataContext;
using System.Configuration;
using ralmeVio.DataCore.Repository;
using ralmeVio.CMS.Data.Entities;
using System.IO;

namespace ralmeVio.CMS.Data
{
    public sealed class CacheUtil : CacheUtil<DataCMSDataContext>
    {
        static public int SiteId
        {
            get
            {
                // The first read on a call context stores 0, so the cast below never meets null;
                // with no site set, the file is Site_0.cache.
                if (CallContext.GetData("THREAD_CONTEXT_CMS_CacheUtil_SiteID") == null)
                    CallContext.SetData("THREAD_CONTEXT_CMS_CacheUtil_SiteID", 0);

                return (int)CallContext.GetData("THREAD_CONTEXT_CMS_CacheUtil_SiteID");
            }
            set
            {
                CallContext.SetData("THREAD_CONTEXT_CMS_CacheUtil_SiteID", value);
            }
        }

        private static string StorageFile
        {
            get {
                string filePath = string.Empty;
                // In a web request the folder setting is a virtual path that the server maps; for
                // example, SiteId 5 gives the mapped folder plus /Site_5.cache.
                if (HttpContext.Current != null)
                    filePath = HttpContext.Current.Server.MapPath(string.Format("{0}/Site_{1}.cache", ConfigurationManager.AppSettings["CMS_CacheDependencyFolder"], SiteId));
                else
                {
                    string configKey = "CMS_CacheDependencyFolder";
                    // Outside a web request a machine-specific setting wins, and the shared _Local
                    // setting is the fallback.
                    string folder = ConfigurationManager.AppSettings[configKey + "_Local_" + System.Environment.MachineName];
                    if (string.IsNullOrEmpty(folder)) folder = ConfigurationManager.AppSettings[configKey + "_Local"];
                    filePath = string.Format("{0}\\Site_{1}.cache", folder, SiteId);
                }

                try
                {
                    // Creates the file empty if it is absent; a failure is logged and the path is
                    // still returned.
                    if (!File.Exists(filePath))
                        File.Create(filePath).Dispose();
                }
                catch (Exception ex)
                {
                    ObjectDumper.Error(ex);
                }
                return filePath;
            }
        }

        /// <summary>
        /// Reads StorageFile, so SiteId must be set before construction; changing SiteId later does
        /// not move this instance to another file.
        /// </summary>
        public CacheUtil()
            : this(StorageFile)
        { }

        // The file this instance's entries depend on, and that RemoveFromCache rewrites.
        private readonly string fileName;

        public CacheUtil(string fileName)
            : base(fileName)
        {
            this.fileName = fileName;
        }

        public override void RemoveFromCache(string name)
        {
            base.RemoveFromCache(name);
            RefreshStorageFile();
        }

        /// <summary>
        /// Removes every entry whose key starts with prefix (a page's model for each site, every
        /// site's alias map), then rewrites the file once, as RemoveFromCache does. Mono's cache
        /// enumerator can give an entry with a null key; it is skipped.
        /// </summary>
        internal void RemoveFromCacheStartingWith(string prefix)
        {
            // ToList snapshots the matching keys first, so the cache is not changed while it is
            // being enumerated.
            foreach (string key in HttpRuntime.Cache.Cast<DictionaryEntry>().Select(e => (string)e.Key).Where(k => k != null && k.StartsWith(prefix)).ToList())
                base.RemoveFromCache(key);
            RefreshStorageFile();
        }

        private void RefreshStorageFile()
        {
            try
            {

                // The writer opens in append mode, so each clear adds one line; any I/O failure is
                // logged and swallowed, so a removal never throws from here.
                using (StreamWriter sw = new StreamWriter(fileName, true))
                {
                    sw.WriteLine(string.Format("Cache Cleared: {0}", DateTime.Now));
                    sw.Flush();
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                ObjectDumper.Error(ex);
            }
        }

    }

}
