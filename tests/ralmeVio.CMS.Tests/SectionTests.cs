/*
 * Exercises the content data layer end to end against a real store: sections and their settings,
 * change notes, versioned HTML blocks, per-culture form labels, and list templates chosen per
 * section, site and version. Each test first calls Fixture.Make, because every later row needs the
 * site, template, placeholder, module type and root page it creates. Every name and key carries
 * the fixture's unique tag, so rows left by other tests are filtered out. Writes go through the
 * static save methods, Begin is called before the reads that check them, and all timestamps come
 * from the shared Now value so stored dates can be compared exactly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ralmeVio.CMS.Data;
using ralmeVio.CMS.Data.Entities;
using Xunit;

namespace ralmeVio.CMS.Tests
{
    /// <summary>J25-J30: sections, change notes, static HTML, form labels and listing templates.</summary>
    public class SectionTests : WebRequest
    {
        /// <summary>
        /// One fixed timestamp shared by every save, so asserts can compare stored dates by
        /// equality, for example InsertTimeStamp staying Now after an edit made with Now plus one
        /// day.
        /// </summary>
        private static readonly DateTime Now = new DateTime(2026, 4, 2, 9, 15, 0);

        /// <summary>A site with a template, a placeholder, a module type and a root page, made as the generator does.</summary>
        private sealed class Fixture
        {
            /// <summary>
            /// The name plus the first 8 hex digits of a new GUID, for example "j25-" followed by
            /// eight characters. It goes into every title, key and description, so lookups such as
            /// Single or EndsWith match only this fixture's rows.
            /// </summary>
            public string Tag;
            public int SiteId, TemplateId, ModuleId;
            public Guid PlaceHolderId;
            public Page Page;

            /// <summary>
            /// The order matters: the template comes first because the site needs its id. The
            /// placeholder and module type are inserted in one context and submitted together. The
            /// root page comes last because it needs both the site and the template ids.
            /// </summary>
            public static Fixture Make(string name)
            {
                var f = new Fixture { Tag = name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) };
                var context = new Factory().FactoryContext;
                // Id 0 asks for a new template, and the returned id is kept for the site, the
                // placeholder and the pages.
                f.TemplateId = Template.SaveChanges(0, "T " + f.Tag, "/t", "");
                // DefaultPageId is 0 because the root page is created only at the end of Make.
                f.SiteId = Site.SaveSiteForGenerator(new Site { Name = "S " + f.Tag, TemplateId = f.TemplateId, HomeUrl = "http://" + f.Tag, WebMasterEmail = "w@x.example",
                    DefaultPageId = 0, InsertTimeStamp = Now, UpdateTimeStamp = Now, IsEnabled = true });
                var placeHolder = new PlaceHolder { ContentPlaceHolderId = "Main", TemplateId = f.TemplateId };
                var module = new ModuleType { Name = "M " + f.Tag, AssemblyName = "Modules", ClassName = "HtmlBlock", Path = "~/Modules/" + f.Tag + ".ascx", EditPath = "~/Edit.ascx",
                    InsertTimeStamp = Now, UpdateTimeStamp = Now, Category = 1 };
                context.PlaceHolders.InsertOnSubmit(placeHolder);
                context.ModuleTypes.InsertOnSubmit(module);
                // The generated ids of the placeholder and module type are read only after
                // SubmitChanges, because LINQ to SQL copies database-generated values back into
                // the objects on submit.
                context.SubmitChanges();
                f.PlaceHolderId = placeHolder.Id;
                f.ModuleId = module.Id;
                // Parent id 0 makes this a top-level page of the site.
                f.Page = f.NewPage("Home " + f.Tag, 0, ContentPageType.General);
                return f;
            }

            /// <summary>
            /// PageAlias reuses the title, and the type defaults to Home. Callers read page.Id
            /// afterwards, so the save must fill in the id on the object passed in.
            /// </summary>
            public Page NewPage(string title, int parentId, ContentPageType contentType, PageType type = PageType.Home)
            {
                var page = new Page { Title = title, SiteId = SiteId, TemplateId = TemplateId, ParentPageId = parentId, PageType = type, ContentPageType = contentType, PageAlias = title, InsertTimeStamp = Now, UpdateTimeStamp = Now };
                Page.SavePageForGenerator(page);
                return page;
            }

            /// <summary>Saves a section as the admin page does.</summary>
            public int Save(int id, int pageId, string title, string htmlId = "", string pos = "1", string cache = "", string place = null, DateTime? at = null) =>
                Section.SaveorUpdateSection(id, pageId.ToString(), ModuleId.ToString(), title, true, place ?? PlaceHolderId.ToString(), htmlId, pos, cache, at ?? Now);

            /// <summary>
            /// A null htmlId becomes the empty string, so the section is saved without a block and
            /// its model's SectionHtml is null.
            /// </summary>
            public int NewSection(int pageId, string title, int? htmlId = null, int position = 1) =>
                Save(0, pageId, title, htmlId?.ToString() ?? "", position.ToString());
        }

        /// <summary>
        /// The list and bind methods return untyped enumerables of anonymous rows, so they are
        /// copied into object lists that can be indexed and counted.
        /// </summary>
        private static List<object> Rows(IEnumerable rows) => rows.Cast<object>().ToList();

        /// <summary>The page's sections and section models as the site's own request reads them.</summary>
        private static List<Section> OnPage(Fixture f, int pageId) => AsSite(f.SiteId, () => Section.GetSectionByPage(pageId));

        /// <summary>
        /// Returns SectionModel objects, which carry the merged settings, unlike the Section
        /// entities returned by OnPage.
        /// </summary>
        private static List<SectionModel> Models(Fixture f, int pageId) => AsSite(f.SiteId, () => Section.GetSections(pageId));

        /// <summary>
        /// Reads a property of an anonymous row by reflection. A misspelled name makes GetProperty
        /// return null, and the following GetValue then throws NullReferenceException.
        /// </summary>
        private static object Field(object row, string name) => row.GetType().GetProperty(name).GetValue(row);

        /// <summary>
        /// Checks setting merge on a worked case. The site has Color=red and Size=10, and the
        /// section has Size=12. The model shows Color red, taken from the site, and Size 12,
        /// because the section's own value wins over the site's for the same key.
        /// </summary>
        [Fact]
        public void J25_APageListsItsSectionsAsModelsWithPlaceHolderModuleHtmlAndMergedSettings()
        {
            var f = Fixture.Make("j25");
            int htmlId = StaticHtml.SaveOrUpdate(0, "<p>Welcome</p>", "Intro " + f.Tag, Now, null, null);
            int sectionId = f.NewSection(f.Page.Id, "Intro", htmlId);
            Setting.SaveOrUpdateBySiteIdAndKey(f.SiteId, f.Tag + "Color", "red");
            Setting.SaveOrUpdateBySiteIdAndKey(f.SiteId, f.Tag + "Size", "10");
            Setting.SaveBySectionIdAndKey(sectionId, f.Tag + "Size", "12");

            Begin();
            var m = Section.GetSections(f.Page.Id).Single();
            Assert.Equal(new object[] { sectionId, "Intro", "Main", "~/Modules/" + f.Tag + ".ascx", "<p>Welcome</p>" },
                new object[] { m.Id, m.Title, m.ContentPlaceHolderId, m.ModulePath, m.SectionHtml.Content });
            Assert.Equal(new[] { "red", "12" }, new[] { "Color", "Size" }.Select(k => m.SectionSettings.Single(s => s.Key == f.Tag + k).Value));
            // GetSectionByPage returns the same single section as an entity, so both read paths
            // agree.
            Assert.Equal(new[] { sectionId }, Section.GetSectionByPage(f.Page.Id).Select(s => s.Id));

            // a model goes whole into out-of-process session state, its settings included
            var stored = new System.IO.MemoryStream();
            new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(stored, m);
            stored.Position = 0;
            var back = (SectionModel)new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Deserialize(stored);
            // After the round trip the section's own value 12 is still there, not the site's 10.
            Assert.Equal("12", back.SectionSettings.Single(s => s.Key == f.Tag + "Size").Value);
        }

        /// <summary>
        /// Covers each lookup path. An empty string for page or module means that filter is not
        /// applied, and a block id with no section returns null rather than throwing.
        /// </summary>
        [Fact]
        public void J25_ListsAndSearchesFilterByPageModuleSiteAndSetting()
        {
            var f = Fixture.Make("j25b");
            var other = f.NewPage("Other " + f.Tag, 0, ContentPageType.General);
            int htmlId = StaticHtml.SaveOrUpdate(0, "<p>x</p>", "Block " + f.Tag, Now, null, null);
            int first = f.NewSection(f.Page.Id, "First", htmlId, 1);
            int second = f.NewSection(other.Id, "Second", null, 2);
            Setting.SaveBySectionIdAndKey(first, f.Tag + "Mode", "grid");
            Setting.SaveBySectionIdAndKey(second, f.Tag + "Mode", "list");

            Begin();
            // Only the section whose Mode is grid matches; the other section has the same key with
            // the value list.
            Assert.Equal(new[] { first }, Section.GetSectionsBySettings(f.Tag + "Mode", "grid").Select(s => s.Id));
            Assert.Equal(first, Section.GetByStaticHtml(htmlId).Id);
            Assert.Null(Section.GetByStaticHtml(-1));

            var byPage = Rows(Section.SectionListbyPageorModule(other.Id.ToString(), ""));
            Assert.Equal(new object[] { second }, byPage.Select(r => Field(r, "Id")));
            Assert.Equal("Other " + f.Tag, Field(byPage[0], "Page"));
            // Filtering by module alone returns the sections on both pages, in the order first
            // then second.
            Assert.Equal(new object[] { first, second }, Rows(Section.SectionListbyPageorModule("", f.ModuleId.ToString())).Select(r => Field(r, "Id")));
            Assert.Equal(new object[] { first }, Rows(Section.SectionListbyPageorModule(f.Page.Id.ToString(), f.ModuleId.ToString())).Select(r => Field(r, "Id")));
            // With both filters empty the list covers every section, including other tests' rows,
            // so only containment is checked.
            Assert.Contains(Rows(Section.SectionListbyPageorModule("", "")), r => (int)Field(r, "Id") == second);

            var bound = Rows(Section.BindSection()).Single(r => (int)Field(r, "Id") == first);
            // The description is the title, two spaces, the id, then site, page and title joined
            // by " / ", and finally the module name in parentheses.
            Assert.Equal("First  " + first + " / S " + f.Tag + " / Home " + f.Tag + " / First ( M " + f.Tag + " )", Field(bound, "CompleteDescription"));

            var found = Rows(Section.FindByModuleTypeSite(f.ModuleId, f.SiteId));
            // The rows come in page order, Home then Other, and the second row carries the other
            // page's id.
            Assert.Equal(new object[] { "Home " + f.Tag, "Other " + f.Tag }, found.Select(r => Field(r, "PageTitle")));
            Assert.Equal(other.Id, Field(found[1], "PageId"));

            // TotalCount counts both matching sections, while DataSource holds only the one row of
            // the requested page.
            var paged = Section.GetPagesByModuleType(null, null, 1, 1, f.ModuleId, f.SiteId);
            Assert.Equal(2, paged.TotalCount);
            Assert.Single((IEnumerable<Section>)paged.DataSource);
        }

        /// <summary>
        /// A section loaded by id reaches its module type, placeholder, block and page. A section
        /// without a block gets a null SectionHtml. For Zoom, the section with its own value 9
        /// reports 9, and the plain section falls back to the site's 5.
        /// </summary>
        [Fact]
        public void J25_ASectionReachesItsRelatedRowsAndItsModelKeepsItsOwnSettings()
        {
            var f = Fixture.Make("j25c");
            int htmlId = StaticHtml.SaveOrUpdate(0, "<p>Map</p>", "Map " + f.Tag, Now, null, null);
            int withHtml = f.NewSection(f.Page.Id, "Map", htmlId, 1), plain = f.NewSection(f.Page.Id, "Plain", null, 2);
            Setting.SaveOrUpdateBySiteIdAndKey(f.SiteId, f.Tag + "Zoom", "5");
            Setting.SaveBySectionIdAndKey(withHtml, f.Tag + "Zoom", "9");

            Begin();
            var s = Section.GetSectionById(withHtml);
            Assert.Equal(new object[] { "M " + f.Tag, f.PlaceHolderId, "<p>Map</p>", f.Page.Id },
                new object[] { s.SectionModuleType.Name, s.SectionPlaceHolder.Id, s.SectionHtml.Content, s.SectionPage.Id });
            // The no-cache read returns the sections in position order, 1 then 2.
            Assert.Equal(new[] { withHtml, plain }, Section.GetSectionByPageNoCache(f.Page.Id).Select(x => x.Id));
            Assert.Equal(2, Section.AllSection().Count(x => x.PageId == f.Page.Id));
            var models = Section.GetSections(f.Page.Id);
            Assert.Null(models.Single(m => m.Id == plain).SectionHtml);
            Assert.Equal(new[] { "9", "5" }, models.Select(m => m.SectionSettings.Single(x => x.Key == f.Tag + "Zoom").Value));
        }

        /// <summary>
        /// The empty reads before the save matter: a result read earlier must not be what later
        /// reads return after a save, an edit or a delete.
        /// </summary>
        [Fact]
        public void J26_ASectionSavedEditedAndDeletedShowsOnItsPageAtOnce()
        {
            var f = Fixture.Make("j26");
            Assert.Empty(OnPage(f, f.Page.Id));
            Assert.Empty(Models(f, f.Page.Id));
            int id = f.NewSection(f.Page.Id, "News");

            Begin();
            var saved = OnPage(f, f.Page.Id).Single();
            Assert.Equal("News", saved.Title);
            // The empty cache string was stored as null, not as 0.
            Assert.Null(saved.CacheDuration);
            Assert.Equal("News", Models(f, f.Page.Id).Single().Title);

            Begin();
            var later = Now.AddDays(1);
            // Saving with an existing id updates that row and returns the same id. The strings "3"
            // and "60" become Position 3 and CacheDuration 60.
            Assert.Equal(id, f.Save(id, f.Page.Id, "Latest news", "", "3", "60", null, later));
            Begin();
            var edited = OnPage(f, f.Page.Id).Single();
            // An edit keeps the original insert time and takes the new time passed to the save as
            // the update time.
            Assert.Equal(new object[] { "Latest news", 3, 60, Now, later }, new object[] { edited.Title, edited.Position, edited.CacheDuration, edited.InsertTimeStamp, edited.UpdateTimeStamp });
            Assert.Equal("Latest news", Models(f, f.Page.Id).Single().Title);

            Begin();
            Section.DelSection(id);
            Begin();
            Assert.Empty(OnPage(f, f.Page.Id));
            Assert.Empty(Models(f, f.Page.Id));
            Assert.Null(Section.GetSectionById(id));
        }

        /// <summary>
        /// Moving a section by saving it with another page id removes it from the old page's
        /// entities and models. Entities saved directly through SaveSection, both new and tracked
        /// ones, also show up on the page.
        /// </summary>
        [Fact]
        public void J26_SectionsMoveBetweenPagesAndAreDeletedByPageOrModule()
        {
            var f = Fixture.Make("j26b");
            var other = f.NewPage("Other " + f.Tag, 0, ContentPageType.General);
            int id = f.NewSection(f.Page.Id, "Moving");
            Assert.Single(Models(f, f.Page.Id));
            Assert.Single(OnPage(f, f.Page.Id));
            Assert.Empty(OnPage(f, other.Id));

            Begin();
            f.Save(id, other.Id, "Moved");
            Begin();
            Assert.Empty(OnPage(f, f.Page.Id));
            Assert.Empty(Models(f, f.Page.Id));
            Assert.Equal("Moved", Models(f, other.Id).Single().Title);

            Begin();
            var added = new Section { PageId = f.Page.Id, ModuleTypeId = f.ModuleId, PlaceHolderId = f.PlaceHolderId, Title = "Added", Position = 2, InsertTimeStamp = Now, UpdateTimeStamp = Now };
            // A new entity with Id 0 is inserted, and its Id is read afterwards, so the save fills
            // it in.
            added.SaveSection();
            Begin();
            Assert.Equal(new[] { added.Id }, OnPage(f, f.Page.Id).Select(s => s.Id));
            Assert.Equal(new[] { added.Id }, Models(f, f.Page.Id).Select(s => s.Id));
            var tracked = Section.GetSectionById(added.Id);
            tracked.Title = "Renamed";
            // The same SaveSection call on a loaded entity updates it instead of inserting a
            // second row.
            tracked.SaveSection();
            Begin();
            Assert.Equal("Renamed", Section.GetSectionByPage(f.Page.Id).Single().Title);

            Begin();
            // Only the moved section sits on the other page at this point, so this delete leaves
            // the added section on the home page untouched.
            Section.DelSectionByPage(other.Id);
            Begin();
            Assert.Empty(Section.GetSectionByPage(other.Id));
            Assert.Empty(Models(f, other.Id));

            Begin();
            Assert.Single(Models(f, f.Page.Id));
            // Deleting by module type removes the remaining section, because every section in this
            // fixture uses the fixture's module.
            Section.DelSectionByModuleType(f.ModuleId);
            Begin();
            Assert.Empty(Section.GetSectionByPage(f.Page.Id));
            Assert.Empty(Models(f, f.Page.Id));
            // The moved section was already removed by the page delete, so this checks that
            // deleting a missing id does not throw.
            Section.DelSection(id);
        }

        /// <summary>
        /// "main" is not a GUID and "first" is not a number; both throw FormatException. The
        /// no-cache read confirms that neither call left a row behind.
        /// </summary>
        [Fact]
        public void J26_AMalformedPlaceHolderOrNumberThrowsAndSavesNothing()
        {
            var f = Fixture.Make("j26c");
            Assert.Throws<FormatException>(() => f.Save(0, f.Page.Id, "Bad", place: "main"));
            Begin();
            Assert.Throws<FormatException>(() => f.Save(0, f.Page.Id, "Bad", pos: "first"));
            Begin();
            Assert.Empty(Section.GetSectionByPageNoCache(f.Page.Id));
        }

        [Fact]
        public void J27_AChangeNoteMakesItsSectionFindableByDescription()
        {
            // Two fixtures give two sites, and both sections get the same description, so the
            // search's site scoping can be seen.
            Fixture f = Fixture.Make("j27"), g = Fixture.Make("j27b");
            int id = f.NewSection(f.Page.Id, "Offers"), theirs = g.NewSection(g.Page.Id, "Theirs");
            SectionChange.SaveOrUpdate(id, "Spring offers " + f.Tag);
            SectionChange.SaveOrUpdate(theirs, "Spring offers " + f.Tag);

            Begin();
            // The search term is a part of the stored description ("offers" inside "Spring
            // offers"), and each site finds only its own section.
            Assert.Equal(new[] { id }, Section.GetSectionsWithDescription(f.SiteId, "offers " + f.Tag).Select(s => s.Id));
            Assert.Equal(new[] { theirs }, Section.GetSectionsWithDescription(g.SiteId, "offers " + f.Tag).Select(s => s.Id));

            Begin();
            // Saving again for the same section replaces the description, so the old wording no
            // longer matches.
            SectionChange.SaveOrUpdate(id, "Summer deals " + f.Tag);
            Begin();
            Assert.Empty(Section.GetSectionsWithDescription(f.SiteId, "offers " + f.Tag));
            Assert.Equal("Summer deals " + f.Tag, Section.GetSectionsWithDescription(f.SiteId, "deals " + f.Tag).Single().SectionChange.Description);

            Begin();
            SectionChange.DeleteSectionChange(id);
            Begin();
            Assert.Null(Section.GetSectionById(id).SectionChange);
            // The note is already gone, so this checks that a second delete does not throw.
            SectionChange.DeleteSectionChange(id);
        }

        /// <summary>
        /// SaveHistory must be called before the update: it stores the current content, so after
        /// the edit the history row holds the old HTML and points to the block through
        /// CurrentVersionId. The edit keeps InsertDate, sets LastUpdated and ModifierId 7, and
        /// deleting the block also removes its history.
        /// </summary>
        [Fact]
        public void J28_AnHtmlBlockIsSavedVersionedEditedAndShownOnItsPage()
        {
            var f = Fixture.Make("j28");
            int htmlId = StaticHtml.SaveOrUpdate(0, "<h1>Hello</h1>", "Welcome " + f.Tag, Now, null, null);
            f.NewSection(f.Page.Id, "Welcome", htmlId);
            Assert.Equal("<h1>Hello</h1>", Section.GetSections(f.Page.Id).Single().SectionHtml.Content);
            Assert.False(StaticHtmlHistory.HasOlderVersions(htmlId));

            Begin();
            StaticHtml.GetById(htmlId).SaveHistory(7);
            Assert.Equal(htmlId, StaticHtml.SaveOrUpdate(htmlId, "<h1>Hello again</h1>", "Welcome " + f.Tag, Now.AddHours(1), null, 7));

            Begin();
            Assert.True(StaticHtmlHistory.HasOlderVersions(htmlId));
            Assert.Equal("<h1>Hello</h1>", new Factory().FactoryContext.StaticHtmlHistories.Single(h => h.CurrentVersionId == htmlId).StaticHtml);
            var edited = StaticHtml.GetById(htmlId);
            Assert.Equal(new object[] { "<h1>Hello again</h1>", Now, Now.AddHours(1), 7 }, new object[] { edited.Content, edited.InsertDate, edited.LastUpdated, edited.ModifierId });
            Assert.Equal("<h1>Hello again</h1>", Models(f, f.Page.Id).Single().SectionHtml.Content);
            Assert.Equal(f.Page.Id, StaticHtml.GetPageId(htmlId));

            Begin();
            StaticHtml.DeleteStaticHtml(htmlId);
            Begin();
            // The section stays on the page after its block is deleted, but its model now has no
            // SectionHtml.
            Assert.Null(Models(f, f.Page.Id).Single().SectionHtml);
            Assert.Null(StaticHtml.GetById(htmlId));
            Assert.False(StaticHtmlHistory.HasOlderVersions(htmlId));
        }

        /// <summary>
        /// An update without a prior SaveHistory leaves no older version. Passing null for the
        /// author replaces the stored 3 instead of keeping it, and deleting block -1 does not
        /// throw.
        /// </summary>
        [Fact]
        public void J28_EditingABlockWithoutHistoryShowsOnItsPageAndOverwritesAuthors()
        {
            var f = Fixture.Make("j28b");
            int htmlId = StaticHtml.SaveOrUpdate(0, "old", "Note " + f.Tag, Now, 3, 3);
            f.NewSection(f.Page.Id, "Note", htmlId);
            Assert.Equal("old", Section.GetSections(f.Page.Id).Single().SectionHtml.Content);
            Assert.Equal("old", Section.GetSectionByPage(f.Page.Id).Single().SectionHtml.Content);

            Begin();
            StaticHtml.SaveOrUpdate(htmlId, "new", "Note " + f.Tag, Now.AddDays(1), null, null);
            Begin();
            Assert.Equal("new", Section.GetSections(f.Page.Id).Single().SectionHtml.Content);
            Assert.Null(StaticHtml.GetById(htmlId).AuthorId);
            Assert.False(StaticHtmlHistory.HasOlderVersions(htmlId));
            StaticHtml.DeleteStaticHtml(-1);
        }

        /// <summary>
        /// Get returns a block only when its page's type is in the given list, so an empty list
        /// always gives null. A block used by no section has no page. The keyword search is limited
        /// to this site's tagged pages.
        /// </summary>
        [Fact]
        public void J28_BlocksAreFoundByPageTypeAndPageAndPagesByKeywordInTheirSite()
        {
            var f = Fixture.Make("j28c");
            // Each page gets its own type, so the type filter in Get can tell the content page
            // apart from the home page.
            var seo = f.NewPage("Seo " + f.Tag, 0, ContentPageType.SEOPage, PageType.SEOPage);
            var content = f.NewPage("Content " + f.Tag, 0, ContentPageType.ContentPage, PageType.About);
            var child = f.NewPage("Child " + f.Tag, content.Id, ContentPageType.ContentPage, PageType.Subpage1);
            int contentHtml = StaticHtml.SaveOrUpdate(0, "c", "A content " + f.Tag, Now, null, null);
            int childHtml = StaticHtml.SaveOrUpdate(0, "k", "C child " + f.Tag, Now, null, null);
            int unused = StaticHtml.SaveOrUpdate(0, "u", "Unused " + f.Tag, Now, null, null);
            f.NewSection(content.Id, "Content", contentHtml);
            f.NewSection(child.Id, "Child", childHtml);

            Begin();
            Assert.Equal(contentHtml, StaticHtml.Get(contentHtml, new List<PageType> { PageType.About, PageType.Home }).Id);
            Assert.Null(StaticHtml.Get(contentHtml, new List<PageType> { PageType.Home }));
            Assert.Null(StaticHtml.Get(contentHtml, new List<PageType>()));
            Assert.Equal(content.Id, StaticHtml.GetPageByStaticId(contentHtml).Id);
            Assert.Null(StaticHtml.GetPageByStaticId(unused));

            // TotalCount reports all three matches, while DataSource holds only the requested
            // page, here the single Seo page.
            var keywords = StaticHtml.GetPagesKeywords(f.Tag, null, 1, 2, f.SiteId);
            Assert.Equal(new[] { "Seo " + f.Tag }, ((IEnumerable<Page>)keywords.DataSource).Select(p => p.Title));
            Assert.Equal(3, keywords.TotalCount);

            Assert.Null(StaticHtml.GetSubPages(childHtml));
            Assert.Null(StaticHtml.GetSubPages(unused));

            // Bound rows expose the block id as Value and its name as Name, which suits a
            // drop-down list.
            var bound = Rows(StaticHtml.BindStaticHtml()).Single(r => (int)Field(r, "Value") == unused);
            Assert.Equal("Unused " + f.Tag, Field(bound, "Name"));
        }

        /// <summary>
        /// A label is found by section, culture and name together. The same name in another culture
        /// is a separate row, and a culture with no row returns null.
        /// </summary>
        [Fact]
        public void J29_AFormLabelIsReadPerSectionCultureAndNameAndFollowsEdits()
        {
            var f = Fixture.Make("j29");
            int sectionId = f.NewSection(f.Page.Id, "Contact");
            string section = sectionId.ToString();
            FormLabel.SaveOrUpdateFormLabel(0, section, "Email", "en-US", "E-mail");
            FormLabel.SaveOrUpdateFormLabel(0, section, "Email", "de-DE", "E-Mail-Adresse");

            Begin();
            var english = FormLabel.GetFormLabelBySectionCultureName(sectionId, "en-US", "Email");
            Assert.Equal("E-mail", english.Value);
            Assert.Equal("E-Mail-Adresse", FormLabel.GetFormLabelBySectionCultureName(sectionId, "de-DE", "Email").Value);
            Assert.Null(FormLabel.GetFormLabelBySectionCultureName(sectionId, "fr-FR", "Email"));

            Begin();
            // Passing the existing id updates the English row in place, leaving the German row
            // alone.
            FormLabel.SaveOrUpdateFormLabel(english.Id, section, "Email", "en-US", "Your e-mail");
            Begin();
            Assert.Equal("Your e-mail", FormLabel.GetFormLabelBySectionCultureName(sectionId, "en-US", "Email").Value);
            // Both labels of the section are listed, each carrying the section's title.
            Assert.Equal(new object[] { "Contact", "Contact" }, Rows(FormLabel.ListBySectionId(sectionId)).Select(r => Field(r, "SectionTitle")));

            Begin();
            FormLabel.DeleteFormLabel(english.Id);
            Begin();
            // Deleting the label removes it from both the lookup and the lookup by id; the ??
            // makes the assert fail if either still finds it.
            Assert.Null(FormLabel.GetFormLabelBySectionCultureName(sectionId, "en-US", "Email") ?? FormLabel.GetFormLabelById(english.Id));
        }

        /// <summary>
        /// An empty culture and an empty value are stored as null. A section id that is not a
        /// number throws FormatException. Renaming a label through its id changes the name used for
        /// lookups, so the old name no longer finds it.
        /// </summary>
        [Fact]
        public void J29_LabelsAreListedByPageAndSiteRenamedAndStoreEmptyTextAsNull()
        {
            var f = Fixture.Make("j29b");
            int sectionId = f.NewSection(f.Page.Id, "Form");
            string section = sectionId.ToString();
            FormLabel.SaveOrUpdateFormLabel(0, section, "Phone", "en-US", "Phone");
            FormLabel.SaveOrUpdateFormLabel(0, section, "Fax", "", "");
            Assert.Throws<FormatException>(() => FormLabel.SaveOrUpdateFormLabel(0, "first", "Phone", "en-US", "x"));

            Begin();
            var phone = AsSite(f.SiteId, () => FormLabel.GetFormLabelBySectionCultureName(sectionId, "en-US", "Phone"));
            // The page has one section holding both labels, so the page listing counts 2.
            Assert.Equal(2, Rows(FormLabel.ListByPageId(f.Page.Id)).Count);
            var bySite = Rows(FormLabel.ListBySiteId(f.SiteId));
            Assert.Equal(new object[] { "Fax", "Phone" }, bySite.Select(r => Field(r, "Name")).OrderBy(n => n));
            var fax = bySite.Single(r => (string)Field(r, "Name") == "Fax");
            Assert.Null(Field(fax, "Culture") ?? Field(fax, "Value"));
            // The general list returns Id as a string, so it is compared with the id's string
            // form.
            Assert.Contains(Rows(FormLabel.List()), r => (string)Field(r, "Id") == phone.Id.ToString());

            Begin();
            FormLabel.SaveOrUpdateFormLabel(phone.Id, section, "Mobile", "en-US", "Mobile");
            Begin();
            Assert.Equal("Mobile", FormLabel.GetFormLabelBySectionCultureName(sectionId, "en-US", "Mobile").Value);
            Assert.Null(AsSite(f.SiteId, () => FormLabel.GetFormLabelBySectionCultureName(sectionId, "en-US", "Phone")));
            // Deleting a missing label id does not throw.
            FormLabel.DeleteFormLabel(-1);
        }

        /// <summary>
        /// Guid.Empty asks for a new template. The save returns no id, so the new row is found
        /// again by its description, which the tag keeps unique; Single throws if the description
        /// matches more than one row.
        /// </summary>
        private static Guid NewListTemplate(string description)
        {
            ListTemplate.SaveorUpdate(Guid.Empty, description, "~/Lists/" + description + ".ascx", "", "Price > 0");
            return ListTemplate.AllListTemplate().Single(t => t.Description == description).Id;
        }

        /// <summary>
        /// Traces the order in which templates are chosen. With only a default row (empty site id)
        /// the default is used. Once the site has its own row, only that row is used. Once the
        /// section has its own mappings, those win and come in weight order: weight 1 before weight
        /// 2, even though the weight-2 mapping was saved first.
        /// </summary>
        [Fact]
        public void J30_ASectionUsesItsOwnTemplatesThenTheSitesThenTheDefaults()
        {
            var f = Fixture.Make("j30");
            int sectionId = f.NewSection(f.Page.Id, "Results");
            var section = Section.GetSectionById(sectionId);
            IEnumerable<Guid> Used() => section.ListTemplates(ListTemplateType.Agent, f.SiteId, SiteVersion.V25).Select(t => t.Id);
            Guid fallback = NewListTemplate("Default " + f.Tag), siteOwn = NewListTemplate("Site " + f.Tag);
            Guid first = NewListTemplate("First " + f.Tag), second = NewListTemplate("Second " + f.Tag);
            ApplicationListTemplate.SaveorUpdate(Guid.Empty, fallback.ToString(), "", "Agent", "", SiteVersion.V25);

            Begin();
            // Contains is used because default rows left by other tests may appear as well.
            Assert.Contains(fallback, Used());

            Begin();
            ApplicationListTemplate.SaveorUpdate(Guid.Empty, siteOwn.ToString(), f.SiteId.ToString(), "Agent", "1", SiteVersion.V25);
            Begin();
            Assert.Equal(new[] { siteOwn }, Used());

            Begin();
            SectionTemplate.SaveorUpdate(Guid.Empty, section.Id.ToString(), second.ToString(), "2");
            SectionTemplate.SaveorUpdate(Guid.Empty, section.Id.ToString(), first.ToString(), "1");
            Begin();
            Assert.Equal(new[] { first, second }, Used());
            var model = Section.GetSections(f.Page.Id).Single();
            // The model built by GetSections picks its templates the same way as the entity.
            Assert.Equal(new[] { first, second }, model.ListTemplates(ListTemplateType.Agent, f.SiteId, SiteVersion.V25).Select(t => t.Id));
        }

        /// <summary>
        /// Mappings for A (empty weight) and B (weight 5) belong to one section. Listings sort by
        /// name, an empty alternate path reads back as null, an edit to a template shows in the
        /// section's list, and each delete path (by mapping, by template, by section, by template
        /// id) empties that list.
        /// </summary>
        [Fact]
        public void J30_ListTemplatesAreListedEditedAndDeletedWithTheirSectionMappings()
        {
            var f = Fixture.Make("j30b");
            int sectionId = f.NewSection(f.Page.Id, "Cards");
            Guid b = NewListTemplate("B " + f.Tag), a = NewListTemplate("A " + f.Tag);
            SectionTemplate.SaveorUpdate(Guid.Empty, sectionId.ToString(), a.ToString(), "");
            SectionTemplate.SaveorUpdate(Guid.Empty, sectionId.ToString(), b.ToString(), "5");

            Begin();
            var bound = Rows(ListTemplate.BindListingTemplate()).Where(r => (Field(r, "Name") as string ?? "").EndsWith(f.Tag)).ToList();
            Assert.Equal(new object[] { "A " + f.Tag, "B " + f.Tag }, bound.Select(r => Field(r, "Name")));
            // The listing returns Id as a string, so it is parsed back to a Guid before comparing.
            var listed = Rows(ListTemplate.ListingTemplateList()).Single(r => new Guid((string)Field(r, "Id")) == b);
            Assert.Equal("~/Lists/B " + f.Tag + ".ascx", Field(listed, "Path"));
            Assert.Null(ListTemplate.GetListingTemplatebyId(a).AlternateItemTemplatePath);

            var mappings = Rows(SectionTemplate.SectionTemplateSection(sectionId));
            Assert.Equal(new object[] { "A " + f.Tag, "B " + f.Tag }, mappings.Select(r => Field(r, "ListTemp")).OrderBy(x => x));
            Assert.Equal("Cards", Field(mappings[0], "Section"));
            Guid mappingOfB = SectionTemplate.AllSectionTemplate().Single(t => t.SectionId == sectionId && t.ListingTemplateId == b).Id;
            Assert.Equal(5, SectionTemplate.GetSectionTemplateById(mappingOfB).Weight);
            // A, with an empty weight, comes before B, with weight 5.
            Assert.Equal(new[] { a, b }, AsSite(f.SiteId, () => SectionTemplate.List(sectionId)).Select(t => t.Id));

            Begin();
            ListTemplate.SaveorUpdate(b, "B " + f.Tag, "~/Lists/b2.ascx", "~/Lists/b2alt.ascx", "Price > 1");
            Begin();
            Assert.Equal("~/Lists/b2alt.ascx", ListTemplate.GetListTemplateById(b).AlternateItemTemplatePath);
            Assert.Equal("~/Lists/b2.ascx", AsSite(f.SiteId, () => SectionTemplate.List(sectionId)).Single(t => t.Id == b).ItemTemplatePath);

            Begin();
            SectionTemplate.DelSectionTemplateByID(mappingOfB);
            Begin();
            Assert.Equal(new[] { a }, SectionTemplate.List(sectionId).Select(t => t.Id));

            Begin();
            // Deleting a template also removes its mapping, so the section's list becomes empty.
            ListTemplate.DelListTemplateById(a);
            Begin();
            Assert.Null(ListTemplate.GetListingTemplatebyId(a));
            Assert.Empty(SectionTemplate.List(sectionId));

            SectionTemplate.SaveorUpdate(Guid.Empty, sectionId.ToString(), b.ToString(), "");
            Assert.Single(SectionTemplate.List(sectionId));
            // Each of the last two delete paths is tested on a freshly added mapping, so each
            // starts from exactly one row.
            SectionTemplate.DelSectionTemplateBySection(sectionId);
            Begin();
            Assert.Empty(SectionTemplate.List(sectionId));
            SectionTemplate.SaveorUpdate(Guid.Empty, sectionId.ToString(), b.ToString(), "");
            Assert.Single(SectionTemplate.List(sectionId));
            SectionTemplate.DelSectionTemplateByListeTemplate(b);
            Begin();
            Assert.Empty(SectionTemplate.List(sectionId));
        }

        /// <summary>
        /// Site rows are kept per version: the V2 and V25 rows do not mix. The type can be given as
        /// a name or a number ("6" reads back as FeaturedListings), while the lower-case name is
        /// rejected with ArgumentException. After the site's only V25 row is deleted, the default
        /// row is used again, and re-adding the row makes the site's own list return it.
        /// </summary>
        [Fact]
        public void J30_SiteTemplatesAreKeptPerVersionAndDeletingTheLastFallsBackToTheDefaults()
        {
            var f = Fixture.Make("j30c");
            IEnumerable<Guid> Featured() => ApplicationListTemplate.List(ListTemplateType.FeaturedListings, f.SiteId, SiteVersion.V25).Select(t => t.Id);
            Guid v2 = NewListTemplate("V2 " + f.Tag), v25 = NewListTemplate("V25 " + f.Tag), fallback = NewListTemplate("Fallback " + f.Tag);
            ApplicationListTemplate.SaveorUpdate(Guid.Empty, v2.ToString(), f.SiteId.ToString(), "FeaturedListings", "", SiteVersion.V2);
            // Weight "2" is stored as 2, as the GetbyId check below shows.
            ApplicationListTemplate.SaveorUpdate(Guid.Empty, v25.ToString(), f.SiteId.ToString(), "6", "2", SiteVersion.V25);
            ApplicationListTemplate.SaveorUpdate(Guid.Empty, fallback.ToString(), "", "FeaturedListings", "", SiteVersion.V25);
            Assert.Throws<ArgumentException>(() => ApplicationListTemplate.SaveorUpdate(Guid.Empty, v2.ToString(), "", "featuredlistings", "", SiteVersion.V2));

            Begin();
            Func<IEnumerable<Guid>> siteRows = () => AsSite(f.SiteId, () => ApplicationListTemplate.List(f.SiteId, SiteVersion.V25)).Select(t => t.ListingTemplateId);
            Assert.Equal(new[] { v25 }, siteRows());
            Assert.Equal(new[] { v2 }, ApplicationListTemplate.List(f.SiteId, SiteVersion.V2).Select(t => t.ListingTemplateId));
            Assert.Equal(new[] { v25 }, Featured());
            var row = ApplicationListTemplate.AllApplicationListTemplate().Single(t => t.ListingTemplateId == v25);
            Assert.Equal(2, ApplicationListTemplate.GetbyId(row.Id).Weight);
            Assert.Equal(ListTemplateType.FeaturedListings, ApplicationListTemplate.GetApplicationListTemplateById(row.Id).ListTemplateType);
            var usage = Rows(ApplicationListTemplate.AppListTemplatebyListTempId(v25)).Single();
            // The usage row names the site and the template, which are joined here with "/" to
            // compare both at once.
            Assert.Equal("S " + f.Tag + "/V25 " + f.Tag, Field(usage, "Site") + "/" + Field(usage, "ListingTemp"));

            Begin();
            ApplicationListTemplate.DelApplicationListTemplateById(row.Id);
            Begin();
            Assert.DoesNotContain(v25, Featured());
            Assert.Contains(fallback, Featured());
            Assert.Null(ApplicationListTemplate.GetbyId(row.Id));
            Assert.Empty(siteRows());
            // Saving the site's row again with weight 3 makes the site's own V25 list return it
            // once more.
            ApplicationListTemplate.SaveorUpdate(Guid.Empty, v25.ToString(), f.SiteId.ToString(), "6", "3", SiteVersion.V25);
            Begin();
            Assert.Equal(new[] { v25 }, siteRows());
        }
    }
}
