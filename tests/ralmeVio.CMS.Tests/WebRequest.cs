using System;
using System.Configuration;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using ralmeVio.CMS.Data.DataContext;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ralmeVio.CMS.Tests
{
    /// <summary>
    /// Base of the tests: the test folder acts as the web application (settings from its
    /// Web.config), the databases are made fresh once per run, and every test runs in a web
    /// request of its own, so it gets data contexts of its own, as a page of the site does.
    /// </summary>
    public abstract class WebRequest
    {
        protected static readonly string AppFolder = AppDomain.CurrentDomain.BaseDirectory;

        static WebRequest()
        {
            AppDomain.CurrentDomain.SetData(".appPath", AppFolder);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
            Directory.SetCurrentDirectory(AppFolder);
            foreach (string file in Directory.GetFiles(AppFolder, "*.sdf")) File.Delete(file);
            new DataCMSDataContext().CreateDatabase();
            new global::ralmeVio.Log.DAO.LogDataContext().CreateDatabase();
            new global::ralmeVio.Data.DataDataContext().CreateDatabase();
            new global::ralmeVio.Files.Data.FilesDataContext().CreateDatabase();
        }

        protected WebRequest()
        {
            Begin();
        }

        /// <summary>Starts a new request with an empty session, as the next page call of the site.</summary>
        protected static HttpContext Begin()
        {
            var context = new HttpContext(new Worker());
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer(
                Guid.NewGuid().ToString("N"), new SessionStateItemCollection(), new HttpStaticObjectsCollection(),
                20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            HttpContext.Current = context;
            return context;
        }

        /// <summary>A name no other test of the run uses: the prefix and ten random hex digits.</summary>
        protected static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        /// <summary>Reads as a request of the site: its cache entries hang on its own file, which a back-office
        /// write (site 0) leaves alone, so only the keys the write removes reach them.</summary>
        protected static T AsSite<T>(int siteId, Func<T> read)
        {
            ralmeVio.CMS.Data.CacheUtil.SiteId = siteId;
            try { return read(); }
            finally { ralmeVio.CMS.Data.CacheUtil.SiteId = 0; }
        }

        /// <summary>Polls until the condition holds: the file watcher drops entries a moment after the change.</summary>
        protected static bool WaitUntil(Func<bool> condition)
        {
            for (int waited = 0; waited < 10000; waited += 100)
            {
                if (condition()) return true;
                System.Threading.Thread.Sleep(100);
            }
            return condition();
        }

        /// <summary>A request for the application's default page, its paths mapped into the test folder.</summary>
        private class Worker : SimpleWorkerRequest
        {
            public Worker() : base("/", AppFolder, "default.aspx", "", new StringWriter()) { }

            public override string MapPath(string virtualPath)
            {
                return Path.Combine(AppFolder, virtualPath.TrimStart('/'));
            }
        }
    }
}
