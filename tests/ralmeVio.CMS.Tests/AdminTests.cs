/*
 * Exercises the admin back-office data layer through whole scenarios. Each test creates its own
 * rows with the private helpers, then reads them back through the entity classes' static lists,
 * lookups and grids, mostly after a Begin() call. The assertions cover site overrides, ordering,
 * paging, merged settings and deletes. Site ids from UniqueSiteId and names from Unique keep one
 * test's rows apart from another's. Lists such as List() are filtered by tag because they also
 * return rows that other tests made.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ralmeVio.CMS.Data;
using ralmeVio.CMS.Data.Entities;
using ralmeVio.DataCore;
using Xunit;

namespace ralmeVio.CMS.Tests
{
    /// <summary>J54-J58: the admin back office.</summary>
    public class AdminTests : WebRequest
    {
        /// <summary>
        /// Every call of UniqueSiteId shares this instance; the lock there serialises its use,
        /// since Random is not thread-safe.
        /// </summary>
        private static readonly Random random = new Random();

        /// <summary>
        /// Gives a multiple of 10 from 900000 to 1799990; for example, Next returning 123 gives
        /// 901230. Tests can then use site + 1, + 2 or + 5 as further sites, and none of these can
        /// equal a base that another call returns.
        /// </summary>
        private static int UniqueSiteId()
        {
            lock (random) return 900000 + random.Next(90000) * 10;
        }

        /// <summary>
        /// Reads a property by reflection, for rows the tests only get as object. A name the type
        /// lacks makes GetProperty return null, and GetValue then throws.
        /// </summary>
        private static object Property(object row, string name) => row.GetType().GetProperty(name).GetValue(row);

        /// <summary>
        /// Saves a template, with a unique name unless one is given, and returns its Id as it
        /// stands after Save. Callers use that Id as the TemplateId of pages, page-site rows and
        /// placeholders.
        /// </summary>
        private static int NewTemplate(string name = null)
        {
            var template = new AdminTemplate { Name = name ?? Unique("AdminLayout"), BasePath = "~/Admin/Layout.master" };
            template.Save();
            return template.Id;
        }

        /// <summary>
        /// A null siteId makes a shared page, which the J54 tests expect sites without a page of
        /// their own to fall back to. Position sets the order in which ListBySite and List return
        /// pages.
        /// </summary>
        private static AdminPage NewPage(string alias, int? siteId, int templateId, int? parentId = null, string title = null, int position = 1)
        {
            var page = new AdminPage { PageAlias = alias, SiteId = siteId, TemplateId = templateId, ParentPageId = parentId, Title = title ?? "Page " + alias, Position = position };
            page.Save();
            return page;
        }

        /// <summary>
        /// Adds the per-site override of a page: its title, template and position as siteId sees
        /// them. AdminPage.Get, AdminPagesAlias and SectionPage prefer these values over the page's
        /// own in the tests below. InsertOnSubmit only queues the row, and SubmitChanges writes it.
        /// </summary>
        private static void NewPageSite(int pageId, int siteId, int templateId, string title, int position = 1)
        {
            var context = new Factory().FactoryContext;
            context.AdminPageSites.InsertOnSubmit(new AdminPageSite { PageId = pageId, SiteId = siteId, TemplateId = templateId, Title = title, Position = position, PageVersion = PageVersion.V3 });
            context.SubmitChanges();
        }

        /// <summary>
        /// An id of 0 makes SaveChanges create a module type, whose id is then found by name.
        /// Single throws unless exactly one type has that name, so callers pass a name from Unique.
        /// </summary>
        private static int NewModuleType(string name)
        {
            AdminModuleType.SaveChanges(0, name, "~/Admin/Modules/" + name + ".ascx", 3);
            return AdminModuleType.List().Single(m => m.Name == name).Id;
        }

        /// <summary>
        /// Saves a section in the given placeholder of a page; position sets the order of
        /// ListByPage, as the J56 tests check.
        /// </summary>
        private static AdminSection NewSection(int pageId, int moduleTypeId, Guid placeHolder, string title, int position = 1)
        {
            var section = new AdminSection { PageId = pageId, ModuleTypeId = moduleTypeId, PlaceHolder = placeHolder, Title = title, ShowTitle = true, Position = position };
            section.Save();
            return section;
        }

        /// <summary>
        /// With neither siteId nor sectionId the setting is application-wide; with siteId alone it
        /// is a site setting, and with sectionId a section setting. With loadFromSettings, Value
        /// holds the key of a site Setting to read the real value from, as the J56 tests show.
        /// </summary>
        private static void NewSetting(int? siteId, int? sectionId, string key, string value, bool loadFromSettings = false)
        {
            new AdminSetting { SiteId = siteId, SectionId = sectionId, Key = key, Value = value, LoadFromSettings = loadFromSettings }.Save();
        }

        /// <summary>
        /// Saves an event whose delegate name is "On" plus the event name. resultsSectionId links a
        /// second section, which the J56 tests read back as SearchResultsSectionId.
        /// </summary>
        private static AdminSectionEvent NewEvent(int sectionId, string name, int? resultsSectionId = null)
        {
            var e = new AdminSectionEvent { SectionId = sectionId, EventName = name, DelegateName = "On" + name, DelegateType = "EventHandler", ArgumentTypes = "EventArgs", SearchResultsSectionId = resultsSectionId };
            e.Save();
            return e;
        }

        // ---------------------------------------------------------------- J54

        [Fact]
        public void J54_AnAliasLeadsToItsPageWithTheSitesOverrides()
        {
            // owner and plain are further sites: owner owns a page of its own, while plain owns
            // none and only has the shared page to fall back on.
            int site = UniqueSiteId(), owner = site + 1, plain = site + 2;
            int templateId = NewTemplate(), siteTemplateId = NewTemplate();
            string alias = Unique("listings");
            // Three pages share one alias: shared has no site, own belongs to site and other
            // belongs to owner.
            AdminPage shared = NewPage(alias, null, templateId);
            AdminPage own = NewPage(alias, site, templateId);
            AdminPage other = NewPage(alias, owner, templateId);
            // This override hands other to site with its own template, its own title and position
            // 4. It makes other the page that site reaches by this alias, ahead of own, the page
            // site itself owns.
            NewPageSite(other.Id, site, siteTemplateId, "Our listings", 4);

            Begin();
            // The map is keyed by the alias in upper case, so the alias as written, with its
            // lower-case letters, finds nothing.
            Hashtable map = AdminPage.AdminPagesAlias(site);
            Assert.Equal(other.Id, map[alias.ToUpper()]);
            Assert.Null(map[alias]);
            // owner gets its own page, and plain, having no page of its own, gets the shared one.
            Assert.Equal(other.Id, AdminPage.AdminPagesAlias(owner)[alias.ToUpper()]);
            Assert.Equal(shared.Id, AdminPage.AdminPagesAlias(plain)[alias.ToUpper()]);

            // Get with site returns the page-site row's title, position and template instead of
            // the page's own.
            AdminPageModel model = AdminPage.Get((int)map[alias.ToUpper()], site);
            Assert.Equal("Our listings", model.Title);
            Assert.Equal(4, model.Position);
            Assert.Equal(siteTemplateId, model.PageTemplate.Id);

            Assert.Equal(other.Id, AdminPage.GetIdByPageAlias(alias, site));
            Assert.Equal(other.Id, AdminPage.GetIdByPageAlias(alias, owner));
            // For a site with neither its own nor a linked page, GetIdByPageAlias may return any
            // of the three ids, so the test only asks that it be one of them. An unknown alias
            // gives -1.
            Assert.Contains(AdminPage.GetIdByPageAlias(alias, plain), new[] { shared.Id, own.Id, other.Id });
            Assert.Equal(-1, AdminPage.GetIdByPageAlias(alias + "none", site));
        }

        [Fact]
        public void J54_GetServesEachSiteItsOwnOverridesAndFollowsSaves()
        {
            int site = UniqueSiteId(), otherSite = site + 1;
            int templateId = NewTemplate(), siteTemplateId = NewTemplate();
            // The page is shared and titled Contact, and only site gets the override Write to us.
            AdminPage page = NewPage(Unique("contact"), null, templateId, title: "Contact");
            NewPageSite(page.Id, site, siteTemplateId, "Write to us");

            Begin();
            Assert.Equal("Write to us", AdminPage.Get(page.Id, site).Title);
            // otherSite has no override and so sees the page's own title.
            AdminPageModel plain = AsSite(otherSite, () => AdminPage.Get(page.Id, otherSite));
            Assert.Equal("Contact", plain.Title);
            // GetNoCache returns the page's own template, while the AdminPageSite row keeps the
            // override template, so the two are stored apart.
            Assert.Equal(templateId, AdminPage.GetNoCache(page.Id).PageTemplate.Id);
            Assert.Equal(siteTemplateId, new Factory().FactoryContext.AdminPageSites.Single(s => s.PageId == page.Id).PageTemplate.Id);

            Begin();
            // After the page's own title is edited, the site without an override follows the save,
            // and site still gets its override.
            AdminPage edit = AdminPage.GetNoCache(page.Id);
            edit.Title = "Contact us";
            edit.Save();
            Begin();
            Assert.Equal("Contact us", AsSite(otherSite, () => AdminPage.Get(page.Id, otherSite)).Title);
            Assert.Equal("Write to us", AdminPage.Get(page.Id, site).Title);
        }

        [Fact]
        public void J54_ListsBySiteAndTheAdminGrid()
        {
            int site = UniqueSiteId(), templateId = NewTemplate();
            string tag = Unique("grid");
            // b is saved before a but has position 2. The expected order a, b therefore shows that
            // ListBySite sorts by Position, not by insertion.
            AdminPage b = NewPage(tag + "b", site, templateId, title: tag + "B", position: 2);
            AdminPage a = NewPage(tag + "a", site, templateId, title: tag + "A", position: 1);
            AdminPage c = NewPage(tag + "c", null, templateId, title: tag + "C", position: 3);
            // c is shared, so its page-site row does not put it into ListBySite; it appears in
            // ListByDefaultSite and in AdminPageSite.ListBySite instead.
            NewPageSite(c.Id, site, templateId, "C here");

            Begin();
            Assert.Equal(new[] { a.Id, b.Id }, AdminPage.ListBySite(site).Select(p => p.Id));
            Assert.Equal(new[] { a.Id, b.Id }, AdminPage.ListBySiteNoCache(site).Select(p => p.Id));
            Assert.Equal(new[] { c.Id }, AdminPage.ListByDefaultSite().Where(p => p.Title.StartsWith(tag)).Select(p => p.Id));
            // List returns pages of every site, so the test keeps only its tagged titles;
            // positions 1, 2 and 3 give a, b, c.
            Assert.Equal(new[] { a.Id, b.Id, c.Id }, AdminPage.List().Where(p => p.Title.StartsWith(tag)).Select(p => p.Id));
            Assert.Equal(new[] { tag + "c=" + c.Id }, AdminPageSite.ListBySite(site).Select(h => h.Alias + "=" + h.PageId));

            // The grid takes a search of the form (field@operator@value), a sort, a page index, a
            // page size and a site filter. Titles tagC, tagB and tagA sorted descending, with page
            // 0 of size 2, return c and b, while TotalCount counts all 3 matches.
            var byTitle = new List<OrderByStruct> { new OrderByStruct("Title", OrderDirection.Descending) };
            string search = "(Title@Like@" + tag + ")";
            CustomDataSource grid = AdminPage.GetAllPages(search, byTitle, 0, 2, "All");
            Assert.Equal(3, grid.TotalCount);
            Assert.Equal(new[] { c.Id, b.Id }, grid.DataSource.Cast<AdminPage>().Select(p => p.Id));
            // With the filter None, only c, the page that has no site, remains; the page index
            // passed here is -1.
            grid = AdminPage.GetAllPages(search, byTitle, -1, 10, "None");
            Assert.Equal(new[] { c.Id }, grid.DataSource.Cast<AdminPage>().Select(p => p.Id));
            // A site id given as text keeps that site's pages: b, then a, by descending title.
            grid = AdminPage.GetAllPages(search, byTitle, 0, 10, site.ToString());
            Assert.Equal(new[] { b.Id, a.Id }, grid.DataSource.Cast<AdminPage>().Select(p => p.Id));
            // Any other filter text, here Mine, is expected to make GetAllPages throw
            // FormatException.
            Assert.Throws<FormatException>(() => AdminPage.GetAllPages("", byTitle, 0, 10, "Mine"));
        }

        [Fact]
        public void J54_CategoryPagesOfASiteWithSearchAndTheirCategoryType()
        {
            int site = UniqueSiteId(), templateId = NewTemplate(), moduleTypeId = NewModuleType(Unique("Cat"));
            int parent = NewPage(Unique("parent"), null, templateId).Id;
            string tag = Unique("cat");
            // All four pages share one parent. flats is shared, houses and land belong to site,
            // and the fourth belongs to site + 1. Only flats and houses carry the tag in their
            // title.
            AdminPage flats = NewPage(tag + "f", null, templateId, parent, tag + " Flats");
            AdminPage houses = NewPage(tag + "h", site, templateId, parent, tag + " Houses");
            AdminPage land = NewPage(tag + "l", site, templateId, parent, "Land");
            NewPage(tag + "x", site + 1, templateId, parent, tag + " Elsewhere");
            // houses gets two sections, and only the second has a CategoryTypeId setting, of 7.
            NewSection(houses.Id, moduleTypeId, Guid.NewGuid(), "Plain", 1);
            NewSetting(null, NewSection(houses.Id, moduleTypeId, Guid.NewGuid(), "Typed", 2).Id, "CategoryTypeId", "7");

            Begin();
            // The category list holds the parent's shared pages and those of site, and leaves out
            // the page of site + 1. The ids are sorted because the test does not rely on the
            // list's order.
            Assert.Equal(new[] { flats.Id, houses.Id, land.Id }, AdminPage.ListForCategories(parent, site).Select(p => p.Id).OrderBy(i => i));
            // Page index 1 of size 2 over three pages leaves only the third, so the index counts
            // from zero.
            Assert.Single(AdminPage.GetPagesForCategories(1, 2, parent, site).DataSource.Cast<AdminPage>());
            // The search keeps the two pages whose title contains the tag.
            CustomDataSource page = AdminPage.GetPagesForCategoriesWithSearch(0, 10, parent, site, tag);
            Assert.Equal(new[] { flats.Id, houses.Id }, page.DataSource.Cast<AdminPage>().Select(p => p.Id));

            // Each row pairs a page with the CategoryTypeId found in its sections' settings: flats
            // has none, so null, and houses has the 7 from its Typed section. With page size 1,
            // the two matches come one per page.
            page = AdminPage.GetCustomPagesWithSearch(0, 1, parent, site, tag);
            Assert.Equal(2, page.TotalCount);
            object row = page.DataSource.Cast<object>().Single();
            Assert.Equal(flats.Id, Property(row, "Id"));
            Assert.Null(Property(row, "CategoryTypeId"));
            row = AdminPage.GetCustomPagesWithSearch(1, 1, parent, site, tag).DataSource.Cast<object>().Single();
            Assert.Equal("7", Property(row, "CategoryTypeId"));
            Assert.Equal(houses.Id, ((AdminPage)Property(row, "AdminPage")).Id);

            // Adding 5 keeps this site apart from site, site + 1 and site + 2 of any draw.
            // HasCustomPages is expected to turn true once the site has a page whose parent id is
            // 24.
            int customSite = UniqueSiteId() + 5;
            Assert.False(AdminPage.HasCustomPages(customSite));
            NewPage(Unique("custom"), customSite, templateId, 24);
            Assert.True(AdminPage.HasCustomPages(customSite));
        }

        // ---------------------------------------------------------------- J55

        [Fact]
        public void J55_SaveAndDeleteAPageWithItsSectionsSettingsAndEvents()
        {
            int site = UniqueSiteId(), templateId = NewTemplate(), moduleTypeId = NewModuleType(Unique("News"));
            // Before the page exists the site's list is empty; after Begin it holds the new page.
            Assert.Empty(AsSite(site, () => AdminPage.ListBySite(site)));
            AdminPage page = NewPage(Unique("news"), site, templateId, title: "News");

            Begin();
            Assert.Equal("News", AsSite(site, () => AdminPage.ListBySite(site)).Single().Title);
            AdminSection section = NewSection(page.Id, moduleTypeId, Guid.NewGuid(), "List");
            NewSetting(null, section.Id, "PageSize", "10");
            NewEvent(section.Id, "Click");

            Begin();
            // Deleting the page also removes its section, the section's setting and its event, as
            // the checks after the next Begin show.
            AdminPage.Delete(page.Id);
            Begin();
            Assert.Null(AdminPage.GetNoCache(page.Id));
            Assert.Empty(AsSite(site, () => AdminPage.ListBySite(site)));
            Assert.Null(AdminSection.GetNoCache(section.Id));
            Assert.Empty(AdminSetting.ListByAdminSection(section.Id).Cast<object>());
            Assert.Empty(AdminSectionEvent.ListByAdminSection(section.Id).Cast<object>());
            // A second Delete of the same, now missing, id is expected to pass without an
            // exception.
            AdminPage.Delete(page.Id);

            // The per-site pages come from a stored procedure, which LINQ to SQL refuses on SQL Server Compact.
            Assert.Throws<NotSupportedException>(() => AdminPageSite.Create_AdminSitePages_ForSiteId(site));
        }

        [Fact]
        public void J55_ASharedPageReachesTheMapsOfSitesThatReadThemBefore()
        {
            int site = UniqueSiteId(), templateId = NewTemplate();
            string alias = Unique("help"), key = alias.ToUpper();
            // Both maps and the default list are read before the shared page exists. Any result
            // kept from those reads must therefore give way to the new page after Begin.
            Assert.False(AsSite(site, () => AdminPage.AdminPagesAlias(site)).ContainsKey(key));
            Assert.DoesNotContain(AsSite(site, AdminPage.ListByDefaultSite), p => p.PageAlias == alias);
            Assert.False(AsSite(site + 1, () => AdminPage.AdminPagesAlias(site + 1)).ContainsKey(key));
            // A page with no site joins the alias map of every site, here two of them, and leaves
            // it again after the delete.
            AdminPage page = NewPage(alias, null, templateId);

            Begin();
            Assert.Equal(page.Id, AsSite(site, () => AdminPage.AdminPagesAlias(site))[key]);
            Assert.Equal(page.Id, AsSite(site + 1, () => AdminPage.AdminPagesAlias(site + 1))[key]);
            Assert.Contains(AsSite(site, AdminPage.ListByDefaultSite), p => p.Id == page.Id);

            Begin();
            AdminPage.Delete(page.Id);
            Begin();
            Assert.False(AsSite(site, () => AdminPage.AdminPagesAlias(site)).ContainsKey(key));
            Assert.DoesNotContain(AsSite(site, AdminPage.ListByDefaultSite), p => p.Id == page.Id);
        }

        // ---------------------------------------------------------------- J56

        [Fact]
        public void J56_SectionSettingsMergeSiteSectionAndSiteSettingValues()
        {
            int site = UniqueSiteId(), templateId = NewTemplate(), moduleTypeId = NewModuleType(Unique("Results"));
            // Guid.Empty asks SaveChanges for a new placeholder; the J57 tests pass an existing id
            // to rename one.
            Guid main = AdminPlaceHolder.SaveChanges(Guid.Empty, "Main", templateId).Id;
            int pageId = NewPage(Unique("search"), null, templateId).Id;
            // An id of 0 creates the section, and its id is then read back from the page's list.
            AdminSection.SaveChanges(0, 1, "Results", true, moduleTypeId, pageId, main);
            int sectionId = AdminSection.ListByPageNoCache(pageId).Single().Id;

            // Unique keys keep other tests' application-wide settings from colliding with these.
            string columns = Unique("Columns"), order = Unique("Order"), colour = Unique("Colour");
            NewSetting(null, null, columns, "3");
            NewSetting(null, null, order, "date");
            // order has an application value, date, and a site value, price, and the site value
            // wins. columns, set only for the application, still comes through as 3.
            NewSetting(site, null, order, "price");
            NewSetting(null, sectionId, "Heading", "Flats");
            // With loadFromSettings the stored value is a key: Colour holds the unique colour key,
            // and the site's Setting under that key, blue, becomes the value.
            NewSetting(null, sectionId, "Colour", colour, true);
            // Filter goes one step further, because the site's SearchExpression Setting holds the
            // id of a SearchExpressions row.
            NewSetting(null, sectionId, "Filter", "SearchExpression", true);
            var context = new Factory().FactoryContext;
            var expression = new SearchExpression { Expression = "(Price@Less@100000)" };
            context.SearchExpressions.InsertOnSubmit(expression);
            context.SubmitChanges();
            Setting.SaveOrUpdateBySiteIdAndKey(site, colour, "blue");
            // Filter thus resolves in steps: Setting SearchExpression, then expression.Id, then
            // the row's text (Price@Less@100000).
            Setting.SaveOrUpdateBySiteIdAndKey(site, "SearchExpression", expression.Id.ToString());

            Begin();
            List<AdminSetting> settings = AdminSection.ListByPage(pageId).Single().SectionSettings(site);
            Assert.Equal("3", settings.Key(columns));
            Assert.Equal("price", settings.Key(order));
            Assert.Equal("Flats", settings.Key("Heading"));
            Assert.Equal("blue", settings.Key("Colour"));
            Assert.Equal("(Price@Less@100000)", settings.Key("Filter"));
        }

        [Fact]
        public void J56_SettingsOfASiteOwnedPageAndValuesThatAreNoExpression()
        {
            int site = UniqueSiteId(), owner = site + 1, visitor = site + 2;
            int templateId = NewTemplate(), moduleTypeId = NewModuleType(Unique("Own"));
            // The section sits on a page owned by owner, while site and visitor ask for its
            // settings.
            AdminSection section = NewSection(NewPage(Unique("own"), owner, templateId).Id, moduleTypeId, Guid.NewGuid(), "Own");
            string key = Unique("Layout");
            // Site settings come from the page's owner whichever site asks: both site and visitor
            // get owner's, even though visitor has its own value for the key.
            NewSetting(owner, null, key, "owner's");
            NewSetting(visitor, null, key, "visitor's");
            NewSetting(null, section.Id, "Filter", "SearchExpression", true);
            // A loadFromSettings key with no Setting for the site gives null.
            NewSetting(null, section.Id, "Missing", Unique("NoSuchSetting"), true);
            // These SearchExpression Settings hold text that names no expression, cheap and -4,
            // and each is expected back exactly as written.
            Setting.SaveOrUpdateBySiteIdAndKey(site, "SearchExpression", "cheap");
            Setting.SaveOrUpdateBySiteIdAndKey(visitor, "SearchExpression", "-4");

            Begin();
            List<AdminSetting> settings = section.SectionSettings(site);
            Assert.Equal("owner's", settings.Key(key));
            Assert.Equal("cheap", settings.Key("Filter"));
            Assert.Null(settings.Key("Missing"));
            settings = section.SectionSettings(visitor);
            Assert.Equal("owner's", settings.Key(key));
            Assert.Equal("-4", settings.Key("Filter"));
        }

        [Fact]
        public void J56_SettingsSaveDeleteAndTheCachedLists()
        {
            int site = UniqueSiteId();
            string key = Unique("Rows"), global = Unique("Global");
            NewSetting(site, null, key, "10");
            // A site setting appears in SiteSettings, and the global key is not yet in
            // ApplicationSettings.
            Assert.Equal("10", AsSite(site, () => AdminSetting.SiteSettings(site)).Key(key));
            Assert.Null(AsSite(site, AdminSetting.ApplicationSettings).Key(global));

            // Once a setting with neither a site nor a section exists, it shows in
            // ApplicationSettings and also in the site's SiteSettings, which merges the two.
            NewSetting(null, null, global, "on");
            Begin();
            Assert.Equal("on", AsSite(site, AdminSetting.ApplicationSettings).Key(global));
            Assert.Equal("on", AsSite(site, () => AdminSetting.SiteSettings(site)).Key(global));

            AdminSetting row = AdminSetting.SiteSettings(site).Single(s => s.Key == key);
            // The row is edited through a GetNoCache copy and saved, and the new value, 20, shows
            // after Begin.
            AdminSetting edit = AdminSetting.GetNoCache(row.Id);
            edit.Value = "20";
            edit.Save();
            Begin();
            Assert.Equal("20", AsSite(site, () => AdminSetting.SiteSettings(site)).Key(key));

            // Both deletes take the rows out of every list, and deleting the same id again is
            // expected not to throw.
            AdminSetting.Delete(row.Id);
            AdminSetting.Delete(AdminSetting.ApplicationSettings().Single(s => s.Key == global).Id);
            Begin();
            Assert.Null(AdminSetting.GetNoCache(row.Id));
            Assert.Null(AsSite(site, () => AdminSetting.SiteSettings(site)).Key(key));
            Assert.Null(AsSite(site, () => AdminSetting.SiteSettings(site)).Key(global));
            Assert.Null(AsSite(site, AdminSetting.ApplicationSettings).Key(global));
            AdminSetting.Delete(row.Id);
        }

        [Fact]
        public void J56_SectionsOfAPageAndMovingOne()
        {
            int site = UniqueSiteId(), templateId = NewTemplate(), moduleTypeId = NewModuleType(Unique("Gallery"));
            Guid right = AdminPlaceHolder.SaveChanges(Guid.Empty, "Right", templateId).Id;
            AdminPage page = NewPage(Unique("photos"), null, templateId, title: "Photos");
            int otherPageId = NewPage(Unique("videos"), null, templateId).Id;
            NewPageSite(page.Id, site, templateId, "Our photos");
            // Second is saved first, with position 2, and First after it, with position 1.
            // ListByPage returns First, then Second, so it orders by Position.
            AdminSection.SaveChanges(0, 2, "Second", false, moduleTypeId, page.Id, right);
            AdminSection first = NewSection(page.Id, moduleTypeId, right, "First", 1);

            Begin();
            List<AdminSection> sections = AsSite(site, () => AdminSection.ListByPage(page.Id));
            Assert.Equal(new[] { "First", "Second" }, sections.Select(s => s.Title));
            AdminSection second = sections[1];
            Assert.Equal(moduleTypeId, second.SectionModuleType.Id);
            Assert.Equal("Right", second.SectionPlaceHolder.ContentPlaceHolderId);
            // SectionPage(site) applies the site's override title, Our photos.
            Assert.Equal("Our photos", second.SectionPage(site).Title);
            // ListByModuleTypeName gives rows whose Text joins the page's own title and the
            // section title, such as Photos -> First, without the site override.
            Assert.Equal(new[] { "Photos -> First", "Photos -> Second" }, AdminSection.ListByModuleTypeName(AdminModuleType.Get(moduleTypeId).Name)
                .Cast<object>().Select(o => (string)Property(o, "Text")).OrderBy(t => t));

            // Moving a section to another page takes it off the first page's list.
            Begin();
            // Passing the existing id with another page id moves Second to otherPageId and renames
            // it Moved.
            AdminSection.SaveChanges(second.Id, 1, "Moved", true, moduleTypeId, otherPageId, right);
            Begin();
            Assert.Equal(new[] { first.Id }, AsSite(site, () => AdminSection.ListByPage(page.Id)).Select(s => s.Id));
            Assert.Equal("Moved", AdminSection.ListByPage(otherPageId).Single().Title);

            // Deleting First also removes its Size setting from both setting lists.
            NewSetting(null, first.Id, "Size", "4");
            Begin();
            AdminSection.DelAdminSectionById(first.Id);
            Begin();
            Assert.Empty(AsSite(site, () => AdminSection.ListByPage(page.Id)));
            Assert.Empty(AdminSetting.ListByAdminSection(first.Id).Cast<object>());
            Assert.Empty(AdminSetting.SectionSettings(first.Id));
            // DeleteByPageId removes the moved section, and ListByPageNoCache sees that with no
            // Begin in between.
            AdminSection.DeleteByPageId(otherPageId);
            Assert.Empty(AdminSection.ListByPageNoCache(otherPageId));
        }

        [Fact]
        public void J56_EventsAndSettingsOfASectionLoadedInTheRequest()
        {
            int site = UniqueSiteId(), templateId = NewTemplate(), moduleTypeId = NewModuleType(Unique("Search"));
            int pageId = NewPage(Unique("find"), site, templateId).Id;
            int form = NewSection(pageId, moduleTypeId, Guid.NewGuid(), "Form").Id, results = NewSection(pageId, moduleTypeId, Guid.NewGuid(), "Results").Id;
            // Click points its results at the second section, and the list read right after holds
            // only this event.
            AdminSectionEvent click = NewEvent(form, "Click", results);
            Assert.Equal(new[] { click.Id }, AsSite(site, () => AdminSectionEvent.ListBySection(form)).Select(e => e.Id));
            NewEvent(form, "Change");
            NewSetting(null, form, "Rows", "5");

            Begin();
            // After Begin, the list has both events, Click before Change, as well as the section's
            // Rows setting.
            Assert.Equal(new[] { "Click", "Change" }, AsSite(site, () => AdminSectionEvent.ListBySection(form)).Select(e => e.EventName));
            Assert.Equal("5", AsSite(site, () => AdminSetting.SectionSettings(form)).Key("Rows"));
            Assert.Equal(results, AdminSectionEvent.GetNoCache(click.Id).SearchResultsSectionId);
            // the section's edit page has the section and its rows loaded when it deletes one
            AdminSection loaded = AdminSection.GetNoCache(form);
            // The loaded section holds two events and one setting. Deleting one event and the
            // setting by id must then show in the lists after Begin.
            Assert.Equal((2, 1), (loaded.AdminSectionEvents.Count, loaded.AdminSettings.Count));
            AdminSectionEvent.Delete(click.Id);
            AdminSetting.Delete(loaded.AdminSettings.Single().Id);
            Begin();
            Assert.Equal(new[] { "Change" }, AsSite(site, () => AdminSectionEvent.ListBySection(form)).Select(e => e.EventName));
            Assert.Empty(AsSite(site, () => AdminSetting.SectionSettings(form)));
            // DeleteBySectionId removes the remaining event, Change.
            AdminSectionEvent.DeleteBySectionId(form);
            Begin();
            Assert.Empty(AdminSectionEvent.ListByAdminSection(form).Cast<object>());
            Assert.Empty(AsSite(site, () => AdminSectionEvent.ListBySection(form)));
        }

        // ---------------------------------------------------------------- J57

        [Fact]
        public void J57_AdminTemplatesAndTheirPlaceHolders()
        {
            string name = Unique("Back");
            int templateId = NewTemplate(name);
            Assert.Equal(name, AsSite(1, () => AdminTemplate.Get(templateId)).Name);
            Assert.Contains(AdminTemplate.List().Cast<AdminTemplate>(), t => t.Id == templateId);

            Begin();
            // Edits go through a GetNoCache copy, and Get returns the new BasePath after Begin.
            AdminTemplate edit = AdminTemplate.GetNoCache(templateId);
            edit.BasePath = "~/Admin/Wide.master";
            edit.Save();
            Begin();
            Assert.Equal("~/Admin/Wide.master", AsSite(1, () => AdminTemplate.Get(templateId)).BasePath);

            // Guid.Empty creates a placeholder. Passing left.Id later renames it to Side and keeps
            // its TemplateId.
            AdminPlaceHolder left = AdminPlaceHolder.SaveChanges(Guid.Empty, "Left", templateId);
            AdminPlaceHolder.SaveChanges(Guid.Empty, "Body", templateId);
            Begin();
            Assert.Equal("Left", AsSite(1, () => AdminPlaceHolder.Get(left.Id)).ContentPlaceHolderId);
            Assert.Equal(new[] { "Body", "Left" }, AdminPlaceHolder.ListByAdminTemplateId(templateId).Select(p => p.ContentPlaceHolderId).OrderBy(n => n));
            Assert.Contains(AdminPlaceHolder.List(), p => p.Id == left.Id);
            AdminPlaceHolder.SaveChanges(left.Id, "Side", templateId);
            Begin();
            Assert.Equal("Side", AsSite(1, () => AdminPlaceHolder.Get(left.Id)).ContentPlaceHolderId);
            Assert.Equal(templateId, AdminPlaceHolder.GetNoCache(left.Id).TemplateId);

            // After the delete, Get returns null and ListByAdminTemplate keeps only Body.
            AdminPlaceHolder.DelAdminPlaceHolderById(left.Id);
            Begin();
            Assert.Null(AsSite(1, () => AdminPlaceHolder.Get(left.Id)));
            Assert.Single(AdminPlaceHolder.ListByAdminTemplate(templateId).Cast<AdminPlaceHolder>());

            // Deleting the template makes both Get and GetNoCache return null.
            AdminTemplate.Delete(templateId);
            Begin();
            Assert.Null(AsSite(1, () => AdminTemplate.Get(templateId)));
            Assert.Null(AdminTemplate.GetNoCache(templateId));
        }

        [Fact]
        public void J57_AdminModuleTypesSaveSearchAndDelete()
        {
            string tag = Unique("Mt");
            // The types are created in the order B, A, C. Expecting a, b, c therefore means List
            // sorts by name, not by creation.
            int b = NewModuleType(tag + "B"), a = NewModuleType(tag + "A"), c = NewModuleType(tag + "C");
            Assert.Equal("~/Admin/Modules/" + tag + "A.ascx", AsSite(1, () => AdminModuleType.Get(a)).Path);
            Assert.Equal(new[] { a, b, c }, AdminModuleType.List().Where(m => m.Name.StartsWith(tag)).Select(m => m.Id));

            Begin();
            // SaveChanges with an existing id updates the path and the role id, here 5.
            AdminModuleType.SaveChanges(a, tag + "A", "~/Admin/Modules/New.ascx", 5);
            Begin();
            Assert.Equal("~/Admin/Modules/New.ascx", AsSite(1, () => AdminModuleType.Get(a)).Path);
            Assert.Equal(5, AdminModuleType.GetByIdNoCache(a).RoleId);

            var byName = new List<OrderByStruct> { new OrderByStruct("Name", OrderDirection.Descending) };
            // Names tagC, tagB and tagA sorted descending, with page 0 of size 2, give C and B,
            // with a TotalCount of 3.
            CustomDataSource page = AdminModuleType.GetAllModuleTypes("(Name@Like@" + tag + ")", byName, 0, 2);
            Assert.Equal(3, page.TotalCount);
            Assert.Equal(new[] { c, b }, page.DataSource.Cast<AdminModuleType>().Select(m => m.Id));

            Assert.NotNull(AsSite(1, () => AdminModuleType.Get(b)));
            // After the delete, both Get and GetAdminModuleTypeById return null.
            AdminModuleType.DelModuleTypeById(b);
            Begin();
            Assert.Null(AsSite(1, () => AdminModuleType.Get(b)));
            Assert.Null(AdminModuleType.GetAdminModuleTypeById(b));
        }

        // ---------------------------------------------------------------- J58

        [Fact]
        public void J58_MasterPageLayoutByPlaceHolder()
        {
            string name = Unique("Top"), other = Unique("Foot");
            Guid menu = Guid.NewGuid(), logo = Guid.NewGuid(), links = Guid.NewGuid();
            var context = new Factory().FactoryContext;
            // LINQ to SQL's ExecuteCommand turns {0} to {3} into command parameters, and the rows
            // go straight into the tables.
            const string holder = "INSERT INTO PlaceHoldersMasterPageAdmin (Id, Placeholder, Module, Weight) VALUES ({0}, {1}, {2}, {3})";
            context.ExecuteCommand(holder, menu, name, "Menu.ascx", 2);
            context.ExecuteCommand(holder, logo, name, "Logo.ascx", 1);
            // This row's placeholder name is other with a leading space. The test expects
            // ListDistinctPlaceholders to hold a single entry containing other, equal to other
            // itself, so both spellings become one.
            context.ExecuteCommand(holder, links, " " + other, "Links.ascx", 1);
            context.ExecuteCommand(holder, Guid.NewGuid(), other, "Copyright.ascx", 2);
            const string setting = "INSERT INTO SettingsMasterPageAdmin (Id, PlaceholderId, SettingKey, SettingValue) VALUES ({0}, {1}, {2}, {3})";
            context.ExecuteCommand(setting, Guid.NewGuid(), menu, "Depth", "2");
            context.ExecuteCommand(setting, Guid.NewGuid(), menu, "Style", "tabs");
            context.ExecuteCommand(setting, Guid.NewGuid(), logo, "Width", "120");

            Begin();
            List<string> names = MasterPageAdmin.ListDistinctPlaceholders();
            Assert.Contains(name, names);
            Assert.Single(names, n => n.Contains(other));
            Assert.Contains(other, names);
            // ListByPlaceholder orders by Weight, so Logo (1) comes before Menu (2), even though
            // Menu was inserted first.
            List<PlaceHoldersMasterPageAdmin> top = MasterPageAdmin.ListByPlaceholder(name);
            Assert.Equal(new[] { "Logo.ascx", "Menu.ascx" }, top.Select(p => p.Module));
            Assert.Equal(new[] { "Depth=2", "Style=tabs" }, MasterPageAdmin.GetSettingsByPlaceholderId(menu).Select(s => s.SettingKey + "=" + s.SettingValue).OrderBy(s => s));
            // links has no settings, so the result is an empty list.
            Assert.Empty(MasterPageAdmin.GetSettingsByPlaceholderId(links));
        }
    }
}
