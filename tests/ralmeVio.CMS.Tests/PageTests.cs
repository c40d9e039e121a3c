/*
 * Exercises the Page data layer and what hangs off it. That covers lookups by id, type and site;
 * the alias and type maps used for routing; the page tree and positions; saves and deletes that
 * take sections, role grants and menu items with them; SEO meta eligibility; page groups; and
 * menus. The helpers insert templates, sites, module types and static HTML straight through the
 * request's context, while pages and sections go through Save. Many tests read a list or map once,
 * change rows in a later request, and read again to show the cached result follows the change;
 * AsSite wraps calls made for one site's id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ralmeVio.CMS.Data;
using ralmeVio.CMS.Data.Entities;
using ralmeVio.Log.DAO;
using Xunit;

namespace ralmeVio.CMS.Tests
{
    /// <summary>J18-J24: pages, their routing maps and tree, page role grants, SEO reports, page groups and menus.</summary>
    public class PageTests : WebRequest
    {

        /// <summary>
        /// Inserted straight through the context and submitted at once, bypassing any Save. Both
        /// Factory instances give the same context within a request.
        /// </summary>
        private static Template NewTemplate()
        {
            string name = Unique("tpl");
            var template = new Template { Name = name, BasePath = "~/Templates/" + name, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now };
            new Factory().FactoryContext.Templates.InsertOnSubmit(template);
            new Factory().FactoryContext.SubmitChanges();
            return template;
        }

        /// <summary>
        /// Each site gets a fresh template of its own, which its pages use whenever they name none.
        /// </summary>
        private static Site NewSite()
        {
            string name = Unique("site");
            var site = new Site { Name = name, HomeUrl = "http://" + name + ".example", WebMasterEmail = "web@" + name + ".example", DefaultPageId = 0, IsEnabled = true, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now };
            site.Template = NewTemplate();
            new Factory().FactoryContext.Sites.InsertOnSubmit(site);
            new Factory().FactoryContext.SubmitChanges();
            return site;
        }

        /// <summary>A page saved as the admin pages save one: a new Page, then Save.</summary>
        private static Page NewPage(Site site, string alias, PageType type, int position, int? parentId = null, int? templateId = null, ContentPageType content = ContentPageType.General)
        {
            // A null templateId leaves the page on its site's template, and a null parentId makes
            // it a top-level page of the site.
            var page = new Page
            {
                SiteId = site.Id, PageAlias = alias, Title = "Title " + alias, PageType = type, Position = position, ParentPageId = parentId,
                TemplateId = templateId, ContentPageType = content, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now
            };
            page.Save();
            return page;
        }

        private static ModuleType NewModuleType(int category)
        {
            var module = new ModuleType { Name = Unique("mod"), AssemblyName = "Modules", ClassName = "Module", Path = "~/Modules/m.ascx", EditPath = "~/Modules/e.ascx", Category = category, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now };
            new Factory().FactoryContext.ModuleTypes.InsertOnSubmit(module);
            new Factory().FactoryContext.SubmitChanges();
            return module;
        }

        private static StaticHtml NewStaticHtml()
        {
            var html = new StaticHtml { Name = Unique("html"), Content = "<p>Hi</p>", InsertDate = DateTime.Now };
            new Factory().FactoryContext.M_StaticHtmls.InsertOnSubmit(html);
            new Factory().FactoryContext.SubmitChanges();
            return html;
        }

        /// <summary>
        /// The section is added to the page's Sections and stored by saving the page again. Each
        /// section gets a new placeholder Guid, so no two sections share one.
        /// </summary>
        private static Section AddSection(Page page, ModuleType module, int position, int? staticHtmlId = null)
        {
            var section = new Section { ModuleTypeId = module.Id, Title = Unique("sec"), PlaceHolderId = Guid.NewGuid(), Position = position, StaticHtmlId = staticHtmlId, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now };
            page.Sections.Add(section);
            page.Save();
            return section;
        }

        // ---- J18 look up pages ----

        [Fact]
        public void J18_PagesAreFoundByIdTypeAndSite()
        {
            Site site = NewSite();
            Template own = NewTemplate();
            Page home = NewPage(site, "home", PageType.Home, 1);
            Page about = NewPage(site, "about", PageType.About, 2, templateId: own.Id);
            Page aboutTwo = NewPage(site, "about-two", PageType.About, 3);

            Begin();
            Page read = Page.GetPageById(home.Id);
            Assert.Equal("Title home", read.Title);
            Assert.Equal(site.Name, read.PageSite.Name);
            // A page with no template of its own reports its site's template.
            Assert.Equal(site.TemplateId, read.PageTemplate.Id);
            Assert.Equal(own.Id, Page.GetPageById(about.Id).PageTemplate.Id);
            // Two About pages exist; the expected one is about, saved first at position 2, not
            // about-two at position 3.
            Assert.Equal(about.Id, Page.GetPageByType(site.Id, PageType.About).Id);
            // A site's pages come back in position order.
            Assert.Equal(new[] { home.Id, about.Id, aboutTwo.Id }, Page.GetPagesBySite(site.Id).Select(p => p.Id));
        }

        [Fact]
        public void J18_UncachedAndTemplateLookupsStaticHtmlSectionsAndMissingPages()
        {
            Site site = NewSite();
            Template own = NewTemplate();
            ModuleType module = NewModuleType(1);
            StaticHtml html = NewStaticHtml();
            Page page = NewPage(site, "towns", PageType.Towns, 1, templateId: own.Id);
            Section section = AddSection(page, module, 4, html.Id);
            Page other = NewPage(site, "other", PageType.About, 2);
            // Read before the second site's Towns page exists, so it can be compared with a read
            // in the next request.
            List<Page> before = Page.GetPagesByType(PageType.Towns);
            Page second = NewPage(NewSite(), "towns", PageType.Towns, 1);

            Begin();
            Assert.Equal("Title towns", Page.SelPageByID(page.Id).Title);
            Assert.Equal("Title towns", Page.GetPageByIdNoCache(page.Id).Title);
            Assert.Equal(page.Id, Page.GetPageByTypeNoCache(site.Id, PageType.Towns).Id);
            // Only this site's two pages are counted; the second site's Towns page is left out.
            Assert.Equal(2, Page.GetPagesBySiteNoCache(site.Id).Count);
            Assert.Contains(Page.GetPages(), p => p.Id == second.Id);
            // BindPages gives rows whose text includes the page title.
            Assert.Contains(Page.BindPages().Cast<object>(), row => row.ToString().Contains("Title other"));
            // An empty string drops that filter. With no site id, every site's pages on the
            // template match; with no template id, every page of the site matches.
            Assert.Equal(new[] { page.Id }, Page.GetBySiteAndTemplateID(site.Id.ToString(), own.Id.ToString()).Cast<Page>().Select(p => p.Id));
            Assert.Equal(new[] { page.Id }, Page.GetBySiteAndTemplateID("", own.Id.ToString()).Cast<Page>().Select(p => p.Id));
            Assert.Equal(new[] { page.Id, other.Id }, Page.GetBySiteAndTemplateID(site.Id.ToString(), "").Cast<Page>().Select(p => p.Id));
            Assert.Equal(page.Id, Page.GetByStaticHtml(html.Id).Id);
            // The page's sections, here its one static HTML section.
            Assert.Equal(new[] { section.Id }, Page.GetPageById(page.Id).PageSections.Select(s => s.Id));
            Assert.Null(Page.GetPageById(page.Id).CurrentPageGroup);
            Assert.Contains(before, p => p.Id == page.Id);
            // a page of the type saved after the list was read is listed in the next request
            Assert.Contains(Page.GetPagesByType(PageType.Towns), p => p.Id == second.Id);
            // Missing pages give null from GetPageById and SelPageByID, yet SelPageByID(0) and the
            // uncached lookup give a blank page with Id 0.
            Assert.Null(Page.GetPageById(second.Id + 1000));
            Assert.Null(Page.SelPageByID(second.Id + 1000));
            Assert.Equal(0, Page.SelPageByID(0).Id);
            Assert.Equal(0, Page.GetPageByIdNoCache(second.Id + 1000).Id);
        }

        // ---- J19 routing maps ----

        [Fact]
        public void J19_AliasAndTypeMapsLeadToThePages()
        {
            Site site = NewSite();
            Page home = NewPage(site, "Home", PageType.Home, 1);
            Page contact = NewPage(site, "Contact-Us", PageType.ContactUs, 2);
            Page contactTwo = NewPage(site, "contact-office", PageType.ContactUs, 3);
            // A page with a null alias.
            NewPage(site, null, PageType.ContactUs, 4);

            Begin();
            Hashtable aliases = Page.PagesAlias(site.Id);
            // PagesAlias keys are upper case, and the page with no alias is left out, giving three
            // entries.
            Assert.Equal(contact.Id, aliases["CONTACT-US"]);
            Assert.Equal(3, aliases.Count);
            Dictionary<string, int> exact = Page.DictionaryPagesAlias(site.Id);
            Assert.Equal(home.Id, exact["Home"]);
            // DictionaryPagesAlias keeps the alias's case, so an upper-case key misses.
            Assert.False(exact.ContainsKey("HOME"));
            Dictionary<PageType, int> types = Page.DictionaryPagesTypes(site.Id);
            // The map holds one entry per page type. Of the three ContactUs pages it keeps
            // Contact-Us, saved first and lowest in position, so Home and ContactUs make two
            // entries.
            Assert.Equal(contact.Id, types[PageType.ContactUs]);
            Assert.Equal(2, types.Count);
        }

        [Fact]
        public void J19_MapsShowAPageSavedAfterTheyWereRead()
        {
            Site site = NewSite();
            var group = new PageGroup { Name = Unique("group"), SiteId = site.Id };
            group.Save();
            NewPage(site, "home", PageType.Home, 1);
            // Reads every map and list once, so each is cached before the new page is saved.
            AsSite(site.Id, () => (Page.PagesAlias(site.Id), Page.DictionaryPagesAlias(site.Id), Page.DictionaryPagesTypes(site.Id),
                Page.GetPagesByType(PageType.Search), PageGroup.ListPages(group.Id)));

            Begin();
            // The new page is saved in a later request, after the maps were read.
            var search = new Page { SiteId = site.Id, PageAlias = "search", Title = "Search", PageType = PageType.Search, Position = 2,
                PageGroupId = group.Id, ShowOnGroup = true, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now };
            search.Save();

            Begin();
            Assert.Equal(search.Id, AsSite(site.Id, () => Page.PagesAlias(site.Id))["SEARCH"]);
            Assert.Equal(search.Id, AsSite(site.Id, () => Page.DictionaryPagesAlias(site.Id))["search"]);
            Assert.Equal(search.Id, AsSite(site.Id, () => Page.DictionaryPagesTypes(site.Id))[PageType.Search]);
            Assert.Contains(AsSite(site.Id, () => Page.GetPagesByType(PageType.Search)), p => p.Id == search.Id);
            Assert.Equal(new[] { search.Id }, AsSite(site.Id, () => PageGroup.ListPages(group.Id)).Select(p => p.Id));

            // a deleted page leaves the maps and lists that were read with it
            Page.DelPageById(search.Id);
            Begin();
            Assert.False(AsSite(site.Id, () => Page.DictionaryPagesTypes(site.Id)).ContainsKey(PageType.Search));
            Assert.DoesNotContain(AsSite(site.Id, () => Page.GetPagesByType(PageType.Search)), p => p.Id == search.Id);
            Assert.Empty(AsSite(site.Id, () => PageGroup.ListPages(group.Id)));
        }

        // ---- J20 tree and ordering ----

        [Fact]
        public void J20_TreeOfPagesWithNextSubpageTypeAndPositions()
        {
            Site site = NewSite();
            Page home = NewPage(site, "home", PageType.Home, 1);
            Page first = NewPage(site, "first", PageType.Subpage1, 1, home.Id);
            Page second = NewPage(site, "second", PageType.Subpage2, 2, home.Id);
            Page about = NewPage(site, "about", PageType.About, 2);
            ModuleType module = NewModuleType(1);
            AddSection(home, module, 4);
            AddSection(home, module, 2);

            Begin();
            // The highest section position is 4, even though that section was added before the one
            // at 2; a page with no sections gives 0.
            Assert.Equal(4, Page.GetMaxSectionPosition(home.Id));
            Assert.Equal(0, Page.GetMaxSectionPosition(about.Id));
            // Only top-level pages count as the site's child nodes; the subpages sit under home.
            Assert.Equal(new[] { home.Id, about.Id }, Site.GetChildNodes(site.Id).Select(p => p.Id).OrderBy(i => i));
            Assert.Equal(new[] { first.Id, second.Id }, Page.GetChildPages(home.Id).Select(p => p.Id));
            Assert.Equal(2, Page.GetPageSubPage(home.Id).TotalCount);
            Assert.Equal(2, Page.GetSubpagesCount(home.Id));
            Assert.Equal(2, Site.NbOfChildren(home.Id));
            // The highest position among home's subpages is 2; a page with no subpages gives 0.
            Assert.Equal(2, Page.GetMaxSubpagePosition(home.Id));
            Assert.Equal(0, Page.GetMaxSubpagePosition(about.Id));
            // Subpage1 and Subpage2 are taken, so the next one is Subpage3.
            Assert.Equal(PageType.Subpage3, Page.GetNextFreeSubpageType(site.Id));
            var withSub = Page.GetWithSubPage(site.Id);
            // Only pages that have subpages are listed; DataSource holds them as a List of Page,
            // and TotalCount counts them.
            Assert.Equal(new[] { home.Id }, ((List<Page>)withSub.DataSource).Select(p => p.Id));
            Assert.Equal(1, withSub.TotalCount);
        }

        [Fact]
        public void J20_NextFreeSubpageTypeLooksOnlyAtSubpages()
        {
            Site plain = NewSite();
            NewPage(plain, "home", PageType.Home, 1);
            // A site with no subpages starts at Subpage1.
            Assert.Equal(PageType.Subpage1, Page.GetNextFreeSubpageType(plain.Id));

            Site seo = NewSite();
            NewPage(seo, "home", PageType.Home, 1);
            NewPage(seo, "sub", PageType.Subpage4, 2);
            NewPage(seo, "seo", PageType.SEOPage, 3);
            NewPage(seo, "pw", PageType.PropertyWebsiteSendToFriend, 4);
            // Only Subpage4 is in use, yet the answer is Subpage5, not the free Subpage1: the
            // result follows the highest subpage type, and the SEO and send-to-friend pages are
            // not counted.
            Assert.Equal(PageType.Subpage5, Page.GetNextFreeSubpageType(seo.Id));

            Site empty = NewSite();
            // A site with no pages at all also starts at Subpage1.
            Assert.Equal(PageType.Subpage1, Page.GetNextFreeSubpageType(empty.Id));
        }

        [Fact]
        public void J20_MovesShowInListsAndPagesReadInAnEarlierRequest()
        {
            Site site = NewSite();
            Page a = NewPage(site, "a", PageType.Subpage1, 1);
            Page b = NewPage(site, "b", PageType.Subpage2, 2);
            Page other = NewPage(NewSite(), "other", PageType.Home, 1);

            Begin();
            // Cached here, so the later read shows whether the cache followed the moves.
            Assert.Equal(new[] { a.Id, b.Id }, Page.GetPagesBySite(site.Id).Select(p => p.Id));
            Assert.Equal(1, Page.GetPageById(a.Id).Position);
            Assert.Null(Page.GetPageById(b.Id).ParentPageId);
            // Moving a page under a page of another site throws.
            Assert.Throws<Exception>(() => Page.ChangePageParent(a.Id, other.Id));

            Begin();
            // b goes under a, then the two swap positions, so b takes 1 and a takes 2.
            Page.ChangePageParent(b.Id, a.Id);
            Page.SwapPagesPosition(a.Id, b.Id);

            Begin();
            Assert.Equal(new[] { b.Id, a.Id }, Page.GetPagesBySiteNoCache(site.Id).OrderBy(p => p.Position).Select(p => p.Id));
            // The list cached in the first request now shows b first, with a as b's parent.
            Assert.Equal(new[] { b.Id, a.Id }, Page.GetPagesBySite(site.Id).Select(p => p.Id));
            Assert.Equal(2, Page.GetPageById(a.Id).Position);
            Assert.Equal(a.Id, Page.GetPagesBySite(site.Id).First().ParentPageId);
            Assert.Equal(new[] { b.Id }, Page.GetChildPages(a.Id).Select(p => p.Id));
        }

        // ---- J21 save and delete pages, page role grants ----

        [Fact]
        public void J21_APageIsSavedChangedAndDeletedWithItsSectionsGrantsAndMenuItems()
        {
            Site site = NewSite();
            ModuleType module = NewModuleType(1);
            Page page = NewPage(site, "news", PageType.News, 1);
            Section section = AddSection(page, module, 1);
            // The role is new; it is stored along with the grant when the page is saved.
            var role = new Role { Name = Unique("role"), InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now };
            page.PageRoles.Add(new PageRole { Role = role, ViewAllowed = true });
            page.Save();
            var item = NewMenuItem(site, page);

            Begin();
            Page read = Page.GetPageById(page.Id);
            Assert.Equal("Title news", read.Title);
            PageRole grant = PageRole.AllPageRoles().Single(r => r.PageId == page.Id);
            Assert.True(grant.ViewAllowed);
            Assert.Equal(grant.Id, PageRole.GetPageRoleById(grant.Id).Id);
            read.Title = "Latest news";
            read.Save();

            Begin();
            Assert.Equal("Latest news", Page.GetPageById(page.Id).Title);
            // The title change is logged with its old and new values, keyed by the page's type
            // name, id and field.
            Assert.Contains(new LogDataContext().ActionLogs.Where(l => l.EntityType == typeof(Page).FullName && l.ObjectId == page.Id.ToString() && l.Field == "Title").ToList(),
                l => l.OldValue == "Title news" && l.NewValue == "Latest news");
            Assert.Equal("Latest news", Page.GetPagesBySite(site.Id).Single().Title);
            // A non-numeric id is accepted without throwing and deletes nothing.
            Page.DeletePage("not a number");
            // Deleting the page also removes its sections, its menu item and its role grant, as
            // the asserts below check.
            Page.DeletePage(page.Id.ToString());

            Begin();
            Assert.Null(Page.GetPageById(page.Id));
            Assert.Empty(Page.GetPagesBySite(site.Id));
            Assert.Null(Section.GetSectionById(section.Id));
            Assert.Null(MenuItem.Get(item.Id));
            Assert.Null(PageRole.GetPageRoleById(grant.Id));
        }

        [Fact]
        public void J21_GrantsAreDeletedOneByOneOrPerPageAndASiteLosesAllItsPages()
        {
            Site site = NewSite();
            var role = new Role { Name = Unique("role"), InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now };
            Page one = NewPage(site, "one", PageType.Home, 1);
            Page two = NewPage(site, "two", PageType.About, 2);
            one.PageRoles.Add(new PageRole { Role = role, ViewAllowed = true });
            one.PageRoles.Add(new PageRole { Role = role, EditAllowed = true });
            one.Save();
            two.PageRoles.Add(new PageRole { Role = role, ViewAllowed = true });
            two.Save();
            var item = NewMenuItem(site, two);
            // Cached under the site, so the site-wide delete must clear these reads.
            Assert.Equal(2, AsSite(site.Id, () => Page.GetPagesBySite(site.Id)).Count);
            AsSite(site.Id, () => (Page.PagesAlias(site.Id), Page.DictionaryPagesTypes(site.Id), Page.GetPagesByType(PageType.About)));

            Begin();
            int[] grants = PageRole.AllPageRoles().Where(r => r.PageId == one.Id).Select(r => r.Id).ToArray();
            PageRole.DelPageRoleById(grants[0]);
            // Deleting the same grant twice is expected not to throw.
            PageRole.DelPageRoleById(grants[0]);
            Assert.Equal(new[] { grants[1] }, PageRole.AllPageRoles().Where(r => r.PageId == one.Id).Select(r => r.Id));
            // The rest of page one's grants are removed in one call.
            PageRole.DelPageRoleByPage(one.Id);
            Assert.Empty(PageRole.AllPageRoles().Where(r => r.PageId == one.Id));

            Begin();
            // All of the site's pages go, together with their grants and menu items, and the
            // cached maps and lists come back empty.
            Page.DelPageBySite(site.Id);
            Begin();
            Assert.Empty(AsSite(site.Id, () => Page.GetPagesBySite(site.Id)));
            Assert.Empty(AsSite(site.Id, () => Page.PagesAlias(site.Id)));
            Assert.Empty(AsSite(site.Id, () => Page.DictionaryPagesTypes(site.Id)));
            Assert.DoesNotContain(AsSite(site.Id, () => Page.GetPagesByType(PageType.About)), p => p.Id == two.Id);
            Assert.Empty(PageRole.AllPageRoles().Where(r => r.PageId == two.Id));
            Assert.Null(MenuItem.Get(item.Id));
        }

        // ---- J22 SEO/meta eligibility and module usage ----

        [Fact]
        public void J22_MetaEligibilityAndModuleUsage()
        {
            Site site = NewSite();
            ModuleType listing = NewModuleType(5);
            ModuleType text = NewModuleType(1);
            StaticHtml html = NewStaticHtml();
            Page general = NewPage(site, "general", PageType.Home, 1);
            Page withListing = NewPage(site, "listing", PageType.Search, 2);
            AddSection(withListing, listing, 1);
            AddSection(withListing, listing, 2);
            Page content = NewPage(site, "content", PageType.About, 3, content: ContentPageType.ContentPage);
            AddSection(content, text, 1);
            Page seo = NewPage(site, "seo", PageType.SEOPage, 4, content: ContentPageType.SEOPage);
            AddSection(seo, text, 1, html.Id);

            Begin();
            // A Home page with no sections is not eligible; the other three are, in the order
            // shown.
            Assert.Equal(new[] { content.Id, withListing.Id, seo.Id }, Page.FindEligiblePagesForMeta(site.Id).Select(p => p.Id));
            // Narrowed to pages of the given types that hold a section of the given module type;
            // Home alone matches none.
            Assert.Equal(new[] { withListing.Id }, Page.FindEligiblePagesForMeta(listing.Id, site.Id, new List<PageType> { PageType.Search, PageType.Home }).Select(p => p.Id));
            Assert.Empty(Page.FindEligiblePagesForMeta(listing.Id, site.Id, new List<PageType> { PageType.Home }));
            // Meta can be edited for the page with listing sections and for the SEO page, but not
            // for the plain Home page.
            Assert.True(Page.CanEditMetaForPage(withListing.Id));
            Assert.True(Page.CanEditMetaForPage(seo.Id));
            Assert.False(Page.CanEditMetaForPage(general.Id));
            Assert.True(Page.HavePageByModuleId(listing.Id, site.Id));
            // Only pages of the given site count.
            Assert.False(Page.HavePageByModuleId(listing.Id, site.Id + 1000));
            Assert.True(Page.HaveSeoPages(site.Id));
            Assert.False(Page.HaveSeoPages(NewSite().Id));
        }

        // ---- J23 page groups ----

        [Fact]
        public void J23_AGroupListsItsPagesAndDeletingItDetachesThem()
        {
            Site site = NewSite();
            var group = new PageGroup { Name = Unique("group"), SiteId = site.Id, DisplayedOnPages = true };
            group.Save();
            Page shown = NewPage(site, "shown", PageType.Home, 2);
            Page hidden = NewPage(site, "hidden", PageType.About, 1);
            // Both pages join the group, but only shown is marked to show on it.
            shown.PageGroupId = group.Id; shown.ShowOnGroup = true; shown.Save();
            hidden.PageGroupId = group.Id; hidden.ShowOnGroup = false; hidden.Save();
            var menu = new Menu { Name = "Main", PageGroupId = group.Id };
            menu.Save();
            var item = new MenuItem { MenuId = menu.Id, PageId = shown.Id, Title = "Shown", Weight = 1 };
            item.Save();

            Begin();
            Assert.Contains(PageGroup.GetBySiteId(site.Id), g => g.Id == group.Id);
            Assert.Equal(group.Name, PageGroup.GetBySiteIdNoCache(site.Id).Single().Name);
            Assert.Equal(group.Name, PageGroup.GetPageGroupById(group.Id).Name);
            // A null id gives null.
            Assert.Null(PageGroup.GetPageGroupById(null));
            Assert.True(PageGroup.Get(group.Id).DisplayedOnPages);
            // ListPages leaves out the page not marked to show, although that page still names the
            // group as its current one.
            Assert.Equal(new[] { shown.Id }, PageGroup.ListPages(group.Id).Select(p => p.Id));
            Assert.Equal(group.Id, Page.GetPageById(hidden.Id).CurrentPageGroup.Id);

            Begin();
            // Deleting the group removes its menus and their items, and detaches its pages rather
            // than deleting them.
            PageGroup.Delete(group.Id, site.Id);

            Begin();
            Assert.Null(PageGroup.Get(group.Id));
            Assert.Empty(PageGroup.GetBySiteId(site.Id));
            Assert.Null(Menu.Get(menu.Id));
            Assert.Null(MenuItem.Get(item.Id));
            Assert.Null(Page.GetPageById(shown.Id).PageGroupId);
            Assert.Null(Page.GetPageByIdNoCache(hidden.Id).PageGroupId);
        }

        [Fact]
        public void J23_GroupChangesShowInTheNextRequest()
        {
            Site site = NewSite();
            var group = new PageGroup { Name = Unique("b-group"), SiteId = site.Id };
            group.Save();
            // Empty reads are made first, so the later asserts show the cached lists following the
            // changes.
            Assert.Empty(PageGroup.ListPages(group.Id));
            Assert.Single(PageGroup.GetBySiteId(site.Id));

            Begin();
            Page page = NewPage(site, "joined", PageType.Home, 1);
            page.PageGroupId = group.Id; page.ShowOnGroup = true;
            page.Save();
            var second = new PageGroup { Name = Unique("a-group"), SiteId = site.Id };
            second.Save();
            PageGroup read = PageGroup.Get(group.Id);
            read.Name = "renamed";
            read.Save();

            Begin();
            Assert.Equal(new[] { page.Id }, PageGroup.ListPages(group.Id).Select(p => p.Id));
            // The site's groups come back with the a- name before the b- name, regardless of the
            // order they were made in.
            Assert.Equal(new[] { second.Id, group.Id }, PageGroup.GetBySiteId(site.Id).Select(g => g.Id));
            Assert.Equal("renamed", PageGroup.GetPageGroupById(group.Id).Name);
            // A group id that does not exist is deleted without throwing.
            PageGroup.Delete(group.Id + 1000, site.Id);
        }

        // ---- J24 menus and menu items ----

        private static MenuItem NewMenuItem(Site site, Page page)
        {
            // Each call makes its own group and menu for the single item.
            var group = new PageGroup { Name = Unique("menus"), SiteId = site.Id };
            group.Save();
            var menu = new Menu { Name = Unique("menu"), PageGroupId = group.Id };
            menu.Save();
            var item = new MenuItem { MenuId = menu.Id, PageId = page.Id, Title = "Go to " + page.PageAlias };
            item.Save();
            return item;
        }

        [Fact]
        public void J24_MenusHoldItemsThatOpenPages()
        {
            Site site = NewSite();
            Page home = NewPage(site, "home", PageType.Home, 1);
            Page about = NewPage(site, "about", PageType.About, 2);
            var group = new PageGroup { Name = Unique("group"), SiteId = site.Id };
            group.Save();
            var menu = new Menu { Name = "Top", PageGroupId = group.Id };
            menu.Save();
            var toHome = new MenuItem { MenuId = menu.Id, PageId = home.Id, Title = "Home", Weight = 1 };
            toHome.Save();
            var toAbout = new MenuItem { MenuId = menu.Id, PageId = about.Id, Title = "About", Weight = 2, ExternalLink = "http://example.org" };
            toAbout.Save();

            Begin();
            Assert.Equal("Top", Menu.ListByPageGroup(group.Id).Single().Name);
            Menu read = Menu.Get(menu.Id);
            Assert.Equal(new[] { "Home", "About" }, read.Items.Select(i => i.Title));
            Assert.Equal(new[] { toHome.Id, toAbout.Id }, MenuItem.List(menu.Id).Select(i => i.Id));
            // PageToOpen follows the item's PageId to the page.
            Assert.Equal("about", MenuItem.Get(toAbout.Id).PageToOpen.PageAlias);
            Assert.Equal(toAbout.Id, MenuItem.ListByPageId(about.Id).Single().Id);
            Assert.Equal("http://example.org", MenuItem.Get(toAbout.Id).ExternalLink);

            // an item pointed at another page opens that page
            MenuItem moved = MenuItem.Get(toHome.Id);
            // Assigning Page switches PageToOpen without any save.
            moved.Page = Page.GetPageByIdNoCache(about.Id);
            Assert.Equal("about", moved.PageToOpen.PageAlias);
        }

        [Fact]
        public void J24_MenuAndItemChangesShowInTheNextRequest()
        {
            Site site = NewSite();
            Page home = NewPage(site, "home", PageType.Home, 1);
            Page about = NewPage(site, "about", PageType.About, 2);
            var group = new PageGroup { Name = Unique("group"), SiteId = site.Id };
            group.Save();
            var menu = new Menu { Name = "Top", PageGroupId = group.Id };
            menu.Save();
            var toHome = new MenuItem { MenuId = menu.Id, PageId = home.Id, Title = "Home" };
            toHome.Save();
            // Filled now, so the next request's reads show whether they follow the changes.
            Assert.Single(Menu.ListByPageGroup(group.Id));
            Assert.Single(MenuItem.List(menu.Id));

            Begin();
            var footer = new Menu { Name = "Footer", PageGroupId = group.Id };
            footer.Save();
            var toAbout = new MenuItem { MenuId = menu.Id, PageId = about.Id, Title = "About" };
            toAbout.Save();
            MenuItem.Delete(toHome.Id);
            // Deleting the same item twice is expected not to throw.
            MenuItem.Delete(toHome.Id);

            Begin();
            Assert.Equal(new[] { "Top", "Footer" }, Menu.ListByPageGroup(group.Id).Select(m => m.Name));
            Assert.Equal(new[] { toAbout.Id }, MenuItem.List(menu.Id).Select(i => i.Id));
            // Removes every item that opens about.
            MenuItem.DeleteByPageId(about.Id);

            Begin();
            Assert.Empty(MenuItem.List(menu.Id));
            Assert.Empty(Menu.Get(menu.Id).Items);
            var last = new MenuItem { MenuId = menu.Id, PageId = home.Id, Title = "Home again" };
            last.Save();
            // When read under the site, the new item shows in Items at once.
            Assert.Single(AsSite(site.Id, () => Menu.Get(menu.Id).Items));
            Menu.Delete(menu.Id, site.Id);
            // A repeated menu delete is tolerated as well.
            Menu.Delete(menu.Id, site.Id);

            Begin();
            Assert.Null(Menu.Get(menu.Id));
            Assert.Null(MenuItem.Get(last.Id));
            // Deleting one menu leaves the group's other menu in place.
            Assert.Equal(new[] { "Footer" }, Menu.ListByPageGroup(group.Id).Select(m => m.Name));
            // The deleted menu's items are gone from its item list too.
            Assert.Empty(AsSite(site.Id, () => MenuItem.List(menu.Id)));
        }
    }
}
