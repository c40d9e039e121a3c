/*
 * Checks two areas against a live database. The first is the generator catalogue of blueprint
 * templates, placeholders, pages, sections and section settings, together with the ForGenerator
 * saves that copy a blueprint into live site rows. The second is the reset files, whose refresh
 * makes readers drop what they had cached. NewModuleType and NewBlueprint seed the rows, and each
 * test calls Begin() before reading, so the asserts see what a later request reads rather than the
 * objects it just saved. Unique tags keep one test's rows apart from another's in the shared
 * tables, and the J03 tests poll with WaitUntil because a refresh takes effect only once the file
 * change is noticed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using ralmeVio.CMS.Data;
using ralmeVio.CMS.Data.Entities;
using ralmeVio.DataCore;
using Xunit;

namespace ralmeVio.CMS.Tests
{
    /// <summary>J59 the site generator's catalogue and raw saves, J03 the cross-server cache reset files.</summary>
    public class GeneratorTests : WebRequest
    {

        /// <summary>
        /// Saves a module type under the given name with 0 as the first argument, then finds the
        /// row by that name to learn its id, so the name must not match any other module type.
        /// </summary>
        private static int NewModuleType(string name)
        {
            ModuleType.SaveorUpdateModule(0, name, "~/Modules/" + name + ".ascx", "~/Modules/" + name + "Edit.ascx", name + "Class", new DateTime(2026, 2, 1, 9, 0, 0), "about " + name);
            // The id is read back by name rather than taken from the save call.
            return ModuleType.Get(name).Id;
        }

        /// <summary>A blueprint page with one section in one placeholder, and the section's settings.</summary>
        private static Generator_Section NewBlueprint(string tag, int moduleTypeId, PageCategory category, params string[] keyValues)
        {
            // One template object is shared by the page and the placeholder; the lookup test
            // expects both to carry the same stored template id.
            var template = new Generator_Template { Name = tag, BasePath = "~/Templates/" + tag };
            var page = new Generator_Page { Alias = tag, Title = "Home of " + tag, PageType = PageType.Home, PageCategory = category, Template = template };
            // The page is saved before the section, which refers to it through its Page property.
            Generator_Page.Save(page);
            var section = new Generator_Section { Title = "Welcome", ShowTitle = true, Position = 2, ModuleId = moduleTypeId, Page = page, PlaceHolder = new Generator_PlaceHolder { Name = tag + "Main", Template = template } };
            Generator_Section.Save(section);
            // The extra arguments are read as key, value pairs, so their count must be even.
            // Weight takes the pair's first index, so "Color","blue","Columns","3" gives Color at
            // weight 0 and Columns at weight 2.
            for (int i = 0; i < keyValues.Length; i += 2)
                Generator_SectionSetting.Save(new Generator_SectionSetting { SettingsKey = keyValues[i], SettingsValue = keyValues[i + 1], ModuleTypeId = moduleTypeId, Weight = i, Generator_SectionSettings = section });
            return section;
        }

        // ---------------------------------------------------------------- J59

        [Fact]
        public void J59_CopyABlueprintIntoANewSite()
        {
            string tag = Unique("Blue");
            int moduleTypeId = NewModuleType(tag);
            NewBlueprint(tag, moduleTypeId, PageCategory.Popup, "Color", "blue", "Columns", "3");

            // A new request, so the blueprint is read back from the database.
            Begin();
            DateTime now = new DateTime(2026, 4, 2, 10, 0, 0);
            Generator_Template gTemplate = Generator_Template.GetByTemplateName(tag);
            // Other tests add Popup blueprints too, so the category list is narrowed to this
            // test's alias.
            Generator_Page gPage = Generator_Page.GetByPageCategory(PageCategory.Popup).Single(p => p.Alias == tag);
            Generator_Section gSection = Generator_Section.List().Single(s => s.PageId == gPage.Id);

            var template = new Template { Name = tag, BasePath = gTemplate.BasePath, InsertTimeStamp = now, UpdateTimeStamp = now };
            Template.Save(template);
            // The live placeholder takes the blueprint placeholder's name as its
            // ContentPlaceHolderId; the blueprint has exactly one placeholder, which Single
            // enforces.
            var placeHolder = new PlaceHolder { TemplateId = template.Id, ContentPlaceHolderId = gTemplate.PlaceHolders.Single().Name };
            PlaceHolder.Save(placeHolder);
            // The site is first stored with DefaultPageId 0, because the home page needs the
            // site's id before the page itself can be saved.
            var site = new Site { Name = tag, TemplateId = template.Id, DefaultPageId = 0, HomeUrl = "http://" + tag + ".example", WebMasterEmail = "web@" + tag + ".example", IsEnabled = true, InsertTimeStamp = now, UpdateTimeStamp = now };
            int siteId = Site.SaveSiteForGenerator(site);
            SiteAlias.Save(new SiteAlias { SiteId = siteId, Url = tag + ".example", InsertTimeStamp = now, UpdateTimeStamp = now });
            var page = new Page { ParentPageId = 0, SiteId = siteId, TemplateId = template.Id, PageAlias = gPage.Alias, Title = gPage.Title, PageType = gPage.PageType.Value, Position = 1, InsertTimeStamp = now, UpdateTimeStamp = now };
            Page.SavePageForGenerator(page);
            // Once the page has an id it becomes the site's default page. Saving the site again
            // must return the same id, so the second save updates the row instead of adding one.
            site.DefaultPageId = page.Id;
            Assert.Equal(siteId, Site.SaveSiteForGenerator(site));
            var html = new StaticHtml { Name = tag, Content = "<p>Welcome</p>", InsertDate = now };
            StaticHtml.Save(html);
            // The live section copies the blueprint section's module, title and position, but
            // points at the live placeholder and a newly stored static HTML row.
            var section = new Section { PageId = page.Id, ModuleTypeId = gSection.ModuleId, Title = gSection.Title, ShowTitle = gSection.ShowTitle, PlaceHolderId = placeHolder.Id, Position = gSection.Position, StaticHtmlId = html.Id, InsertTimeStamp = now, UpdateTimeStamp = now };
            Section.SaveSectionForGenerator(section);
            // Each blueprint setting of the section becomes one live setting with the same key and
            // value.
            foreach (Generator_SectionSetting gSetting in Generator_SectionSetting.List(gSection.Id))
                new Setting { SectionId = section.Id, Key = gSetting.SettingsKey, Value = gSetting.SettingsValue }.SaveSettingForGenerator();
            SectionChange.Save(new SectionChange { Section = section, Description = "Generated from " + tag });
            var user = new User { UserName = tag, Password = "secret", Email = "owner@" + tag + ".example", IsActive = true, InsertTimeStamp = now };
            User.SaveUserForGenerator(user);

            Begin();
            Site readSite = Site.GetSiteByIdNoCache(siteId);
            Assert.Equal(tag, readSite.Name);
            Assert.Equal(page.Id, readSite.DefaultPageId);
            Assert.Equal("~/Templates/" + tag, Template.GetTemplateByIdNoCache(readSite.TemplateId).BasePath);
            Assert.Equal(tag + "Main", PlaceHolder.GetPlaceHoldersNoCache(template.Id).Single().ContentPlaceHolderId);
            Assert.Equal(tag + ".example", SiteAlias.List(siteId).Single().Url);
            Page readPage = Page.GetPagesBySiteNoCache(siteId).Single();
            Assert.Equal("Home of " + tag, readPage.Title);
            Section readSection = Section.GetSectionByPageNoCache(readPage.Id).Single();
            // Title, position, placeholder and module type are compared together as one tuple.
            Assert.Equal(("Welcome", 2, placeHolder.Id, moduleTypeId), (readSection.Title, readSection.Position, readSection.PlaceHolderId, readSection.ModuleTypeId));
            Assert.Equal("<p>Welcome</p>", StaticHtml.GetById(readSection.StaticHtmlId.Value).Content);
            // Keys are sorted inside the assert because the order in which settings come back is
            // not what is being checked.
            Assert.Equal(new[] { "Color=blue", "Columns=3" }, Setting.SectionSettingsNoCache(readSection.Id).Select(s => s.Key + "=" + s.Value).OrderBy(s => s));
            // The change note saved above lets the section be found within the site by its
            // description text.
            Assert.Equal(readSection.Id, Section.GetSectionsWithDescription(siteId, "Generated from " + tag).Single().Id);
            Assert.Equal("owner@" + tag + ".example", User.GetUserById(user.Id).Email);
        }

        [Fact]
        public void J59_LookupsFindByIdAndNameAndMissingOnesGiveABlankOrNull()
        {
            string tag = Unique("Find");
            Generator_Section saved = NewBlueprint(tag, NewModuleType(tag), PageCategory.Agent, "Color", "red");

            Begin();
            Generator_Template template = Generator_Template.GetByTemplateName(tag);
            Assert.NotEqual(0, template.Id);
            Assert.Equal("~/Templates/" + tag, Generator_Template.GetById(template.Id).BasePath);
            Assert.Contains(Generator_Template.List(), t => t.Id == template.Id);
            Generator_PlaceHolder placeHolder = Generator_PlaceHolder.GetByName(tag + "Main");
            Assert.Equal(template.Id, placeHolder.TemplateId);
            Assert.Equal(tag + "Main", Generator_PlaceHolder.GetById(placeHolder.Id).Name);
            Assert.Contains(Generator_PlaceHolder.List(), p => p.Id == placeHolder.Id);
            Assert.Equal(placeHolder.Id, Generator_PlaceHolder.AllGeneratorPlaceHolders().Single(p => p.TemplateId == template.Id).Id);

            Generator_Section section = Generator_Section.GetGeneratorSectionById(saved.Id);
            Assert.Equal(("Welcome", true, 2, placeHolder.Id), (section.Title, section.ShowTitle, section.Position, section.PlaceHolderId));
            Generator_Page page = Generator_Page.GetGeneratorPageById(section.PageId);
            Assert.Equal((tag, "Home of " + tag, PageCategory.Agent, template.Id), (page.Alias, page.Title, page.PageCategory, page.TemplateId));
            Assert.Contains(Generator_Page.List(), p => p.Id == page.Id);
            Assert.DoesNotContain(Generator_Page.GetByPageCategory(PageCategory.Popup), p => p.Id == page.Id);
            Assert.Contains(Generator_Section.List(), s => s.Id == section.Id);
            Generator_SectionSetting setting = Generator_SectionSetting.List().Single(g => g.SectionId == section.Id);
            Assert.Equal("red", Generator_SectionSetting.GetGeneratorSectionSettingById(setting.Id).SettingsValue);

            // Missing rows come back in two shapes: template and placeholder lookups give a blank
            // object (Id 0, Name null), while page, section and setting lookups give null.
            Assert.Equal(0, Generator_Template.GetById(-1).Id);
            Assert.Null(Generator_Template.GetByTemplateName(Unique("None")).Name);
            Assert.Equal(0, Generator_PlaceHolder.GetById(-1).Id);
            Assert.Null(Generator_PlaceHolder.GetByName(Unique("None")).Name);
            Assert.Null(Generator_Page.GetGeneratorPageById(-1));
            Assert.Null(Generator_Section.GetGeneratorSectionById(-1));
            Assert.Null(Generator_SectionSetting.GetGeneratorSectionSettingById(-1));

            // a cleared template clears its key; a page of no page type is read as such
            page.Template = null;
            // Only the object in memory changes here; nothing is saved.
            Assert.Null(page.TemplateId);
            // The raw update goes around the entity to store a null PageType. Begin() then makes
            // the next read load the row again instead of handing back the page already held.
            new Factory().FactoryContext.ExecuteCommand("UPDATE G_Page SET PageType = NULL WHERE Id = {0}", page.Id);
            Begin();
            Assert.Null(Generator_Page.GetGeneratorPageById(page.Id).PageType);
        }

        [Fact]
        public void J59_SectionSettingListsFilterBySectionOrModuleTypeAndSort()
        {
            string tag = Unique("Sort");
            int moduleTypeId = NewModuleType(tag), otherModuleTypeId = NewModuleType(tag + "X");
            Generator_Section first = NewBlueprint(tag, moduleTypeId, PageCategory.Search, "Zeta", "1", "Alpha", "2", "Mid", "3");
            Generator_Section second = NewBlueprint(tag + "B", moduleTypeId, PageCategory.Search);
            // Beta belongs to the second blueprint but shares the module type, so it shows in the
            // module-type lists and not in the first section's list.
            Generator_SectionSetting.Save(new Generator_SectionSetting { SettingsKey = "Beta", SettingsValue = "4", ModuleTypeId = moduleTypeId, Weight = 10, Generator_SectionSettings = second });
            NewBlueprint(tag + "C", otherModuleTypeId, PageCategory.Search, "Other", "5");
            // This setting has no module type. It is listed under its section but left out of
            // every module-type list below.
            Generator_SectionSetting.Save(new Generator_SectionSetting { SettingsKey = tag, SettingsValue = "no module", Generator_SectionSettings = first });

            Begin();
            // Listing by section sorts by key, not by weight: Zeta, Alpha and Mid were saved at
            // weights 0, 2 and 4, yet they come back alphabetically, with the tag key falling
            // between Mid and Zeta.
            Assert.Equal(new[] { "Alpha", "Mid", tag, "Zeta" }, Generator_SectionSetting.List(first.Id).Select(g => g.SettingsKey));
            Assert.Equal(new[] { "Beta" }, Generator_SectionSetting.List(second.Id).Select(g => g.SettingsKey));
            Assert.Empty(Generator_SectionSetting.List(-1));
            // Ordering by Weight descending across both sections of the module type gives Beta 10,
            // Mid 4, Alpha 2, Zeta 0.
            Assert.Equal(new[] { "Beta", "Mid", "Alpha", "Zeta" }, Generator_SectionSetting.List(moduleTypeId, "Weight", OrderDirection.Descending).Select(g => g.SettingsKey));
            Assert.Equal(new[] { "Alpha", "Beta", "Mid", "Zeta" }, Generator_SectionSetting.List(moduleTypeId, "SettingsKey", OrderDirection.Ascending).Select(g => g.SettingsKey));
            // The third blueprint has a different module type, so its one setting stays apart from
            // the others.
            Assert.Equal(new[] { "Other" }, Generator_SectionSetting.List(otherModuleTypeId, "SettingsKey", OrderDirection.Ascending).Select(g => g.SettingsKey));
        }

        [Fact]
        public void J59_SavingAStoredCatalogueItemAgainUpdatesIt()
        {
            string tag = Unique("Edit");
            Generator_Section saved = NewBlueprint(tag, NewModuleType(tag), PageCategory.Email, "Color", "red");

            Begin();
            // Each item is read in a new request, changed, and saved again through the same Save
            // that inserted it.
            Generator_Page page = Generator_Page.GetGeneratorPageById(saved.PageId);
            page.Title = "Renamed";
            Generator_Page.Save(page);
            Generator_Section section = Generator_Section.GetGeneratorSectionById(saved.Id);
            section.Position = 5;
            Generator_Section.Save(section);
            Generator_SectionSetting setting = Generator_SectionSetting.List(saved.Id).Single();
            setting.SettingsValue = "green";
            Generator_SectionSetting.Save(setting);

            Begin();
            // Single here also shows that the second save did not add a row.
            Assert.Equal("Renamed", Generator_Page.GetByPageCategory(PageCategory.Email).Single(p => p.Alias == tag).Title);
            Assert.Equal(5, Generator_Section.List().Single(s => s.PageId == page.Id).Position);
            Assert.Equal("green", Generator_SectionSetting.List(saved.Id).Single().SettingsValue);
        }

        [Fact]
        public void J59_GeneratorSettingPlaceHolderAndChangeNoteSavesInsertNewOnesOnceAndUpdateStoredOnes()
        {
            string tag = Unique("Raw");
            // A random id in 900000–989999, used only as a key for the settings and the change
            // note; no Section row is created for it.
            int sectionId = 900000 + new Random().Next(90000);
            var template = new Template { Name = tag, BasePath = "~/T/" + tag, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now };
            Template.Save(template);
            // A is stored when saved with true, while B, saved with false, is not, as the assert
            // below shows by leaving B out.
            new Setting { SectionId = sectionId, Key = "A", Value = "1" }.SaveSettingForGenerator(true);
            new Setting { SectionId = sectionId, Key = "B", Value = "2" }.SaveSettingForGenerator(false);
            // Saving C twice leaves one row holding the later value "3+".
            var c = new Setting { SectionId = sectionId, Key = "C", Value = "3" };
            c.SaveSettingForGenerator();
            c.Value = "3+";
            c.SaveSettingForGenerator();
            // The static overload stores D the same way the instance call does.
            Setting.SaveSettingForGenerator(new Setting { SectionId = sectionId, Key = "D", Value = "4" });
            var placeHolder = new PlaceHolder { TemplateId = template.Id, ContentPlaceHolderId = "Main" };
            // A placeholder saved twice keeps a single row, renamed to Side.
            PlaceHolder.Save(placeHolder);
            placeHolder.ContentPlaceHolderId = "Side";
            PlaceHolder.Save(placeHolder);
            // The change note is given its Id directly, and saving it again updates its
            // Description instead of adding a second row.
            var note = new SectionChange { Id = sectionId, Description = "Made" };
            SectionChange.Save(note);
            note.Description = "Made again";
            SectionChange.Save(note);

            Begin();
            Assert.Equal("Made again", new Factory().FactoryContext.SectionChanges.Single(c => c.Id == sectionId).Description);
            Func<IEnumerable<string>> stored = () => Setting.SectionSettingsNoCache(sectionId).Select(x => x.Key + "=" + x.Value).OrderBy(x => x);
            Assert.Equal(new[] { "A=1", "C=3+", "D=4" }, stored());
            Assert.Equal("Side", PlaceHolder.GetPlaceHoldersNoCache(template.Id).Single().ContentPlaceHolderId);
            // Settings loaded in a later request are changed and saved through both the instance
            // and the static call, and must update the stored rows rather than add new ones.
            List<Setting> settings = Setting.SectionSettingsNoCache(sectionId);
            settings.Single(x => x.Key == "A").Value = "1+";
            settings.Single(x => x.Key == "A").SaveSettingForGenerator();
            settings.Single(x => x.Key == "D").Value = "4+";
            Setting.SaveSettingForGenerator(settings.Single(x => x.Key == "D"));

            Begin();
            Assert.Equal(new[] { "A=1+", "C=3+", "D=4+" }, stored());
        }

        // ---------------------------------------------------------------- J03

        [Fact]
        public void J03_RefreshingAResetFileDropsWhatWasCachedFromIt()
        {
            string tag = Unique("Reset");
            // A random id in 800000–899999 for a site that has no stored rows.
            int siteId = 800000 + new Random().Next(100000);
            // This first read finds nothing, and the test expects that empty result to stay
            // cached.
            Assert.Empty(QueryString.SiteQueryStrings(siteId));
            // stored behind the cache's back: only the reset file tells the readers
            new Factory().FactoryContext.QueryStrings.InsertOnSubmit(new QueryString { SiteId = siteId, Value = tag });
            // Within one request every Factory hands out the same context (see the J01 test), so
            // this submit stores the insert made through the other instance.
            new Factory().FactoryContext.SubmitChanges();
            var pw = new PropertyWebsite { SiteId = siteId, ListingName = tag, MetaTitle = "", MetaDescription = "", MetaKeywords = "", Theme = "" };
            pw.Save();
            var alias = new SiteAlias { SiteId = siteId, PropertyWebsiteId = pw.Id, Url = tag + ".example", InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now };
            SiteAlias.Save(alias);

            Begin();
            // Even a new request still gets the cached empty list; the row written behind the
            // cache stays hidden.
            Assert.Empty(QueryString.SiteQueryStrings(siteId));
            // Refreshing the query-string reset file makes readers drop the cached list, after
            // which the new row shows up.
            QueryString.RefreshStorageFile();
            Assert.True(WaitUntil(() => QueryString.SiteQueryStrings(siteId).Any(q => q.Value == tag)));

            PropertyWebsite cached = PropertyWebsite.GetBySiteAlias(alias.Id);
            Assert.Equal(tag, cached.ListingName);
            Begin();
            // The property website read in the previous request is served as the very same object
            // until its reset file is refreshed.
            Assert.Same(cached, PropertyWebsite.GetBySiteAlias(alias.Id));
            PropertyWebsite.RefreshStorageFile();
            Assert.True(WaitUntil(() => PropertyWebsite.GetBySiteAlias(alias.Id) != cached));

            // A cache tied to the mapped RewriteRules.cache path.
            var rules = new CacheUtil(HttpContext.Current.Server.MapPath("RewriteRules.cache"));
            rules.GetFromCache(tag + "rules", () => "rules");
            List<QueryString> queryStrings = QueryString.SiteQueryStrings(siteId);
            Assert.Equal("rules", rules.GetFromCache(tag + "rules", () => "reloaded"));
            Assert.Same(queryStrings, QueryString.SiteQueryStrings(siteId));
            // A single Setting refresh drops both the rewrite rules and the cached query strings,
            // as the two waits below expect.
            Setting.RefreshStorageFile();
            Assert.True(WaitUntil(() => rules.GetFromCache(tag + "rules", () => "reloaded") == "reloaded"));
            Assert.True(WaitUntil(() => QueryString.SiteQueryStrings(siteId) != queryStrings));
        }

        [Fact]
        public void J03_OutsideARequestTheLocalSettingsNameTheFiles()
        {
            int siteId = 800000 + new Random().Next(100000);
            string[] files = { "CountListings.cache", "RewriteRules.cache", "PropertyWebsites.cache" };
            Func<string, string> read = name => File.ReadAllText(Path.Combine(AppFolder, name));
            // Each reset file starts with known text so that a rewrite can be seen.
            foreach (string name in files) File.WriteAllText(Path.Combine(AppFolder, name), "stale");

            // A web instance caches against the mapped file; a job outside any request resets it.
            List<QueryString> queryStrings = QueryString.SiteQueryStrings(siteId);
            Thread.Sleep(200); // any late notice of the writes above has come by now
            Assert.Same(queryStrings, QueryString.SiteQueryStrings(siteId));
            // Clearing HttpContext.Current runs the refresh as a job outside any request, where
            // the file paths come from local settings.
            HttpContext.Current = null;
            Setting.RefreshStorageFile();
            // Setting's refresh rewrote CountListings.cache and RewriteRules.cache to a single
            // newline and left PropertyWebsites.cache unchanged.
            Assert.Equal(new[] { Environment.NewLine, Environment.NewLine, "stale" }, files.Select(read));
            Begin();
            // A reset made outside the request still reaches the cached query strings once a
            // request begins again.
            Assert.True(WaitUntil(() => QueryString.SiteQueryStrings(siteId) != queryStrings));

            File.WriteAllText(Path.Combine(AppFolder, files[0]), "stale");
            HttpContext.Current = null;
            // Together, the query-string and property-website refreshes rewrite the first and
            // third files; the second already held a newline.
            QueryString.RefreshStorageFile();
            PropertyWebsite.RefreshStorageFile();
            Assert.Equal(new[] { Environment.NewLine, Environment.NewLine, Environment.NewLine }, files.Select(read));
        }

        [Fact]
        public void J03_AFileThatCannotBeWrittenIsLoggedAndSwallowed()
        {
            string[] paths = new[] { "CountListings.cache", "RewriteRules.cache", "PropertyWebsites.cache" }.Select(name => Path.Combine(AppFolder, name)).ToArray();
            foreach (string path in paths)
            {
                // Putting a directory where each file belongs makes every write to that path fail.
                File.Delete(path);
                Directory.CreateDirectory(path);
            }
            try
            {
                // These calls must return without throwing, even though no file can be written.
                Setting.RefreshStorageFile();
                QueryString.RefreshStorageFile();
                PropertyWebsite.RefreshStorageFile();
            }
            finally
            {
                // The directories are removed in finally, so the files can be written again even
                // if a refresh threw.
                foreach (string path in paths) Directory.Delete(path);
            }
            // Setting's refresh writes the first two files and the property-website refresh writes
            // the third, so all three end up as a single newline.
            Setting.RefreshStorageFile();
            PropertyWebsite.RefreshStorageFile();
            Assert.All(paths, path => Assert.Equal(Environment.NewLine, File.ReadAllText(path)));
        }
    }
}
