using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using System.Web.UI.WebControls;
using PlaceHolder = ralmeVio.CMS.Data.Entities.PlaceHolder;
using ralmeVio.CMS;
using ralmeVio.CMS.Data.DataContext;
using ralmeVio.CMS.Data.Entities;

/// <summary>
/// Calls the CMS as a site does: builds a site with an alias, a page, a section and settings on a
/// fresh database, reads them back, resolves the alias and logs a user in.
/// </summary>
class Program
{
    static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

    static void Main()
    {
        // The program's folder is the web application's root: requests map their paths into it.
        AppDomain.CurrentDomain.SetData(".appPath", Folder);
        AppDomain.CurrentDomain.SetData(".appVPath", "/");
        Directory.SetCurrentDirectory(Folder);
        foreach (string file in Directory.GetFiles(Folder, "example-*.sdf")) File.Delete(file);
        new DataCMSDataContext().CreateDatabase();
        new ralmeVio.Log.DAO.LogDataContext().CreateDatabase();
        new ralmeVio.Data.DataDataContext().CreateDatabase();
        new ralmeVio.Files.Data.FilesDataContext().CreateDatabase();

        // The administrator sets up a layout, a module and a site with its alias.
        Request();
        int templateId = Template.SaveChanges(0, "Classic", "/templates/classic", null);
        PlaceHolder.SaveChanges(Guid.Empty, "Main", templateId);
        ModuleType.SaveorUpdateModule(0, "Text", "~/Modules/Text.ascx", "~/Modules/TextEdit.ascx", "Text", DateTime.Now, "Formatted text");
        Site.SaveOrUpdateSite(0, templateId.ToString(), "Seaside Homes", null, "http://seaside.example", null, null, null, null,
            "web@seaside.example", "Homes by the sea", false, null, DateTime.Now, DateTime.Now, false);
        Site site = Site.GetSites().Single(s => s.Name == "Seaside Homes");
        SiteAlias.SaveOrUpdateSiteAlias(site.Id, 0, "www.seaside.example", DateTime.Now, DateTime.Now, null, null, null, null, null);
        Console.WriteLine("Site {0} '{1}' on template '{2}'", site.Id, site.Name, site.SiteTemplate.Name);

        // A page with a text section and its settings.
        Request();
        var page = new Page { SiteId = site.Id, TemplateId = templateId, Title = "Welcome", PageAlias = "welcome",
            Position = 1, PageType = PageType.Home, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now };
        page.Save();
        Guid main = PlaceHolder.GetPlaceHolders(templateId).Single().Id;
        int moduleId = ModuleType.Get("Text").Id;
        int sectionId = Section.SaveorUpdateSection(0, page.Id.ToString(), moduleId.ToString(), "About us", true, main.ToString(), "", "1", "", DateTime.Now);
        Setting.SaveOrUpdateBySiteIdAndKey(site.Id, "Theme", "blue");
        Setting.SaveOrUpdateBySiteIdAndKey(site.Id, "FontSize", "12");
        Setting.SaveBySectionIdAndKey(sectionId, "FontSize", "14");

        // A visitor's page call reads the page, its sections and their settings; the next call is served from the cache.
        for (int call = 1; call <= 2; call++)
        {
            Request();
            Page read = Page.GetPageById(page.Id);
            Console.WriteLine("Call {0}: page '{1}' ({2}), same object as the call before: {3}", call, read.Title, read.PageType, ReferenceEquals(read, lastPage));
            lastPage = read;
            foreach (SectionModel section in Section.GetSections(page.Id))
                Console.WriteLine("  section '{0}' in {1}, module {2}, settings: {3}", section.Title, section.ContentPlaceHolderId, section.ModulePath,
                    string.Join(", ", section.SectionSettings.OrderBy(s => s.Key).Select(s => s.Key + "=" + s.Value)));
        }

        // The host name of a request resolves to its site.
        Request();
        var match = SiteAlias.SitesAliasCollection().First(a => a.Key == "WWW.SEASIDE.EXAMPLE");
        Console.WriteLine("Host www.seaside.example -> alias {0}, site {1}, start page '{2}'", match.Value.Key, match.Value.Value,
            SiteAlias.GetSitesAliasByID(match.Value.Key).DefaultSitePage.Title);

        // An editor of the site logs in.
        Role.SaveChanges(0, "Site administrator", PermissionLevel.Masteradmin);
        int roleId = Role.List().Single(r => r.Name == "Site administrator").Id;
        int userId = User.SaveChanges(0, "maria", "Maria", "Ionescu", "maria@seaside.example", "s3cret", null, true, true);
        int userSiteId = UserSite.SaveChanges(0, new DropDownList(), site.Id, userId);
        var roles = new CheckBoxList();
        roles.Items.Add(new ListItem("Site administrator", roleId.ToString()) { Selected = true });
        UserSite.SaveChanges(userSiteId, new CheckBoxList(), roles, site.Id, userId);

        Request();
        CMSPrincipal principal = Authentication.AuthenticateUser("maria", "s3cret", site.Id);
        Console.WriteLine("Logged in: {0} <{1}>, roles: {2}", principal.CurrentUser.FullName, principal.CurrentUser.Email,
            string.Join(", ", principal.CurrentUser.SiteUserRoles.Select(r => r.Name + " (" + r.PermissionLevel + ")")));

        // A mistake the code checks for: a wrong password.
        Request();
        try
        {
            Authentication.AuthenticateUser("maria", "wrong", site.Id);
        }
        catch (Exception ex)
        {
            Console.WriteLine("Wrong password: {0}", ex.Message);
        }
    }

    static Page lastPage;

    /// <summary>Starts the next page call: a request for the site's default page, with a session.</summary>
    static void Request()
    {
        var context = new HttpContext(new Worker());
        SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer(Guid.NewGuid().ToString("N"),
            new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
        HttpContext.Current = context;
    }

    class Worker : SimpleWorkerRequest
    {
        public Worker() : base("/", Folder, "default.aspx", "", new StringWriter()) { }

        public override string MapPath(string virtualPath)
        {
            return Path.Combine(Folder, virtualPath.TrimStart('/'));
        }
    }
}
