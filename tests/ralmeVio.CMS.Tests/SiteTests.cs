/*
 * Runs the CMS site layer end to end against a database. Each test builds its fixtures through the
 * static helpers at the top (template, site, page, section, alias), calls Begin(), and then reads
 * the data back through the entity classes' static getters, list methods and cache maps. It
 * asserts on ids, field values and row order. Fixture names go through Unique, and most assertions
 * filter by those names or by the ids the helpers return, so rows left by other tests do not
 * change the outcome. The shared Noon timestamp, shifted with AddDays, lets stored insert and
 * update times be compared exactly and lets rows be ordered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using System.Xml.Linq;
using ralmeVio.CMS.Data.DataContext;
using ralmeVio.CMS.Data.Entities;
using ralmeVio.DataCore;
using Xunit;

namespace ralmeVio.CMS.Tests
{
    /// <summary>Section B: sites and aliases (J05-J17).</summary>
    public class SiteTests : WebRequest
    {
        /// <summary>
        /// Every timestamp the helpers write comes from this one value, so stored times can be
        /// compared with Assert.Equal, and AddDays offsets give rows a known order.
        /// </summary>
        private static readonly DateTime Noon = new DateTime(2026, 4, 2, 12, 0, 0);

        /// <summary>
        /// Id 0 is passed here, as in every create call in these tests, and the returned value is
        /// used as the new template's id.
        /// </summary>
        private static int NewTemplate() { return Template.SaveChanges(0, Unique("tpl"), "/t", null); }

        /// <summary>A site made through the admin's create call; its id read back from the site list.</summary>
        private static int NewSite(string name, int templateId, bool advertising = true)
        {
            // The template id is passed as a string, and the home URL and webmaster address are
            // built from the name, so each site gets values of its own; the two Noon arguments are
            // the insert and update stamps.
            Site.SaveOrUpdateSite(0, templateId.ToString(), name, null, "http://" + name + ".example", null, null, null, null,
                "web@" + name + ".example", "About the site", advertising, null, Noon, Noon, false);
            // The save's return value is ignored and the id is found by name instead, so Single
            // throws if no site or more than one site has that name; callers therefore pass names
            // from Unique.
            return Site.GetSites().Single(s => s.Name == name).Id;
        }

        /// <summary>
        /// Overload that gives the site a fresh template of its own and leaves advertising on.
        /// </summary>
        private static int NewSite(string name) { return NewSite(name, NewTemplate()); }

        private static int NewPage(int siteId, int templateId, string title, int position)
        {
            // Every page is stored as PageType.Home. Position sets the page's order among the
            // site's pages, and J10 relies on it when it checks which page a site without a
            // default page starts on.
            var page = new Page { SiteId = siteId, TemplateId = templateId, Title = title, Position = position,
                PageType = PageType.Home, InsertTimeStamp = Noon, UpdateTimeStamp = Noon };
            page.Save();
            // Page.Id is only read after Save has assigned it.
            return page.Id;
        }

        private static int NewSection(int pageId)
        {
            // The page id is passed as a string and a fresh Guid string fills one argument, so
            // each section gets a different value there; the returned value is the new section id.
            return Section.SaveorUpdateSection(0, pageId.ToString(), "1", "Text", true, Guid.NewGuid().ToString(), "", "1", "", Noon);
        }

        private static int NewAlias(int siteId, string url, string route = null, int? propertyWebsiteId = null)
        {
            // Alias id 0 creates a row with Noon as both timestamps; only the URL, route string
            // and property website id vary, and the page and file arguments stay null.
            return SiteAlias.SaveOrUpdateSiteAlias(siteId, 0, url, Noon, Noon, null, route, null, null, null, propertyWebsiteId);
        }

        /// <summary>
        /// Takes any sequence of Site objects, typed or not, such as a list result's DataSource,
        /// and returns their ids in the order given.
        /// </summary>
        private static List<int> Ids(IEnumerable sites) { return sites.Cast<Site>().Select(s => s.Id).ToList(); }

        /// <summary>
        /// Reads a property by reflection from untyped rows such as those from BindSites,
        /// BindPortals and the SiteException lists; GetProperty returns null for an unknown name,
        /// so a misspelt name throws NullReferenceException.
        /// </summary>
        private static object Field(object row, string name) { return row.GetType().GetProperty(name).GetValue(row, null); }

        [Fact]
        public void J05_ASiteIsFoundByIdInTheListsAndByItsUserSite()
        {
            string name = Unique("look");
            int templateId = NewTemplate();
            int id = NewSite(name, templateId);
            // The "0" prefix sorts this site's name before the first one even though it is created
            // later, so the index check below shows that GetSites orders by name and not by
            // insertion.
            int before = NewSite("0" + name, templateId);
            int homeId = NewPage(id, templateId, "Home", 1);
            Site.UpdateDefaultPage(id, Page.GetPageById(homeId));
            // Id 0 creates the user; the UserSite row links it to the site, and
            // GetSiteByUserSiteId must map that link's id back to the site id.
            int userId = User.SaveChanges(0, Unique("u"), "Ann", "Lee", "ann@example.com", "pw", null, true, true);
            int userSiteId = UserSite.SaveChanges(0, null, id, userId);

            Begin();
            Site site = Site.GetSiteById(id);
            Assert.Equal(name, site.Name);
            // Assert.Same requires a second GetSiteById call to return the very same object, while
            // the no-cache getter is only checked by value.
            Assert.Same(site, Site.GetSiteById(id));
            Assert.Equal(name, Site.GetSiteByIdNoCache(id).Name);
            Assert.Equal(templateId, site.SiteTemplate.Id);
            Assert.Equal(homeId, site.DefaultSitePage.Id);
            Assert.Equal(new[] { homeId }, site.SitePages.Select(p => p.Id));
            List<int> all = Site.GetSites().Select(s => s.Id).ToList();
            Assert.True(all.IndexOf(before) < all.IndexOf(id));
            Assert.Equal(all, Site.GetQueryableSites().Select(s => s.Id).ToList());
            Assert.Contains(id, Ids(Site.SelSites()));
            // BindSites rows expose Id and Name as strings, so the id is compared as
            // id.ToString().
            Assert.Contains(Site.BindSites().Cast<object>(), o => (string)Field(o, "Id") == id.ToString() && (string)Field(o, "Name") == name);
            Assert.Equal(id, Site.GetSiteByUserSiteId(userSiteId));

            // For an unknown id the cached getter returns null but the no-cache getter returns an
            // object with Id 0, so callers of the two must test the result differently.
            Assert.Null(Site.GetSiteById(-5));
            Assert.Equal(0, Site.GetSiteByIdNoCache(-5).Id);
        }

        [Fact]
        public void J06_TheAdminGridFiltersByDescriptionOrAliasThenOrdersAndPages()
        {
            string token = Unique("grid");
            int templateId = NewTemplate();
            int described = NewSite("b" + token, templateId);
            // This site matches the Description filter through its own description text.
            Site.UpdateDescription(described, "Lake houses " + token);
            int changed = NewSite("c" + token, templateId);
            int sectionId = NewSection(NewPage(changed, templateId, "Home", 1));
            // The SectionChange row takes the section's id and carries the token, while the site's
            // own description stays "About the site"; this site can match the Description filter
            // only through a section on one of its pages.
            Factory<DataCMSDataContext>.Insert(new SectionChange { Id = sectionId, Description = "changed " + token });
            // Rows added through Factory.Insert reach the database only after SubmitChanges.
            Factory<DataCMSDataContext>.SubmitChanges();
            int aliased = NewSite("a" + token, templateId);
            // This site can be found only through its alias URL, which contains the token.
            NewAlias(aliased, "www." + token + ".example");
            // This name lacks the token, so the site must stay out of every result below.
            NewSite("d" + Unique("other"), templateId);

            Begin();
            var byDescription = Site.List(new List<Criteria> { new Criteria { Key = "Description", Value = token } }, null, null);
            // The ids are sorted before comparing because the test leaves the order of filtered
            // rows open.
            Assert.Equal(new[] { described, changed }, Ids(byDescription.DataSource).OrderBy(i => i));
            Assert.Equal(2, byDescription.TotalCount);
            var byAlias = Site.List(new List<Criteria> { new Criteria { Key = "Alias", Value = token } }, null, null);
            Assert.Equal(new[] { aliased }, Ids(byAlias.DataSource));

            var order = new List<OrderByStruct> { new OrderByStruct("Name", OrderDirection.Descending) };
            // Expression in the form (Field@Operator@Value); it keeps sites whose Name is like the
            // token, which all three prefixed sites are.
            string expression = "(Name@Like@" + token + ")";
            // Names beginning "c", "b" and "a", sorted descending, give changed, described and
            // aliased.
            Assert.Equal(new[] { changed, described, aliased }, Ids(Site.List(null, expression, order).DataSource));
            // Page index 1 with page size 2: the first page of the three ordered rows holds two
            // sites, so the second holds only aliased, while TotalCount still counts all 3.
            var secondPage = Site.List(null, expression, order, 1, 2);
            Assert.Equal(new[] { aliased }, Ids(secondPage.DataSource));
            Assert.Equal(3, secondPage.TotalCount);
            // No site has the token both in an alias and in a description or section change, so an
            // empty result shows that the criteria are combined so that every one must match.
            var both = new List<Criteria> { new Criteria { Key = "Alias", Value = token }, new Criteria { Key = "Description", Value = token } };
            Assert.Empty(Ids(Site.List(both, expression, order).DataSource));
        }

        [Fact]
        public void J07_ASiteIsCreatedEditedAndReadBackFresh()
        {
            string name = Unique("edit");
            int templateId = NewTemplate();
            int id = NewSite(name, templateId);
            Site created = Site.GetSiteById(id);
            Assert.Equal(Noon, created.InsertTimeStamp);
            // A site created without a default page has DefaultPageId null.
            Assert.Null(created.DefaultPageId);

            Begin();
            int pageId = NewPage(id, templateId, "Home", 1);
            // Update call with the existing id. The insert stamp is given as Noon plus 5 days, yet
            // InsertTimeStamp stays Noon below, while the update stamp of Noon plus 1 day is
            // stored.
            Site.SaveOrUpdateSite(id, templateId.ToString(), name + "x", pageId, "http://new.example", "fb", "tw", "yt", "blog",
                "new@example.com", "New text", false, 7, Noon.AddDays(5), Noon.AddDays(1), true);
            Begin();
            Site site = Site.GetSiteById(id);
            Assert.Equal(name + "x", site.Name);
            Assert.Equal(pageId, site.DefaultPageId);
            Assert.Equal(Noon, site.InsertTimeStamp);
            Assert.Equal(Noon.AddDays(1), site.UpdateTimeStamp);
            // The fields are compared as one array in the order of the save's arguments; 7 is the
            // value passed as the logo id.
            Assert.Equal(new object[] { "http://new.example", "fb", "tw", "yt", "blog", "new@example.com", "New text", false, 7, true },
                new object[] { site.HomeUrl, site.FacebookUrl, site.TwitterUrl, site.YouTubeUrl, site.BlogUrl, site.WebMasterEmail,
                    site.Description, site.EnableAdvertising, site.LogoId, site.HideFromLinksPage });

            int otherTemplate = NewTemplate();
            int otherPage = NewPage(id, templateId, "Other", 2);
            // UpdateDescription and UpdateMobileSettings trim their strings: "  Trimmed  " is read
            // back as "Trimmed", and " dark " as "dark".
            Site.UpdateDescription(id, "  Trimmed  ");
            Site.UpdateSuspendedStatus(id, true);
            // UpdateTemplate and UpdateDefaultPage take loaded entities, here fetched with the
            // no-cache getters, and the site is checked afterwards for their ids.
            Site.UpdateTemplate(id, Template.GetTemplateByIdNoCache(otherTemplate));
            Site.UpdateDefaultPage(id, Page.GetPageByIdNoCache(otherPage));
            Site.UpdateMobileSettings(id, " dark ", " http://m.example ", true);
            Begin();
            site = Site.GetSiteById(id);
            Assert.Equal("Trimmed", site.Description);
            Assert.True(site.IsSuspended);
            Assert.Equal(otherTemplate, site.TemplateId);
            Assert.Equal(otherPage, site.DefaultPageId);
            Assert.Equal(new object[] { "dark", "http://m.example", true }, new object[] { site.MobileSiteTheme, site.MobileSiteURL, site.MobileSiteEnabled });
        }

        [Fact]
        public void J08_DisablingASiteStopsItsUsersAndAdvertisingAndEnablingRestoresThem()
        {
            int id = NewSite(Unique("able"));
            int userId = User.SaveChanges(0, Unique("Ann"), "Ann", "Lee", "ann@example.com", "pw", null, true, true);
            // This user gets the fixed name "SyriVoAdmin" instead of a Unique one, and the
            // assertions below expect its UserSite link to stay active when the site is disabled.
            int adminId = User.SaveChanges(0, "SyriVoAdmin", "Admin", null, "admin@example.com", "pw", null, true, true);
            int user = UserSite.SaveChanges(0, null, id, userId);
            int admin = UserSite.SaveChanges(0, null, id, adminId);
            // A new site is not enabled, so this first toggle enables it; no
            // SITE_HAS_HAD_ADVERTISING setting may exist after it.
            Site.EnableDisableWebsite(id);
            Begin();
            Assert.True(Site.GetSiteById(id).IsEnabled);
            Assert.DoesNotContain(AsSite(id, () => Setting.SiteSettings(id)), s => s.Key == Site.SITE_HAS_HAD_ADVERTISING);

            Begin();
            // The second toggle disables the site. Advertising is switched off, the ordinary
            // user's link is deactivated, and "Yes" is stored under SITE_HAS_HAD_ADVERTISING
            // because advertising had been on.
            Site.EnableDisableWebsite(id);
            Begin();
            Site site = Site.GetSiteById(id);
            Assert.False(site.IsEnabled);
            Assert.False(site.EnableAdvertising);
            Assert.False(UserSite.GetUserSiteById(user).IsActiveUser);
            Assert.True(UserSite.GetUserSiteById(admin).IsActiveUser);
            Assert.Equal("Yes", Setting.SelSettingBySiteIdSettingsKey(id, Site.SITE_HAS_HAD_ADVERTISING).Value);

            Begin();
            // The third toggle enables the site again and turns advertising and the user's link
            // back on.
            Site.EnableDisableWebsite(id);
            Begin();
            site = Site.GetSiteById(id);
            Assert.True(site.IsEnabled);
            Assert.True(site.EnableAdvertising);
            Assert.True(UserSite.GetUserSiteById(user).IsActiveUser);
        }

        [Fact]
        public void J08_AdvertisingStaysOffForASiteThatNeverHadIt()
        {
            // The false argument creates the site with advertising off, so disabling it stores an
            // empty value under SITE_HAS_HAD_ADVERTISING instead of "Yes".
            int id = NewSite(Unique("noads"), NewTemplate(), false);
            Site.EnableDisableWebsite(id);
            Site.EnableDisableWebsite(id);
            Begin();
            Assert.Equal("", Setting.SelSettingBySiteIdSettingsKey(id, Site.SITE_HAS_HAD_ADVERTISING).Value);
            // Enabling again leaves advertising off.
            Site.EnableDisableWebsite(id);
            Begin();
            Assert.True(Site.GetSiteById(id).IsEnabled);
            Assert.False(Site.GetSiteById(id).EnableAdvertising);
        }

        [Fact]
        public void J09_DeletingASiteRemovesItsAliasesPagesSectionsSettingsAndTemplates()
        {
            int templateId = NewTemplate();
            int id = NewSite(Unique("gone"), templateId);
            int keep = NewSite(Unique("keep"), templateId);
            int keptAlias = NewAlias(keep, Unique("kept") + ".example");
            int aliasId = NewAlias(id, Unique("gone") + ".example");
            int homeId = NewPage(id, templateId, "Home", 1);
            int otherId = NewPage(id, templateId, "Other", 2);
            Site.UpdateDefaultPage(id, Page.GetPageById(homeId));
            int homeSection = NewSection(homeId);
            int otherSection = NewSection(otherId);
            // A section setting, a section template, two site settings and an application list
            // template are attached, so the delete's reach into each of those tables can be
            // checked below.
            Setting.SaveBySectionIdAndKey(homeSection, "Color", "red");
            SectionTemplate.SaveorUpdate(Guid.NewGuid(), otherSection.ToString(), Guid.NewGuid().ToString(), "");
            Setting.SaveOrUpdateBySiteIdAndKey(id, "Phone", "555");
            Setting.SaveOrUpdateBySiteIdAndKey(id, "SiteVersion", "V25");
            ApplicationListTemplate.SaveorUpdate(Guid.NewGuid(), Guid.NewGuid().ToString(), id.ToString(), "0", "1", SiteVersion.V25);

            Begin();
            Assert.Equal(2, AsSite(id, () => Site.GetSiteById(id).SitePages.Count));
            Assert.Contains(AsSite(id, SiteAlias.GetSitesAlias), a => a.Id == aliasId);
            Assert.Single(AsSite(id, () => Section.GetSections(homeId)));
            // SQL Server's foreign keys, which the stand-in does not create: Page.SiteId and Site.DefaultPageId.
            var keys = new DataCMSDataContext();
            // Each trigger aborts a delete while a dependent row still exists: the site row cannot
            // go while pages reference it, and a page cannot go while a site still names it as
            // default. The WHEN clause limits each trigger to this site, and the id in its name
            // gives every run its own trigger. DeleteSite therefore has to clear the default page,
            // then remove the pages, and only then remove the site.
            keys.ExecuteCommand($"CREATE TRIGGER SitePages{id} BEFORE DELETE ON Site WHEN OLD.SiteId = {id} AND EXISTS (SELECT 1 FROM Page WHERE SiteId = OLD.SiteId) BEGIN SELECT RAISE(ABORT, 'Page.SiteId'); END");
            keys.ExecuteCommand($"CREATE TRIGGER DefaultPage{id} BEFORE DELETE ON Page WHEN OLD.SiteId = {id} AND EXISTS (SELECT 1 FROM Site WHERE DefaultPageId = OLD.PageId) BEGIN SELECT RAISE(ABORT, 'Site.DefaultPageId'); END");
            Begin();
            // DeleteSite takes the id as a string.
            Site.DeleteSite(id.ToString());

            Begin();
            Assert.Null(AsSite(id, () => Site.GetSiteById(id)));
            Assert.Empty(AsSite(id, () => Page.GetPagesBySite(id)));
            Assert.Empty(AsSite(id, () => Section.GetSections(homeId)));
            Assert.DoesNotContain(AsSite(id, SiteAlias.GetSitesAlias), a => a.Id == aliasId);
            // The checks below query the tables through a new context instead of the cached
            // getters; for a missing site, GetSiteByIdNoCache returns an object whose Name is
            // null.
            var db = new DataCMSDataContext();
            Assert.Null(Site.GetSiteByIdNoCache(id).Name);
            Assert.Empty(db.SiteAlias.Where(a => a.SiteId == id));
            Assert.Empty(db.Pages.Where(p => p.SiteId == id));
            Assert.Empty(db.Sections.Where(s => s.PageId == homeId || s.PageId == otherId));
            Assert.Empty(db.Settings.Where(s => s.SiteId == id || s.SectionId == homeSection));
            Assert.Empty(db.SectionTemplates.Where(t => t.SectionId == otherSection));
            Assert.Empty(db.ApplicationListTemplates.Where(t => t.SiteId == id));
            // The other site and its alias must survive, so the delete is limited to the one site.
            Assert.NotNull(Site.GetSiteByIdNoCache(keep).Name);
            Assert.Contains(SiteAlias.GetSitesAlias(), a => a.Id == keptAlias);
            Assert.DoesNotContain(SiteAlias.GetSitesAlias(), a => a.Id == aliasId);
        }

        [Fact]
        public void J10_AHostResolvesToItsSiteAndStartPage()
        {
            int templateId = NewTemplate();
            int id = NewSite(Unique("host"), templateId);
            int firstPage = NewPage(id, templateId, "First", 1);
            int homePage = NewPage(id, templateId, "Home", 2);
            string host = Unique("www.host") + ".example";
            int aliasId = NewAlias(id, " " + host + "// ", "listing=5", 4711);
            Begin();
            // With no default page set, the alias starts on the site's position-1 page, "First",
            // not on the page titled Home.
            Assert.Equal(firstPage, SiteAlias.GetSitesAliasByID(aliasId).DefaultSitePage.Id);

            Begin();
            Site.UpdateDefaultPage(id, Page.GetPageById(homePage));
            Begin();
            // After UpdateDefaultPage, the cached alias resolves to the new default page.
            Assert.Contains(new KeyValuePair<string, KeyValuePair<int, int>>(host.ToUpper(), new KeyValuePair<int, int>(aliasId, id)), SiteAlias.SitesAliasCollection());
            SiteAlias alias = (SiteAlias)SiteAlias.SitesAliasObjectsCollection()[(host + "//").ToUpper()];
            Assert.Equal(homePage, alias.DefaultSitePage.Id);
            Assert.Equal(aliasId, SiteAlias.GetSiteAliasBySiteIdAndUrl(id, host + "//").Id);
            // A URL already held by an alias is reported unavailable, and an unused one is
            // reported available.
            Assert.False(SiteAlias.IsUrlavailable(host + "//"));
            Assert.True(SiteAlias.IsUrlavailable(Unique("free") + ".example"));
            Assert.Equal(new[] { aliasId }, SiteAlias.List(id).Select(a => a.Id));
            Assert.Equal(new[] { aliasId }, SiteAlias.ListByPropWebsite(4711).Select(a => a.Id));
            Assert.Contains(SiteAlias.FilterByRoute("listing=5"), a => a.Id == aliasId);

            // A second alias for property website 4711 with the later insert stamp of Noon plus 1
            // day is the one GetLastAliasByPropertyWebsite returns; an unknown property id gives
            // null.
            int newer = SiteAlias.SaveOrUpdateSiteAlias(id, 0, Unique("b") + ".example", Noon.AddDays(1), Noon, null, null, null, null, null, 4711);
            Assert.Equal(newer, SiteAlias.GetLastAliasByPropertyWebsite(4711).Id);
            Assert.Null(SiteAlias.GetLastAliasByPropertyWebsite(-1));
        }

        [Fact]
        public void J11_AliasesAreSavedUpdatedAndDeleted()
        {
            int id = NewSite(Unique("alias"));
            int pageId = NewPage(id, Site.GetSiteById(id).TemplateId, "Home", 1);
            string url = Unique("a") + ".example";
            // Create with page, route, script and stylesheet values but no property website id.
            int aliasId = SiteAlias.SaveOrUpdateSiteAlias(id, 0, url, Noon, Noon, "home.aspx", "r=1", "a.js", "a.css", "p.css");
            Assert.Contains(SiteAlias.GetSitesAlias(), a => a.Id == aliasId);

            Begin();
            // The same call with the alias id updates every field, now with property website 12;
            // SaveFacebookKey then sets the key on its own.
            SiteAlias.SaveOrUpdateSiteAlias(id, aliasId, url, Noon, Noon.AddDays(1), "start.aspx", "r=2", "b.js", "b.css", "q.css", 12);
            SiteAlias.SaveFacebookKey(aliasId, "fb-key");
            Begin();
            SiteAlias alias = SiteAlias.GetSitesAlias().Single(a => a.Id == aliasId);
            Assert.Equal(new object[] { "start.aspx", "r=2", "b.js", "b.css", "q.css", 12, "fb-key", Noon.AddDays(1) },
                new object[] { alias.DefaultPage, alias.RouteValues, alias.JsFiles, alias.PageCssFiles, alias.PopupCssFiles,
                    alias.PropertyWebsiteId, alias.FacebookKey, alias.UpdateTimeStamp });

            string renamed = Unique("r") + ".example";
            // UpdateSiteAliasUrl trims the new URL, so the padded value is read back without its
            // spaces.
            SiteAlias.UpdateSiteAliasUrl(aliasId, " " + renamed + " ");
            Begin();
            Assert.Equal(renamed, AsSite(id, SiteAlias.GetSitesAlias).Single(a => a.Id == aliasId).Url);
            Begin();
            alias = SiteAlias.GetSitesAliasByID(aliasId);
            // Setting PageId on a loaded alias and calling SaveOrUpdate keeps its URL and makes
            // DefaultSitePage that page.
            alias.PageId = pageId;
            alias.SaveOrUpdate();
            Begin();
            alias = AsSite(id, SiteAlias.GetSitesAlias).Single(a => a.Id == aliasId);
            Assert.Equal(renamed, alias.Url);
            Assert.Equal(pageId, alias.PageId);
            Assert.Equal(pageId, alias.DefaultSitePage.Id);

            int second = NewAlias(id, Unique("s") + ".example");
            SiteAlias.DeleteSiteAlias(aliasId);
            // The second alias's URL is read before the delete. A URL the site does not have and a
            // repeated delete of an id already gone must both pass without an exception.
            SiteAlias.DeleteBySiteIdAndUrl(id, SiteAlias.GetSitesAliasByID(second).Url);
            SiteAlias.DeleteBySiteIdAndUrl(id, "never.example");
            SiteAlias.DeleteSiteAlias(aliasId);
            Begin();
            Assert.Empty(SiteAlias.List(id));
            Assert.DoesNotContain(SiteAlias.GetSitesAlias(), a => a.SiteId == id);
        }

        [Fact]
        public void J12_AQueryStringValueGetsOneIdPerSite()
        {
            int site = NewSite(Unique("qs"));
            int other = NewSite(Unique("qs"));
            // The lookup returns the site's existing row for the value or inserts a new one, which
            // gets a non-zero id.
            QueryString first = QueryString.GetQueryStringOrAddNewBySiteIdAndValue(site, "Beds=3");
            Assert.NotEqual(0, first.Id);

            Begin();
            // Matching ignores case, so "beds=3" returns the row made for "Beds=3", while the same
            // value on another site gets a separate id.
            Assert.Equal(first.Id, QueryString.GetQueryStringOrAddNewBySiteIdAndValue(site, "beds=3").Id);
            QueryString elsewhere = QueryString.GetQueryStringOrAddNewBySiteIdAndValue(other, "Beds=3");
            Assert.NotEqual(first.Id, elsewhere.Id);
            QueryString second = QueryString.GetQueryStringOrAddNewBySiteIdAndValue(site, "Baths=2");
            Assert.Equal(new[] { first.Id, second.Id }, QueryString.SiteQueryStrings(site).Select(q => q.Id).OrderBy(i => i));
            Assert.Equal("Baths=2", QueryString.GetQueryStringBySiteIdAndId(site, second.Id).Value);
            // Lookup by id is limited to the given site, so another site's row returns null.
            Assert.Null(QueryString.GetQueryStringBySiteIdAndId(site, elsewhere.Id));
            // Three rows across the two sites: Beds=3 and Baths=2 on the first, Beds=3 on the
            // second.
            Assert.Equal(3, QueryString.AllQueryStrings().Count(q => q.SiteId == site || q.SiteId == other));

            // Changing Value and saving updates the row in place, so the site still has 2 rows.
            second.Value = "Baths=4";
            second.Save();
            Begin();
            Assert.Equal("Baths=4", QueryString.AllQueryStrings().Single(q => q.Id == second.Id).Value);
            Assert.Equal(2, QueryString.SiteQueryStrings(site).Count);
            // A row saved through the instance Save is also found by the case-insensitive lookup.
            var pool = new QueryString { SiteId = site, Value = "Pool=1" };
            pool.Save();
            Begin();
            Assert.Equal(pool.Id, QueryString.GetQueryStringOrAddNewBySiteIdAndValue(site, "pool=1").Id);
        }

        [Fact]
        public void J13_PortalsListTheSitesThatAdvertiseOnThem()
        {
            string name = Unique("p");
            // Id 0 creates the portal; 3 and true are read back as LogoResourceId and Active, and
            // the last argument is an expression in the (Field@Operator@Value) form.
            Portal.SaveOrUpdatePortal(0, name, "http://portal.example", Noon, 3, true, "(Price@Greater@1)");
            int portalId = Portal.GetPortalsNoCache().Single(p => p.Name == name).Id;
            string hidden = Unique("h");
            Portal.SaveOrUpdatePortal(0, hidden, "http://hidden.example", Noon, 3, false, "");
            int hiddenId = Portal.GetPortalsNoCache().Single(p => p.Name == hidden).Id;
            int site = NewSite(Unique("adv"));
            // The site gets an AdminEditListings setting in the same expression form.
            Setting.SaveOrUpdateBySiteIdAndKey(site, "AdminEditListings", "(Agent@Equal@1)");

            Begin();
            Portal portal = Portal.GetPortalById(portalId);
            Assert.Equal(new object[] { "http://portal.example", Noon, 3, true }, new object[] { portal.URL, portal.LastExport, portal.LogoResourceId, portal.Active });
            Assert.Contains(Portal.BindPortals().Cast<object>(), o => (string)Field(o, "Id") == portalId.ToString());
            // ListBySite includes the active portal and leaves out the one saved with Active
            // false.
            Assert.Contains(portalId, Portal.ListBySite(site).Cast<Portal>().Select(p => p.Id));
            Assert.DoesNotContain(hiddenId, Portal.ListBySite(site).Cast<Portal>().Select(p => p.Id));
            // A SiteException for the site and portal removes that portal from the site's list.
            SiteException.SaveorUpdateSiteException(0, site, portalId);
            Assert.DoesNotContain(portalId, Portal.ListBySite(site).Cast<Portal>().Select(p => p.Id));
            var root = new XStreamingElement("feed");
            portal.Advertise(root, new ralmeVio.Data.FormatFeedSerialize());
            // After Advertise, the element must render as an empty <feed /> with nothing written
            // into it.
            Assert.Empty(root.ToString().Replace("<feed />", ""));

            // Saving with the existing id updates the portal instead of adding one.
            Portal.SaveOrUpdatePortal(portalId, name, "http://moved.example", Noon, 4, false, "");
            Begin();
            Assert.Equal("http://moved.example", Portal.GetPortalById(portalId).URL);
            Assert.Null(Portal.GetPortalById(-1));
        }

        [Fact]
        public void J14_SiteExceptionsPairASiteWithAPortal()
        {
            string portalName = Unique("p");
            Portal.SaveOrUpdatePortal(0, portalName, "http://p.example", Noon, 0, true, "");
            int portalId = Portal.GetPortalsNoCache().Single(p => p.Name == portalName).Id;
            string siteName = Unique("ex");
            int site = NewSite(siteName);
            SiteException.SaveorUpdateSiteException(0, site, portalId);

            Begin();
            SiteException pair = SiteException.GetSiteExceptionBySiteandPortal(site, portalId);
            Assert.Equal(pair.Id, SiteException.GetSiteExceptionById(pair.Id).Id);
            object byPortal = SiteException.SiteExceptionsByPortalId(portalId).Cast<object>().Single();
            // Rows by portal carry the site's name under Name, while rows by site carry the
            // portal's name under Name.
            Assert.Equal(new object[] { pair.Id, site, siteName }, new[] { Field(byPortal, "Id"), Field(byPortal, "SiteId"), Field(byPortal, "Name") });
            object bySite = SiteException.SiteExceptionsBySiteId(site).Cast<object>().Single();
            Assert.Equal(new object[] { pair.Id, portalId, portalName }, new[] { Field(bySite, "Id"), Field(bySite, "PortalId"), Field(bySite, "Name") });
            // A site and portal pair that has no exception returns null.
            Assert.Null(SiteException.GetSiteExceptionBySiteandPortal(site, portalId + 1000));

            // Deleting the same id twice must not throw.
            SiteException.DelSiteExceptionById(pair.Id);
            SiteException.DelSiteExceptionById(pair.Id);
            Begin();
            Assert.Null(SiteException.GetSiteExceptionById(pair.Id));
            Assert.Empty(SiteException.SiteExceptionsBySiteId(site).Cast<object>());
        }

        [Fact]
        public void J15_AGoogleBaseAccountIsKeptPerSite()
        {
            int site = NewSite(Unique("gb"));
            // The boolean passed to Save is true for this new account and false when the loaded
            // account is saved again below.
            new GoogleBaseAccount { SiteId = site, FeedName = "feed", FtpUser = "ftp", FtpPassword = "pw", LastExport = Noon, GoogleId = 9, Active = true }.Save(true);
            Begin();
            GoogleBaseAccount account = GoogleBaseAccount.GetBySiteId(site);
            Assert.Equal(new object[] { "feed", "ftp", 9, Noon, true }, new object[] { account.FeedName, account.FtpUser, account.GoogleId, account.LastExport, account.Active });
            account.FeedName = "renamed";
            account.Save(false);
            Begin();
            account = GoogleBaseAccount.GetBySiteId(site);
            Assert.Equal("renamed", account.FeedName);
            // After Delete, GetBySiteId returns null for the site.
            account.Delete();
            Begin();
            Assert.Null(GoogleBaseAccount.GetBySiteId(site));
        }

        private static DesignView NewProof(int siteId, int? parentId, string version, bool showToClient)
        {
            // The four-byte file is saved first so its assigned Id can be stored in the view's
            // ResourceId.
            var file = new Resource { FileName = version + ".png", Uploaded = Noon, MimeType = "image/png", FileContent = new Binary(new byte[] { 1, 2, 3, 4 }) };
            file.Save();
            var view = new DesignView { SiteId = siteId, ResourceId = file.Id, ParentId = parentId, DateUploaded = Noon, Version = version, ShowToClient = showToClient };
            DesignView.Save(view);
            return view;
        }

        [Fact]
        public void J16_DesignProofsFormATreeAndDeletingANodeDeletesItsBranchAndFiles()
        {
            int site = NewSite(Unique("dv"));
            DesignView root = NewProof(site, null, "1.0", true);
            DesignView child = NewProof(site, root.Id, "1.1", false);
            DesignView grandchild = NewProof(site, child.Id, "1.1.1", true);
            DesignView other = NewProof(site, null, "2.0", true);

            Begin();
            // ListBySite returns every proof, BindDesignView only those with no parent, and
            // ListByParentId only the direct children.
            Assert.Equal(new[] { root.Id, child.Id, grandchild.Id, other.Id }, DesignView.ListBySite(site).Select(d => d.Id).OrderBy(i => i));
            Assert.Equal(new[] { root.Id, other.Id }, DesignView.BindDesignView(site).Select(d => d.Id).OrderBy(i => i));
            Assert.Equal(new[] { child.Id }, DesignView.ListByParentId(root.Id).Select(d => d.Id));
            Assert.Equal("1.1", DesignView.GetById(child.Id).Version);
            // The criteria query leaves out the child, the only proof saved with ShowToClient
            // false.
            Assert.Equal(new[] { root.Id, grandchild.Id, other.Id }, DesignView.GetBySiteIdCriteria("(SiteId@Equal@" + site + ")").Select(d => d.Id).OrderBy(i => i));
            // The Resource class from the Files namespace is used here to read the stored file
            // content.
            Assert.NotNull(ralmeVio.Files.Data.Entities.Resource.GetById(child.ResourceId).FileContent);

            // Deleting the root removes its child and grandchild along with their Resource rows
            // and file content; the unrelated root stays.
            DesignView.DeleteById(root.Id);
            Begin();
            Assert.Equal(new[] { other.Id }, DesignView.ListBySite(site).Select(d => d.Id));
            // GetById for a deleted id returns an object with Id 0 instead of null.
            Assert.Equal(0, DesignView.GetById(child.Id).Id);
            foreach (DesignView gone in new[] { root, child, grandchild })
            {
                Assert.Null(Resource.SelResourceByID(gone.ResourceId));
                Assert.Null(ralmeVio.Files.Data.Entities.Resource.GetById(gone.ResourceId).FileContent);
            }
        }

        [Fact]
        public void J17_BugsListOpenOnesFirstNewestFirstAndDelete()
        {
            string title = Unique("bug");
            var oldOpen = new Bug { ShortTitle = title, Description = "d", ObservedBy = "ann", ObservedDate = Noon };
            var newOpen = new Bug { ShortTitle = title, Description = "d", ObservedBy = "ann", ObservedDate = Noon.AddDays(1) };
            var fixedBug = new Bug { ShortTitle = title, Description = "d", ObservedBy = "ann", ObservedDate = Noon.AddDays(2), Fixed = true, FixedBy = "bob" };
            // The bugs are saved in a different order from the one List must return.
            foreach (Bug bug in new[] { oldOpen, fixedBug, newOpen }) bug.Save();

            Begin();
            // List puts open bugs before those marked Fixed and, within each group, newer
            // ObservedDate first: newOpen (Noon plus 1 day), then oldOpen, then fixedBug, even
            // though fixedBug has the newest date.
            Assert.Equal(new[] { newOpen.Id, oldOpen.Id, fixedBug.Id }, Bug.List().Where(b => b.ShortTitle == title).Select(b => b.Id));
            // A second Delete of the same id must not throw.
            Bug.Delete(newOpen.Id);
            Bug.Delete(newOpen.Id);
            Begin();
            Assert.Null(Bug.Get(newOpen.Id));
            Assert.Equal(new[] { oldOpen.Id, fixedBug.Id }, Bug.List().Where(b => b.ShortTitle == title).Select(b => b.Id));
        }
    }
}
