/*
 * Exercises the property-website data layer against a database: finding websites by alias, listing
 * and site; generating a website's pages from a template; saving and deleting websites with their
 * dependent rows; template owners and packages; promo-coded packages; and the sign-up session
 * list. Small static helpers create each row a test needs, and most names and listing ids come
 * from one shared counter so rows from different tests stay distinct. Each test writes its rows,
 * calls Begin, then reads back and asserts, with further Begin calls between later write and read
 * phases. Page generation needs MakeModuleTypes to run first so the module type ids it uses exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ralmeVio.CMS.Data.DataContext;
using ralmeVio.CMS.Data.Entities;
using ralmeVio.Data;
using ralmeVio.DataCore;
using Xunit;
using DataEntities = ralmeVio.Data.Entities;

namespace ralmeVio.CMS.Tests
{
    /// <summary>J49-J53: property websites, their pages, templates, packages and the sign-up flow.</summary>
    public class PropertyWebsiteTests : WebRequest
    {
        /// <summary>
        /// Shared by every test in the class and only ever increased, so the first value handed out
        /// is 700001, the next 700002, and so on.
        /// </summary>
        private static int next = 700000;

        /// <summary>
        /// Interlocked keeps values unique even when tests run in parallel, because two callers can
        /// never read the same value before it is incremented.
        /// </summary>
        private static int Next() => Interlocked.Increment(ref next);

        /// <summary>
        /// Returns the id that SaveSiteForGenerator reports for the new site. The counter suffix
        /// keeps each site name distinct, so tests never share a site and their lookups by site id
        /// cannot see each other's rows.
        /// </summary>
        private static int NewSite() => Site.SaveSiteForGenerator(new Site { Name = "pw site " + Next(), HomeUrl = "http://pw.example", WebMasterEmail = "web@pw.example",
            InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now, IsEnabled = true, DefaultPageId = 0 });

        private static PropertyWebsite NewWebsite(int siteId, int listingId, string name, bool active = true)
        {
            var pw = new PropertyWebsite { SiteId = siteId, ListingId = listingId, ListingName = name, MetaTitle = name, MetaDescription = "", MetaKeywords = "", Theme = "Blue", Active = active, Url = "http://" + listingId + ".pw.example" };
            pw.Save();
            return pw;
        }

        private static Page NewPage(int siteId, string alias, PageType type)
        {
            // The alias doubles as the title. The tests pass an alias such as "Contact" here to
            // occupy a name that page generation would otherwise use.
            var page = new Page { SiteId = siteId, PageAlias = alias, Title = alias, PageType = type, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now };
            page.Save();
            return page;
        }

        /// <summary>
        /// A null propertyWebsiteId gives an alias that no website owns, which J49 uses to show the
        /// lookup returns null in that case.
        /// </summary>
        private static int NewAlias(int siteId, int? propertyWebsiteId) =>
            SiteAlias.SaveOrUpdateSiteAlias(siteId, 0, "alias" + Next() + ".pw.example", DateTime.Now, DateTime.Now, null, null, null, null, null, propertyWebsiteId);

        private static int NewTemplate(params string[] placeHolders)
        {
            // Template.Save must run before the place holders are added, because each
            // PlaceHolder.SaveChanges call takes template.Id. Each place holder gets a fresh Guid,
            // and its name is what the section checks compare against.
            var template = new Template { Name = "pw template " + Next(), BasePath = "~/pw", InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now };
            Template.Save(template);
            foreach (string name in placeHolders)
                PlaceHolder.SaveChanges(Guid.NewGuid(), name, template.Id);
            return template.Id;
        }

        private static PropertyWebsiteTemplate NewPwTemplate(int templateId, int? homeTemplateId, int? popupTemplateId, bool custom = false, int weight = 1)
        {
            // Weight drives the ordering that J52 checks, and CustomTemplate decides whether a
            // template appears only to its owners. The three theme strings are read back through
            // the overrides in J50.
            var pwt = new PropertyWebsiteTemplate { Name = "pwt " + Next(), TemplateId = templateId, HomeTemplateId = homeTemplateId, PopupTemplateId = popupTemplateId,
                Theme = "Plain", HomeTheme = "HomeTheme", PopupTheme = "PopupTheme", Weight = weight, CustomTemplate = custom, PreviewImage = "" };
            pwt.Save();
            return pwt;
        }

        /// <summary>The module types GeneratePropertyWebsitePages names by id (143-155, 172-175).</summary>
        private static void MakeModuleTypes()
        {
            var context = new Factory<DataCMSDataContext>().FactoryContext;
            // Range(143, 13) yields 143 to 155 and Range(172, 4) yields 172 to 175, giving 17 ids.
            // The NOT EXISTS guard makes the insert idempotent, so every test that calls this can
            // run it against a shared database.
            foreach (int id in Enumerable.Range(143, 13).Concat(Enumerable.Range(172, 4)))
                context.ExecuteCommand("INSERT INTO ModuleType (ModuleTypeId, Name, AssemblyName, ClassName, Path, EditPath, InsertTimeStamp, UpdateTimeStamp, Category) "
                    + "SELECT {0}, {1}, 'pw', 'pw', 'pw', 'pw', {2}, {2}, 5 WHERE NOT EXISTS (SELECT 1 FROM ModuleType WHERE ModuleTypeId = {0})", id, "Property website module " + id, DateTime.Now);
        }

        /// <summary>
        /// The 17 aliases expected after a generation that hits no clash; the J50 tests compare the
        /// generated pages against this list, sorted, and count against its length.
        /// </summary>
        private static readonly string[] WebsitePageAliases = { "property-website", "popup-details", "popup-brochure", "full-description", "floorplan", "contact", "all-photos", "play-slideshow",
            "virtual-tour", "google-map", "street-view-map", "satellite-map", "get-directions", "schools-info", "neighborhoods", "schedule-appointment", "send-to-a-friend" };

        /// <summary>
        /// ToDictionary throws on a repeated ModuleTypeId, so a page where one module type appeared
        /// in two sections would fail the test rather than silently lose an entry.
        /// </summary>
        private static Dictionary<int, string> PlaceHoldersByModule(int pageId) =>
            Section.GetSectionByPageNoCache(pageId).ToDictionary(s => s.ModuleTypeId, s => s.PlaceHolder.ContentPlaceHolderId);

        [Fact]
        public void J49_TheSiteFindsAWebsiteByAliasListingAndSite()
        {
            int siteId = NewSite(), listingId = Next();
            PropertyWebsite pw = NewWebsite(siteId, listingId, "Lake house");
            int aliasId = NewAlias(siteId, pw.Id);

            Begin();
            // The same website is reached four ways: by alias id, by listing and site, by its own
            // id, and through the per-site cached list.
            Assert.Equal(pw.Id, PropertyWebsite.GetBySiteAlias(aliasId).Id);
            Assert.Equal(pw.Id, PropertyWebsite.Get(listingId, siteId).Id);
            Assert.Equal("Lake house", PropertyWebsite.Get(pw.Id).ListingName);
            Assert.True(PropertyWebsite.HasPropertyWebsite(listingId, siteId));
            Assert.Equal(new[] { pw.Id }, PropertyWebsite.ListByListing(listingId).Select(p => p.Id));
            Assert.Contains(PropertyWebsite.List(), p => p.Id == pw.Id);
            // The cached list holds only this site's websites, which is why a fresh site yields
            // exactly the one website created here.
            List<PropertyWebsite> current = PropertyWebsite.CurrentPropertyWebsitesCached(siteId);
            Assert.Equal(new[] { pw.Id }, current.Select(p => p.Id));
            // GetURL looks the listing up in the cached list and returns its saved Url.
            Assert.Equal("http://" + listingId + ".pw.example", current.GetURL(listingId));
        }

        [Fact]
        public void J49_UnknownAliasesAndKeysFindNothing()
        {
            // bareAlias belongs to the site but has no website, unlike the alias in the previous
            // test.
            int siteId = NewSite(), bareAlias = NewAlias(siteId, null);
            NewWebsite(siteId, Next(), "Cottage");
            // a website that no listing is tied to yet
            int plot = NewWebsite(siteId, Next(), "Plot").Id;
            // The row is saved with a listing id first and then cleared to NULL with a raw
            // command, so the read below shows a nullable ListingId coming back as null.
            new Factory<DataCMSDataContext>().FactoryContext.ExecuteCommand("UPDATE PropertyWebsites SET ListingId = NULL WHERE Id = {0}", plot);
            Begin();
            // An unknown alias id gives back an object whose Id is 0, whereas an existing alias
            // with no website (next line) gives null; callers have to handle both outcomes.
            Assert.Equal(0, PropertyWebsite.GetBySiteAlias(-5).Id);
            Assert.Null(PropertyWebsite.GetBySiteAlias(bareAlias));
            Assert.Null(PropertyWebsite.Get(-5));
            // A key that is not a number finds nothing, and GetURL returns null instead of
            // throwing.
            Assert.Null(PropertyWebsite.CurrentPropertyWebsitesCached(siteId).GetURL("not a number"));
            Assert.Null(PropertyWebsite.Get(plot).ListingId);
        }

        [Fact]
        public void J50_GeneratingAWebsiteBuildsItsPagesSectionsSettingsAndOverrides()
        {
            // Without these rows the sections that generation creates would point at module type
            // ids that do not exist.
            MakeModuleTypes();
            int siteId = NewSite();
            // The main template has no slideshow or detail place holders, so any module that needs
            // those must come from the home template.
            int main = NewTemplate("WebsiteHeader", "WebsiteContent", "Content");
            int home = NewTemplate("WebsiteHeader", "WebsiteSlideshow", "FullDetails", "SmallDetails");
            int popup = NewTemplate("Content");
            PropertyWebsiteTemplate pwt = NewPwTemplate(main, home, popup);
            PropertyWebsite pw = NewWebsite(siteId, Next(), "Hill house");

            Begin();
            // The return value is the id of the home page, which is then used to read its sections
            // and override.
            int homePageId = PropertyWebsite.GeneratePropertyWebsitePages(pwt.Id, pw.Id, siteId);

            Begin();
            List<Page> pages = Page.GetPagesBySiteNoCache(siteId);
            // Both sides are sorted because the order in which pages come back from the database
            // is not relied on.
            Assert.Equal(WebsitePageAliases.OrderBy(a => a), pages.Select(p => p.PageAlias).OrderBy(a => a));
            // With a home template, 172 lands in WebsiteHeader, 151 in WebsiteSlideshow, 173 in
            // FullDetails and 175 in SmallDetails, each matching a place holder name the home
            // template defines.
            Assert.Equal(new Dictionary<int, string> { { 172, "WebsiteHeader" }, { 151, "WebsiteSlideshow" }, { 175, "SmallDetails" }, { 173, "FullDetails" } }, PlaceHoldersByModule(homePageId));

            // The Google map page gets module 147 in a place holder of the main template, with two
            // settings written at generation time.
            Section mapSection = Section.GetSectionByPageNoCache(pages.Single(p => p.PageType == PageType.PropertyWebsiteGoogleMap).Id).Single(s => s.ModuleTypeId == 147);
            Assert.Equal("Property website module 147", mapSection.ModuleType.Name);
            Assert.Equal(main, mapSection.PlaceHolder.TemplateId);
            Assert.Equal("false", mapSection.Settings.Single(s => s.Key == "UseGoogleMapStreetViewWhereAvailable").Value);
            Assert.Equal("Default", mapSection.Settings.Single(s => s.Key == "GoogleMapType").Value);

            // The home page's override carries the home template and HomeTheme, while the
            // print-details and brochure pages get the popup template and PopupTheme; other pages
            // keep the main template.
            PropertyWebsiteOverride homeOverride = PropertyWebsiteOverride.Get(pw.Id, homePageId);
            Assert.Equal("HomeTheme", homeOverride.Theme);
            Assert.Equal(home, homeOverride.TemplateId);
            int popupPageId = pages.Single(p => p.PageType == PageType.PropertyWebsitePrintDetails).Id;
            Assert.Equal(popup, PropertyWebsiteOverride.Get(pw.Id, popupPageId).TemplateId);
            Assert.Equal("PopupTheme", PropertyWebsiteOverride.Get(pw.Id, pages.Single(p => p.PageType == PageType.PropertyWebsiteBrochure).Id).Theme);
        }

        [Fact]
        public void J50_WithoutAHomeTemplateTakenAliasesGetAPrefixAndASecondWebsiteSharesThePages()
        {
            MakeModuleTypes();
            int siteId = NewSite();
            // This existing page takes the name "Contact", which differs from the generated
            // "contact" only in letter case, and the next assertions show the generated page is
            // renamed with a "property-" prefix.
            NewPage(siteId, "Contact", PageType.SEOPage);
            int main = NewTemplate("WebsiteHeader", "WebsiteContent", "Content");
            PropertyWebsiteTemplate plain = NewPwTemplate(main, null, null);
            PropertyWebsiteTemplate withHome = NewPwTemplate(main, NewTemplate("WebsiteHeader", "WebsiteSlideshow", "FullDetails", "SmallDetails"), NewTemplate("Content"));
            PropertyWebsite first = NewWebsite(siteId, Next(), "Flat"), second = NewWebsite(siteId, Next(), "Loft");

            Begin();
            int homePageId = PropertyWebsite.GeneratePropertyWebsitePages(plain.Id, first.Id, siteId);
            Begin();
            // With no home template, 151, 173 and 175 all fall back to the main template's
            // WebsiteContent, while 172 still finds WebsiteHeader.
            Assert.Equal(new Dictionary<int, string> { { 172, "WebsiteHeader" }, { 151, "WebsiteContent" }, { 175, "WebsiteContent" }, { 173, "WebsiteContent" } }, PlaceHoldersByModule(homePageId));
            Assert.Equal("property-contact", Page.GetPagesBySiteNoCache(siteId).Single(p => p.PageType == PageType.PropertyWebsiteContact).PageAlias);

            // A second website on the same site gets the same home page id back, so the pages are
            // shared per site and not created again.
            Assert.Equal(homePageId, PropertyWebsite.GeneratePropertyWebsitePages(withHome.Id, second.Id, siteId));
            Begin();
            // 17 generated pages plus the pre-existing Contact page give 18; the second generation
            // added none.
            Assert.Equal(WebsitePageAliases.Length + 1, Page.GetPagesBySiteNoCache(siteId).Count);
            Assert.Equal(withHome.HomeTemplateId, PropertyWebsiteOverride.Get(second.Id, homePageId).TemplateId);
            // Each website keeps its own override on the shared home page: the second website's
            // carries the home template, and the first's has a null TemplateId because its
            // template had none.
            Assert.Null(PropertyWebsiteOverride.Get(first.Id, homePageId).TemplateId);
            // An unknown website template id is expected to surface as a NullReferenceException,
            // not as a handled error.
            Assert.Throws<NullReferenceException>(() => PropertyWebsite.GeneratePropertyWebsitePages(-1, first.Id, siteId));
        }

        [Fact]
        public void J51_TheSiteSavesAWebsiteThenDeletesItWithItsAliasesOverridesAndScreenflows()
        {
            int siteId = NewSite();
            PropertyWebsite pw = NewWebsite(siteId, Next(), "Barn");
            NewAlias(siteId, pw.Id);
            Page page = NewPage(siteId, "barn", PageType.PropertyWebsiteIndex);
            // One row of each dependent kind (alias, override, screenflow) is created so the
            // delete below can be checked against all of them.
            new PropertyWebsiteOverride { PropertyWebsiteId = pw.Id, PageId = page.Id, Theme = "Dark" }.Save();
            var flow = new Screenflow { PropertyWebsiteId = pw.Id, SiteId = siteId, Date = DateTime.Now, VirtualDirectory = "barn" };
            flow.SaveScreenflow();

            Begin();
            PropertyWebsite read = PropertyWebsite.Get(pw.Id);
            read.ListingName = "Red barn";
            read.Active = false;
            // Save on a row read back by Get updates the existing website rather than adding a new
            // one, as the later Get by the same id shows.
            read.Save();
            Begin();
            Assert.Equal("Red barn", PropertyWebsite.Get(pw.Id).ListingName);
            Assert.False(PropertyWebsite.Get(pw.Id).Active);
            Assert.Equal("Dark", PropertyWebsiteOverride.Get(pw.Id, page.Id).Theme);

            // Deleting the website is expected to remove its alias, override and screenflow as
            // well.
            PropertyWebsite.Delete(pw.Id);
            Begin();
            Assert.Null(PropertyWebsite.Get(pw.Id));
            Assert.Null(PropertyWebsiteOverride.Get(pw.Id, page.Id));
            Assert.Empty(SiteAlias.ListByPropWebsite(pw.Id));
            Assert.Null(Screenflow.GetById(flow.ScreenflowId));
            // Deleting id 0 or an already deleted id must complete without throwing.
            PropertyWebsite.Delete(0);
            PropertyWebsite.Delete(pw.Id);
        }

        [Fact]
        public void J51_ASavedOrDeletedWebsiteIsNotServedStaleFromTheCaches()
        {
            int siteId = NewSite();
            PropertyWebsite pw = NewWebsite(siteId, Next(), "Old name");
            int aliasId = NewAlias(siteId, pw.Id);
            Begin();
            // Both lookups run here first so that any cache behind them is filled before the
            // website changes.
            Assert.Equal("Old name", PropertyWebsite.GetBySiteAlias(aliasId).ListingName);
            Assert.Single(PropertyWebsite.CurrentPropertyWebsitesCached(siteId));

            Begin();
            PropertyWebsite read = PropertyWebsite.Get(pw.Id);
            read.ListingName = "New name";
            read.Save();
            PropertyWebsite added = NewWebsite(siteId, Next(), "Added");
            Begin();
            // The alias lookup is polled with WaitUntil, so this check accepts the new name
            // showing up after a delay rather than on the first read.
            Assert.True(WaitUntil(() => PropertyWebsite.GetBySiteAlias(aliasId).ListingName == "New name"));
            // Adding a website to the site must show in the cached site list too, which now holds
            // both ids in ascending order.
            Assert.Equal(new[] { pw.Id, added.Id }, PropertyWebsite.CurrentPropertyWebsitesCached(siteId).Select(p => p.Id).OrderBy(id => id));

            PropertyWebsite.Delete(added.Id);
            Begin();
            // After a delete, the deleted website must drop out of the cached list that AsSite
            // reads.
            Assert.Equal(new[] { pw.Id }, AsSite(siteId, () => PropertyWebsite.CurrentPropertyWebsitesCached(siteId)).Select(p => p.Id));

            // moved to another site, it leaves the first site's list
            int otherSiteId = NewSite();
            // The other site's list is read while still empty so that an empty result is already
            // there before the move.
            Assert.Empty(AsSite(otherSiteId, () => PropertyWebsite.CurrentPropertyWebsitesCached(otherSiteId)));
            PropertyWebsite moved = PropertyWebsite.Get(pw.Id);
            moved.SiteId = otherSiteId;
            // Changing SiteId and saving must refresh both sites' lists: the first becomes empty
            // and the second gains the website.
            moved.Save();
            Begin();
            Assert.Empty(AsSite(siteId, () => PropertyWebsite.CurrentPropertyWebsitesCached(siteId)));
            Assert.Equal(new[] { pw.Id }, AsSite(otherSiteId, () => PropertyWebsite.CurrentPropertyWebsitesCached(otherSiteId)).Select(p => p.Id));
        }

        [Fact]
        public void J51_VisistatRowsUpdateAndOverrideAndAutomatedRowsDelete()
        {
            int siteId = NewSite(), template = NewTemplate("Content");
            PropertyWebsite pw = NewWebsite(siteId, Next(), "Mill");
            int pageId = NewPage(siteId, "mill", PageType.PropertyWebsiteIndex).Id;
            new PropertyWebsiteOverride { PropertyWebsiteId = pw.Id, PageId = pageId, Theme = "Light" }.Save();
            // The Visistat row is keyed by website: Get(pw.Id) reads it back.
            new PropertyWebsiteVisistat { PropertyWebsiteId = pw.Id, VisistatDID = "d", VisistatLogin = "mill", VisistatPassword = "p", VisistatStatCaster = "c" }.Save();
            // The automated row points at a real template so that Get can be checked for the
            // TemplateId it stored.
            var automated = new PropertyWebsite_Automated { PackageId = 1, TemplateId = template, AgentWebsite = true, OwnerId = 42, DefaultParentSiteAlias = "parent.example",
                DefaultParentSiteName = "Parent", SubDirectory = "mill", AppPool = "pool", Active = true, SiteId = siteId, ListingsCriteria = "(Price@Greater@1)" };
            automated.Save();

            Begin();
            PropertyWebsiteVisistat stat = PropertyWebsiteVisistat.Get(pw.Id);
            stat.VisistatLogin = "mill2";
            stat.Save();
            Begin();
            Assert.Equal("mill2", PropertyWebsiteVisistat.Get(pw.Id).VisistatLogin);
            // A second new row for the same website, not an edit of the one read, is expected to
            // leave Get returning the login "mill3".
            new PropertyWebsiteVisistat { PropertyWebsiteId = pw.Id, VisistatDID = "d", VisistatLogin = "mill3", VisistatPassword = "p", VisistatStatCaster = "c" }.Save();
            Begin();
            Assert.Equal("mill3", PropertyWebsiteVisistat.Get(pw.Id).VisistatLogin);
            Assert.Equal(template, PropertyWebsite_Automated.Get(automated.Id).TemplateId);

            // Override delete is an instance method on a row read back, while the automated row is
            // deleted by id through a static method.
            PropertyWebsiteOverride.Get(pw.Id, pageId).Delete();
            PropertyWebsite_Automated.Delete(automated.Id);
            Begin();
            Assert.Null(PropertyWebsiteOverride.Get(pw.Id, pageId));
            Assert.DoesNotContain(PropertyWebsite_Automated.List(), a => a.Id == automated.Id);
        }

        private static CustomPWTemplate_Owner NewOwner(int ownerId, bool isAgent, string code, params PropertyWebsiteTemplate[] templates)
        {
            // The owner is saved first so its Id exists, then one package row links each template
            // to that owner.
            var owner = new CustomPWTemplate_Owner { OwnerId = ownerId, IsAgent = isAgent, Code = code };
            owner.Save();
            foreach (var pwt in templates)
                new CustomPWTemplatePackage { PropertyWebsiteTemplateId = pwt.Id, CustomPWTemplateOwnerId = owner.Id }.Save();
            return owner;
        }

        [Fact]
        public void J52_TheSignUpPageListsPublicTemplatesAndTheOwnersCustomOnes()
        {
            int template = NewTemplate("Content"), me = Next(), them = Next();
            // Weights 2, 1 and 3 decide the order: mine (1) sorts before open (2), and theirs (3)
            // comes last.
            PropertyWebsiteTemplate open = NewPwTemplate(template, null, null, false, 2), mine = NewPwTemplate(template, null, null, true, 1), theirs = NewPwTemplate(template, null, null, true, 3);
            NewOwner(me, true, "GOLD" + me, mine);
            NewOwner(them, true, "GOLD" + them, theirs);
            var ids = new[] { open.Id, mine.Id, theirs.Id };
            // Keeps only this test's three templates, in the order the list returned them, so
            // templates left by other tests cannot change the result.
            Func<List<PropertyWebsiteTemplate>, IEnumerable<int>> ours = list => list.Select(t => t.Id).Where(ids.Contains);

            Begin();
            // An owner who is an agent sees the public template and their own custom one, but not
            // another owner's.
            Assert.Equal(new[] { mine.Id, open.Id }, ours(PropertyWebsiteTemplate.List(me, true)));
            // The owner was saved as an agent, so asking with isAgent false finds no owner row and
            // only the public template remains.
            Assert.Equal(new[] { open.Id }, ours(PropertyWebsiteTemplate.List(me, false)));
            Assert.Equal(new[] { mine.Id, open.Id }, ours(PropertyWebsiteTemplate.List(me, true, "GOLD" + me)));
            // A code belonging to someone else does not unlock this owner's custom template.
            Assert.Equal(new[] { open.Id }, ours(PropertyWebsiteTemplate.List(me, true, "GOLD" + them)));
            Assert.Equal(new[] { open.Id }, ours(PropertyWebsiteTemplate.List()));
            // ListAll ignores ownership and returns every template by weight: mine 1, open 2,
            // theirs 3.
            Assert.Equal(new[] { mine.Id, open.Id, theirs.Id }, ours(PropertyWebsiteTemplate.ListAll()));
        }

        [Fact]
        public void J52_TemplatesOwnersAndPackagesAreFoundPagedUpdatedAndDeleted()
        {
            int template = NewTemplate("Content"), ownerId = Next();
            PropertyWebsiteTemplate first = NewPwTemplate(template, null, null, true), second = NewPwTemplate(template, null, null, true);
            // Two owner rows share one OwnerId and code but differ in IsAgent; only the non-agent
            // row has a package.
            CustomPWTemplate_Owner packaged = NewOwner(ownerId, false, "C" + ownerId, first), bare = NewOwner(ownerId, true, "C" + ownerId);

            Begin();
            // Exists needs OwnerId, IsAgent and code all to match; a different code finds nothing.
            Assert.True(CustomPWTemplate_Owner.Exists(ownerId, false, "C" + ownerId));
            Assert.False(CustomPWTemplate_Owner.Exists(ownerId, false, "other"));
            // Sorted by IsAgent descending, the agent row (bare) comes first, so page 0 of size 1
            // holds only bare while TotalCount still counts both rows.
            CustomDataSource owners = CustomPWTemplate_Owner.List("(OwnerId@Equal@" + ownerId + ")", new List<OrderByStruct> { new OrderByStruct("IsAgent", OrderDirection.Descending) }, 0, 1);
            Assert.Equal(2, owners.TotalCount);
            Assert.Equal(new[] { bare.Id }, owners.DataSource.Cast<CustomPWTemplate_Owner>().Select(o => o.Id));
            // Listing owners for a template returns those not yet packaged with it: bare appears
            // and packaged does not.
            List<int> withoutFirst = CustomPWTemplate_Owner.List(first.Id).Select(o => o.Id).ToList();
            Assert.Contains(bare.Id, withoutFirst);
            Assert.DoesNotContain(packaged.Id, withoutFirst);
            Assert.Equal(packaged.Id, CustomPWTemplatePackage.Get(CustomPWTemplatePackage.ListByTemplate(first.Id).Single().Id).CustomPWTemplateOwnerId);
            CustomDataSource page = PropertyWebsiteTemplate.ListAll("(Name@Equal@" + second.Name + ")", new List<OrderByStruct>(), 0, 10);
            Assert.Equal(new[] { second.Id }, page.DataSource.Cast<PropertyWebsiteTemplate>().Select(t => t.Id));

            PropertyWebsiteTemplate read = PropertyWebsiteTemplate.Get(second.Id);
            read.Theme = "Sea";
            read.Save();
            // Gives second a package so that it has a package row to delete below, and so its own
            // delete is not tested on a template with no packages at all.
            new CustomPWTemplatePackage { PropertyWebsiteTemplateId = second.Id, CustomPWTemplateOwnerId = bare.Id }.Save();
            Begin();
            Assert.Equal("Sea", PropertyWebsiteTemplate.Get(second.Id).Theme);
            CustomPWTemplatePackage.Delete(CustomPWTemplatePackage.ListByTemplate(second.Id).Single().Id);
            CustomPWTemplate_Owner.Delete(packaged.Id);
            PropertyWebsiteTemplate.Delete(second.Id);
            Begin();
            // Both templates' packages are gone: second's was deleted directly, and first's went
            // with its owner.
            Assert.Empty(CustomPWTemplatePackage.ListByTemplate(second.Id).Concat(CustomPWTemplatePackage.ListByTemplate(first.Id)));
            Assert.Null(CustomPWTemplate_Owner.Get(packaged.Id));
            Assert.Null(PropertyWebsiteTemplate.Get(second.Id));
        }

        /// <summary>A listing in the listings database (ralmeVio.Data), with its property, address and one picture.</summary>
        private static int NewListing(string name)
        {
            // This uses the listings database, not the CMS context that the other helpers write
            // to.
            DataDataContext data = new Factory<DataDataContext>().FactoryContext;
            var address = new DataEntities.Address { Street = name + " Street", City = "Oakton" };
            data.Addresses.InsertOnSubmit(address);
            // The address is submitted on its own first so that its generated Id exists before the
            // property refers to it.
            data.SubmitChanges();
            var listing = new DataEntities.Listing { ListingName = name, Property = new DataEntities.Property { AddressId = address.Id } };
            data.Listings.InsertOnSubmit(listing);
            // The listing is submitted before the media row for the same reason: the media needs
            // listing.Id. The default picture's Url is what the sign-up list shows.
            data.SubmitChanges();
            data.ListingMedia.InsertOnSubmit(new DataEntities.ListingMedia { ListingId = listing.Id, Url = "http://img.example/" + name + ".jpg", IsDefault = true });
            data.SubmitChanges();
            return listing.Id;
        }

        /// <summary>An owner buys a package: the owner row is added to the package and saved with it.</summary>
        private static Package_Owner NewPackageOwner(int siteId, int memberId, bool isAgent, double price = 10)
        {
            // The package is saved before the owner is added, and saved again afterwards to store
            // the owner with it.
            var package = new Package { Name = "Package " + Next(), Price = price, MaxWebsites = 3, IsActive = true, ShowOnline = true, Weight = 1 };
            package.Save();
            var owner = new Package_Owner { Id = Guid.NewGuid(), OwnerId = memberId, IsAgent = isAgent, SiteId = siteId, Date = DateTime.Now };
            package.Package_Owners.Add(owner);
            package.Save();
            // The owner row carries the site id, which NewFlow reuses for the website and session.
            return owner;
        }

        private static Screenflow NewFlow(Package_Owner owner, PropertyWebsiteStatus status, string listing, bool active = true, bool agent = true)
        {
            // A null listing makes a session still in sign-up, with ListingId 0, no website and no
            // virtual directory; otherwise a real listing and a website for it are created.
            int? listingId = listing == null ? 0 : NewListing(listing);
            int? pwId = listing == null ? (int?)null : NewWebsite(owner.SiteId, listingId.Value, listing, active).Id;
            // The status, the agent flag and the website's Active flag are the three inputs the
            // session list and the credit count are tested against.
            var flow = new Screenflow { Package_OwnerId = owner.Id, SiteId = owner.SiteId, ListingId = listingId, PropertyWebsiteId = pwId, PropertyWebsiteStatus = (int)status,
                AgentWebsite = agent, Date = DateTime.Now, VirtualDirectory = listing };
            flow.SaveScreenflow();
            return flow;
        }

        /// <summary>
        /// Reduces a page of session rows to their listing names, in order, so the assertions can
        /// compare plain arrays.
        /// </summary>
        private static string[] Names(CustomDataSource source) => source.DataSource.Cast<Package_Owner.CompleteSource>().Select(r => r.ListingName).ToArray();

        [Fact]
        public void J53_AnAgentBuysAPackageSignsUpAndFindsTheGeneratedWebsiteInTheList()
        {
            int siteId = NewSite(), memberId = Next();
            Package_Owner owner = NewPackageOwner(siteId, memberId, true, 49.5);
            // A session with ListingId 0 and no status yet stands for an agent part-way through
            // sign-up.
            new Screenflow { Package_OwnerId = owner.Id, SiteId = siteId, ListingId = 0, AgentWebsite = true, Date = DateTime.Now, SelectedPackageId = owner.PackageId }.SaveScreenflow();
            int listingId = NewListing("Lake view");

            Begin();
            // The owner is found by member id and agent flag, and its package comes with it, as
            // the price of 49.5 shows.
            Package_Owner found = Package_Owner.GetPackageOwner(memberId, true);
            Assert.Equal(owner.Id, found.Id);
            Assert.Equal(49.5, found.Package.Price);
            Screenflow flow = Screenflow.GetByPackageOwner(owner.Id);
            // Sign-up completes here: the session gets the listing, a directory, the new website
            // and the Generated status.
            PropertyWebsite pw = NewWebsite(siteId, listingId, "Lake view");
            flow.ListingId = listingId;
            flow.VirtualDirectory = "lake-view";
            flow.PropertyWebsiteId = pw.Id;
            flow.PropertyWebsiteStatus = (int)PropertyWebsiteStatus.Generated;
            flow.SessionStatus = 1;
            flow.SaveScreenflow();

            Begin();
            Assert.Equal(owner.Id, Package_Owner.GetPackageOwnerBySite(siteId, true).Id);
            Assert.Equal(new[] { flow.ScreenflowId }, Package_Owner.GetPackageOwner(memberId, true).GetAvailable().Select(s => s.ScreenflowId));
            // FreeUrl joins "Agent" or "Broker", taken from AgentWebsite, with the virtual
            // directory: "lake-view" gives "Agent/lake-view".
            Assert.Equal("Agent/lake-view", Screenflow.GetById(flow.ScreenflowId).FreeUrl);
            // The arguments are search text, search field, order, two flags, site, member, page
            // index and page size.
            CustomDataSource list = Package_Owner.GetSource(null, null, new OrderByStruct("ListingName", OrderDirection.ASCENDING), false, false, siteId, memberId, 0, 10);
            Assert.Equal(1, list.TotalCount);
            var row = list.DataSource.Cast<Package_Owner.CompleteSource>().Single();
            // One string checks every column: the address joins street and city ("Lake view
            // Street, Oakton"), and Type shows "Agent" for an agent website.
            Assert.Equal($"{flow.ScreenflowId} {listingId} Lake view|Lake view Street, Oakton|http://img.example/Lake view.jpg {pw.Id} {pw.Url} True Agent",
                $"{row.ScreenflowId} {row.ListingId} {row.ListingName}|{row.ListingAddress}|{row.DefaultListingMedia} {row.PropertyWebsiteId} {row.Url} {row.ActivepRropertyWebsite} {row.Type}");
        }

        [Fact]
        public void J53_PromoCodesHonourTheirTypeActivityAndDateWindow()
        {
            // Every promo code starts with this tag so that the Like search below matches only
            // this test's six packages.
            string tag = "P" + Next();
            DateTime now = DateTime.Now;
            Func<string, int, bool, DateTime?, DateTime?, Package> promo = (code, type, active, start, end) =>
            {
                var p = new Package { Name = code, Price = 10, IsActive = active, PromoCode = tag + code, PromoPackageType = type, StartDate = start, EndDate = end, Weight = 5 };
                p.Save();
                return p;
            };
            // Three packages should be reachable by code or list, and three more cover the failure
            // cases. Type 1 is honoured without dates; type 2 needs a date window that contains
            // now.
            Package always = promo("always", 1, true, null, null), window = promo("window", 2, true, now.AddDays(-1), now.AddDays(1)), off = promo("off", 1, false, null, null);
            promo("expired", 2, true, now.AddDays(-3), now.AddMinutes(-1));
            promo("future", 2, true, now.AddMinutes(1), now.AddDays(3));
            promo("undated", 2, true, null, null);

            Begin();
            Assert.Equal(always.Id, Package.GetActiveByPromoCode(tag + "always").Id);
            Assert.Equal(window.Id, Package.GetActiveByPromoCode(tag + "window").Id);
            // A package that has expired, has not started, is type 2 with no dates, is inactive or
            // does not exist all give null.
            foreach (string code in new[] { "expired", "future", "undated", "off", "unknown" })
                Assert.Null(Package.GetActiveByPromoCode(tag + code));
            // ListPromoCodes still includes the inactive package's code, while ListAll leaves the
            // inactive package out.
            Assert.Contains(tag + "off", Package.ListPromoCodes());
            List<int> listed = Package.ListAll().Select(p => p.Id).ToList();
            Assert.Contains(always.Id, listed);
            Assert.DoesNotContain(off.Id, listed);
            // The six tagged packages sorted by name are always, expired, future, off, undated,
            // window; page index 1 of size 2 skips the first two and returns future and off.
            CustomDataSource page = Package.ListAll("(PromoCode@Like@" + tag + ")", new List<OrderByStruct> { new OrderByStruct("Name", OrderDirection.Ascending) }, 1, 2);
            // The count covers all six matches, including the inactive one, not only the two rows
            // on the page.
            Assert.Equal(6, page.TotalCount);
            Assert.Equal(new[] { "future", "off" }, page.DataSource.Cast<Package>().Select(p => p.Name));

            Package.Delete(off.Id);
            Begin();
            Assert.Null(Package.Get(off.Id));
        }

        [Fact]
        public void J53_SessionsByStateOnlyGeneratedWebsitesAreListedAndOnlyActiveOnesCountAsCredits()
        {
            int siteId = NewSite(), agent = Next(), broker = Next();
            // One agent owner and one broker owner on the same site, so the list can be checked
            // for one member and for the whole site.
            Package_Owner agentOwner = NewPackageOwner(siteId, agent, true), brokerOwner = NewPackageOwner(siteId, broker, false);
            Screenflow alpha = NewFlow(agentOwner, PropertyWebsiteStatus.Generated, "Alpha");
            Screenflow beta = NewFlow(agentOwner, PropertyWebsiteStatus.FreePreview, "Beta");
            Screenflow pending = NewFlow(agentOwner, PropertyWebsiteStatus.PendingPayment, "Pending");
            NewFlow(agentOwner, PropertyWebsiteStatus.Generated, "Gamma", active: false);
            // signingUp has no listing or website; delta is the only broker website.
            Screenflow signingUp = NewFlow(agentOwner, PropertyWebsiteStatus.NotGenerated, null), delta = NewFlow(brokerOwner, PropertyWebsiteStatus.Generated, "Delta", agent: false);
            // Dated two days back and with no website, this session is the one ListInactive should
            // report.
            var old = new Screenflow { Package_OwnerId = brokerOwner.Id, SiteId = siteId, Date = DateTime.Now.AddDays(-2) };
            old.SaveScreenflow();

            Begin();
            var byName = new OrderByStruct("ListingName", OrderDirection.ASCENDING);
            // For the agent alone only Generated sessions appear: Beta (FreePreview) and Pending
            // are left out, while the inactive Gamma is still listed.
            Assert.Equal(new[] { "Alpha", "Gamma" }, Names(Package_Owner.GetSource(null, null, byName, false, false, siteId, agent, 0, 10)));
            // With the second flag set, the broker's Delta is listed too, beside the agent's own
            // generated websites.
            Assert.Equal(new[] { "Alpha", "Delta", "Gamma" }, Names(Package_Owner.GetSource(null, null, byName, false, true, siteId, agent, 0, 10)));
            // With the first flag set and member 0, every generated website on the site is listed.
            Assert.Equal(new[] { "Alpha", "Delta", "Gamma" }, Names(Package_Owner.GetSource(null, null, byName, true, false, siteId, 0, 0, 10)));
            // Searching the ListingAddress field matches "Alpha Street, Oakton" although the
            // search text is in upper case.
            Assert.Equal(new[] { "Alpha" }, Names(Package_Owner.GetSource("ALPHA STREET", "ListingAddress", byName, true, false, siteId, 0, 0, 10)));
            Assert.Equal(new[] { "Delta" }, Names(Package_Owner.GetSource("delta", null, byName, true, false, siteId, 0, 0, 10)));
            // Sorted by Type descending, "Broker" comes before "Agent", so the single row on page
            // 0 is Delta while all three are counted.
            CustomDataSource page = Package_Owner.GetSource(null, null, new OrderByStruct("Type", OrderDirection.DESCENDING), true, false, siteId, 0, 0, 1);
            Assert.Equal(3, page.TotalCount);
            Assert.Equal(new[] { "Delta" }, Names(page));

            // For the agent the session returned is the one still signing up, not one of the
            // finished ones.
            Assert.Equal(signingUp.ScreenflowId, Screenflow.GetByPackageOwner(agentOwner.Id).ScreenflowId);
            Assert.Null(Screenflow.GetByPackageOwner(brokerOwner.Id));
            // A broker session's FreeUrl begins with "Broker".
            Assert.Equal("Broker/Delta", Screenflow.GetById(delta.ScreenflowId).FreeUrl);
            List<Guid> inactive = Screenflow.ListInactive().Select(f => f.ScreenflowId).ToList();
            Assert.Contains(old.ScreenflowId, inactive);
            Assert.DoesNotContain(delta.ScreenflowId, inactive);
            // Four sessions have an active website: Alpha, Beta, Pending and Delta. Gamma's
            // website is inactive, and the signing-up and old sessions have none.
            Assert.Equal(4, Package_Owner.GetActiveCreditsCount(siteId));
            // The agent's available sessions are Alpha, Beta and Pending, leaving out Gamma with
            // its inactive website and the session with no website.
            Assert.Equal(new[] { alpha.ScreenflowId, beta.ScreenflowId, pending.ScreenflowId }.OrderBy(g => g),
                Package_Owner.GetPackageOwner(agent, true).GetAvailable().Select(s => s.ScreenflowId).OrderBy(g => g));
            Screenflow.GetById(old.ScreenflowId).Delete();
            Begin();
            Assert.Null(Screenflow.GetById(old.ScreenflowId));

            // a generated session without a listing or website is listed, and a search passes it by
            Package_Owner lone = NewPackageOwner(siteId, Next(), true);
            // A Generated session with no listing, no website and no virtual directory.
            new Screenflow { Package_OwnerId = lone.Id, SiteId = siteId, PropertyWebsiteStatus = (int)PropertyWebsiteStatus.Generated, AgentWebsite = true, Date = DateTime.Now }.SaveScreenflow();
            Begin();
            // The session is listed with a null name, but any search text excludes it, since it
            // has no name or address to match.
            Assert.Equal(new string[] { null }, Names(Package_Owner.GetSource(null, null, byName, false, false, siteId, lone.OwnerId, 0, 10)));
            Assert.Empty(Names(Package_Owner.GetSource("alpha", null, byName, false, false, siteId, lone.OwnerId, 0, 10)));
        }
    }
}
