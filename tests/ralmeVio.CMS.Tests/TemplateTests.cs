/*
 * Exercises the data classes for layout templates, template placeholders and module types against
 * the database, through their static save, read, list and delete methods. Each test makes its own
 * rows, with unique names or random site ids, so tests can share one database without matching
 * each other's data. The helpers supply the ids a test needs: a random site id, a new module
 * type's id looked up by its name, and a placeholder's Guid found by template and name. Begin,
 * from the WebRequest base, is called between writes and the reads that check them. After each
 * change the tests check both the cached getters and the NoCache getters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralmeVio.CMS.Data;
using ralmeVio.CMS.Data.Entities;
using ralmeVio.DataCore;
using ralmeVio.Log.DAO;
using Xunit;

namespace ralmeVio.CMS.Tests
{
    /// <summary>J35 layout templates, J36 template placeholders, J37 front-end module types.</summary>
    public class TemplateTests : WebRequest
    {
        /// <summary>
        /// Shared source for UniqueSiteId. It is locked on use because System.Random is not
        /// thread-safe, and xUnit may run test classes in parallel.
        /// </summary>
        private static readonly Random random = new Random();

        /// <summary>
        /// Returns a site id from 700000 to 799999, so a test's templates rarely share a site with
        /// another test's templates. Two calls can still return the same number.
        /// </summary>
        private static int UniqueSiteId()
        {
            lock (random) return 700000 + random.Next(100000);
        }

        /// <summary>
        /// Finds the Guid of a template's placeholder by its name in the uncached list. Single
        /// throws if the template has no placeholder with that name, or more than one.
        /// </summary>
        private static Guid PlaceHolderOf(int templateId, string name)
        {
            return PlaceHolder.GetPlaceHoldersNoCache(templateId).Single(p => p.ContentPlaceHolderId == name).Id;
        }

        /// <summary>
        /// Creates a module type with id 0 and reads its id back through ModuleType.Get(name), so
        /// each name must be unique. The edit path is the path with "Edit" before ".ascx", so
        /// "~/Modules/X.ascx" gives "~/Modules/XEdit.ascx". The class name is name + "Class" and
        /// the description is "about " + name.
        /// </summary>
        private static int NewModuleType(string name, string path = "~/Modules/X.ascx")
        {
            ModuleType.SaveorUpdateModule(0, name, path, path.Replace(".ascx", "Edit.ascx"), name + "Class", new DateTime(2026, 2, 1, 9, 0, 0), "about " + name);
            return ModuleType.Get(name).Id;
        }

        // ---------------------------------------------------------------- J35

        [Fact]
        public void J35_SaveReadListAndDeleteATemplateOfASite()
        {
            // The site id is passed to SaveChanges as a string and read back as the int SiteId.
            int siteId = UniqueSiteId();
            string name = Unique("Layout");
            int id = Template.SaveChanges(0, name, "~/Templates/Two", siteId.ToString());
            Assert.NotEqual(0, id);

            Begin();
            Template read = Template.GetTemplateById(id);
            Assert.Equal(name, read.Name);
            Assert.Equal("~/Templates/Two", read.BasePath);
            Assert.Equal(siteId, read.SiteId);
            Assert.Contains(Template.GetSiteTemplates(siteId), t => t.Id == id);

            Begin();
            // The update returns the same id. Its null site string leaves SiteId unchanged, as the
            // asserts after the next read expect.
            Assert.Equal(id, Template.SaveChanges(id, name + "B", "~/Templates/Three", null));
            Begin();
            read = Template.GetTemplateById(id);
            Assert.Equal(name + "B", read.Name);
            Assert.Equal("~/Templates/Three", read.BasePath);
            Assert.Equal(siteId, read.SiteId);

            Begin();
            Template.DelTemplateById(id);
            Begin();
            // After the delete, both the uncached and the cached getter must return null, so the
            // delete has to drop any cached copy as well.
            Assert.Null(Template.GetTemplateByIdNoCache(id));
            Assert.Null(Template.GetTemplateById(id));
            Assert.DoesNotContain(Template.GetSiteTemplates(siteId), t => t.Id == id);
        }

        [Fact]
        public void J35_AdminListFiltersBySiteAndSearchAndPages()
        {
            // Three templates are saved for one site and a fourth for siteId + 1, which the site
            // filter must leave out. They are saved in the order C, A, B so that the name sort can
            // be seen in the results.
            int siteId = UniqueSiteId();
            string tag = Unique("Grid");
            var ids = new List<int>();
            foreach (string letter in new[] { "C", "A", "B" })
                ids.Add(Template.SaveChanges(0, tag + letter, "~/T/" + letter, siteId.ToString()));
            int other = Template.SaveChanges(0, tag + "D", "~/T/D", (siteId + 1).ToString());

            Begin();
            // The second ordering names a column that does not exist. The test expects it to be
            // ignored, since the results are still sorted by name.
            var byName = new List<OrderByStruct> { new OrderByStruct("Name", OrderDirection.Ascending), new OrderByStruct("NoSuchColumn", OrderDirection.Descending) };
            // The search has the form "(Field@Operator@Value)". Page 0 of size 2 returns A and B,
            // while TotalCount still counts all 3 matches.
            CustomDataSource page = Template.GetAllTemplates("(Name@Like@" + tag + ")", siteId, byName, 0, 2);
            Assert.Equal(3, page.TotalCount);
            Assert.Equal(new[] { tag + "A", tag + "B" }, page.DataSource.Cast<Template>().Select(t => t.Name));
            // Page 1 of size 2 holds only the third match, C.
            page = Template.GetAllTemplates("(Name@Like@" + tag + ")", siteId, byName, 1, 2);
            Assert.Equal(new[] { tag + "C" }, page.DataSource.Cast<Template>().Select(t => t.Name));

            // Site 0 means every site; unknown fields in the search are skipped; a negative page is the first.
            page = Template.GetAllTemplates("(Name@Like@" + tag + "),(Nothing@Equal@1)", 0, byName, -1, 10);
            // The count of 4 includes the template saved for siteId + 1.
            Assert.Equal(4, page.TotalCount);
            Assert.Contains(page.DataSource.Cast<Template>(), t => t.Id == other);

            // GetTemplates is expected to return rows in name order across both sites: A, B, C, D.
            var all = Template.GetTemplates().Where(t => t.Name.StartsWith(tag)).Select(t => t.Name);
            Assert.Equal(new[] { tag + "A", tag + "B", tag + "C", tag + "D" }, all);
            Assert.Equal(4, Template.GetSiteTemplates().Count(t => t.Name.StartsWith(tag)));
            Assert.Equal(4, Template.AllTemplate().Count(t => t.Name.StartsWith(tag)));
            // ids[0] was saved first with the letter C, so this checks a lookup by id rather than
            // by list position.
            Assert.Equal(tag + "C", Template.GetListTemplateByIdNoCache(ids[0]).Name);
            // A negative id returns null rather than throwing.
            Assert.Null(Template.GetListTemplateByIdNoCache(-5));
        }

        [Fact]
        public void J35_SaveKeepsInsertTimeLogsChangesAndRefusesBadSiteId()
        {
            string name = Unique("Stamp");
            // An empty site string is stored as a null SiteId, as the first read shows.
            int id = Template.SaveChanges(0, name, "~/S", "");
            Begin();
            Template first = Template.GetTemplateByIdNoCache(id);
            Assert.Null(first.SiteId);
            DateTime inserted = first.InsertTimeStamp;

            Begin();
            Template.SaveChanges(id, name + "2", "~/S", "");
            Begin();
            Template second = Template.GetTemplateByIdNoCache(id);
            // The update keeps the first InsertTimeStamp and sets UpdateTimeStamp to that time or
            // later.
            Assert.Equal(inserted, second.InsertTimeStamp);
            Assert.True(second.UpdateTimeStamp >= inserted);

            // Action log rows are keyed by the entity's full type name, the id as a string and the
            // field name. The insert logs the new Name, and the update logs the old and new Name
            // as a pair.
            var log = new LogDataContext().GetTable<ActionLog>()
                .Where(l => l.EntityType == typeof(Template).FullName && l.ObjectId == id.ToString() && l.Field == "Name").ToList();
            Assert.Contains(log, l => l.NewValue == name);
            Assert.Contains(log, l => l.OldValue == name && l.NewValue == name + "2");

            Begin();
            // A site string that is not a number throws FormatException. The read after it shows
            // that the rename to name + "3" was not stored.
            Assert.Throws<FormatException>(() => Template.SaveChanges(id, name + "3", "~/S", "seven"));
            Begin();
            Assert.Equal(name + "2", Template.GetTemplateByIdNoCache(id).Name);

            // Deleting an id that is not there changes nothing and does not throw.
            Template.DelTemplateById(-1);
        }

        [Fact]
        public void J35_PlaceHoldersOfATemplate()
        {
            // Guid.Empty as the id makes each placeholder save create a new row on the template.
            int id = Template.SaveChanges(0, Unique("Holders"), "~/H", "");
            PlaceHolder.SaveChanges(Guid.Empty, "Main", id);
            PlaceHolder.SaveChanges(Guid.Empty, "Right", id);

            Begin();
            // GetPlaceHolder matches on ContentPlaceHolderId. An unknown name or a nonexistent
            // template id returns null.
            Assert.Equal("Right", Template.GetPlaceHolder(id, "Right").ContentPlaceHolderId);
            Assert.Null(Template.GetPlaceHolder(id, "Footer"));
            Assert.Null(Template.GetPlaceHolder(-3, "Right"));
            Template template = Template.GetTemplateById(id);
            // The order of TemplatePlaceHolders is not fixed, so the names are sorted before the
            // comparison.
            Assert.Equal(new[] { "Main", "Right" }, template.TemplatePlaceHolders.Select(p => p.ContentPlaceHolderId).OrderBy(n => n));

            // Saving the template also saves its pages and placeholders.
            var page = new Page { Title = "Home", SiteId = UniqueSiteId(), TemplateId = id, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now };
            // A page is stored against the template. After the template is renamed, the page must
            // still refer to it and both placeholders must remain.
            page.Save();
            Begin();
            Template.SaveChanges(id, "Renamed" + id, "~/H2", "");
            Begin();
            Assert.Equal("Renamed" + id, Template.GetTemplateById(id).Name);
            // The page is read through a new data context, so no cached template data is involved.
            Assert.Equal(id, new Factory().FactoryContext.Pages.Single(p => p.Id == page.Id).TemplateId);
            Assert.Equal(2, Template.GetTemplateById(id).TemplatePlaceHolders.Count);
        }

        // ---------------------------------------------------------------- J36

        [Fact]
        public void J36_SaveReadRenameAndDeleteAPlaceHolder()
        {
            // A new template starts with an empty placeholder list.
            int templateId = Template.SaveChanges(0, Unique("PhT"), "~/P", "");
            Assert.Empty(PlaceHolder.GetPlaceHolders(templateId));
            PlaceHolder.SaveChanges(Guid.Empty, "Left", templateId);

            Begin();
            Assert.Equal(new[] { "Left" }, PlaceHolder.GetPlaceHolders(templateId).Select(p => p.ContentPlaceHolderId));
            // The Guid is taken from the uncached list, so the cached getters below are tested
            // against a known id.
            Guid id = PlaceHolderOf(templateId, "Left");
            Assert.Equal("Left", PlaceHolder.GetPlaceHolderById(id).ContentPlaceHolderId);
            Assert.Equal(templateId, PlaceHolder.GetPlaceHolderByIdNoCache(id).TemplateId);

            Begin();
            // Saving an existing Guid with the same template renames the placeholder in place.
            PlaceHolder.SaveChanges(id, "Centre", templateId);
            Begin();
            int site = UniqueSiteId();
            Assert.Equal("Centre", PlaceHolder.GetPlaceHolderById(id).ContentPlaceHolderId);
            // The list read through AsSite, with a fresh site id, must show the new name.
            Assert.Equal(new[] { "Centre" }, AsSite(site, () => PlaceHolder.GetPlaceHolders(templateId)).Select(p => p.ContentPlaceHolderId));

            // moved to another template, it leaves the first one's list
            int otherId = Template.SaveChanges(0, Unique("PhT"), "~/P", "");
            // Saving the same Guid with another template id moves the row. The first template's
            // list becomes empty and the second holds the same Guid.
            PlaceHolder.SaveChanges(id, "Centre", otherId);
            Begin();
            Assert.Empty(AsSite(site, () => PlaceHolder.GetPlaceHolders(templateId)));
            Assert.Equal(new[] { id }, AsSite(site, () => PlaceHolder.GetPlaceHolders(otherId)).Select(p => p.Id));

            Begin();
            PlaceHolder.DelPlaceHolderById(id);
            Begin();
            Assert.Null(PlaceHolder.GetPlaceHolderByIdNoCache(id));
            Assert.Null(PlaceHolder.GetPlaceHolderById(id));
            Assert.Empty(AsSite(site, () => PlaceHolder.GetPlaceHolders(otherId)));
            // Deleting an id that was already deleted is expected not to throw.
            PlaceHolder.DelPlaceHolderById(id);
        }

        [Fact]
        public void J36_FirstPlaceHolderPrefersRightAndBindingListsEveryOne()
        {
            int templateId = Template.SaveChanges(0, Unique("First"), "~/F", "");
            // A template without placeholders returns null.
            Assert.Null(PlaceHolder.GetFirstPlaceHolderForTemplate(templateId));
            PlaceHolder.SaveChanges(Guid.Empty, "Top", templateId);
            Begin();
            Assert.Equal("Top", PlaceHolder.GetFirstPlaceHolderForTemplate(templateId).ContentPlaceHolderId);
            PlaceHolder.SaveChanges(Guid.Empty, "Right", templateId);
            Begin();
            // "Right" is returned ahead of "Top" even though it was saved later.
            Assert.Equal("Right", PlaceHolder.GetFirstPlaceHolderForTemplate(templateId).ContentPlaceHolderId);

            Guid top = PlaceHolderOf(templateId, "Top");
            // BindPlaceHolder yields anonymous rows, so Title and Id are read by reflection. Id is
            // a string that holds the Guid.
            var bound = PlaceHolder.BindPlaceHolder().Cast<object>()
                .Select(o => new { Title = (string)o.GetType().GetProperty("Title").GetValue(o), Id = (string)o.GetType().GetProperty("Id").GetValue(o) });
            Assert.Contains(bound, b => b.Title == "Top" && Guid.Parse(b.Id) == top);
        }

        // ---------------------------------------------------------------- J37

        [Fact]
        public void J37_SaveFindListAndDeleteAModuleTypeWithItsCss()
        {
            string name = Unique("Mod");
            // Through the helper, the edit path becomes "~/Modules/GalleryEdit.ascx".
            int id = NewModuleType(name, "~/Modules/Gallery.ascx");
            Assert.NotEqual(0, id);

            Begin();
            ModuleType read = ModuleType.GetModuleById(id);
            Assert.Equal(name, read.Name);
            Assert.Equal("~/Modules/Gallery.ascx", read.Path);
            Assert.Equal("~/Modules/GalleryEdit.ascx", read.EditPath);
            Assert.Equal(name + "Class", read.ClassName);
            Assert.Equal("about " + name, read.Description);
            Assert.Contains(ModuleType.GetModules(), m => m.Id == id);

            Begin();
            // The update keeps the same id and name and changes every other field.
            ModuleType.SaveorUpdateModule(id, name, "~/Modules/Gallery2.ascx", "~/E.ascx", "Cls", new DateTime(2026, 2, 2), "new");
            Begin();
            Assert.Equal("~/Modules/Gallery2.ascx", ModuleType.GetModuleById(id).Path);
            Assert.Equal("Cls", ModuleType.GetModules().Single(m => m.Id == id).ClassName);

            // Two CSS rows are inserted directly through the data context, so the delete below can
            // be checked for removing a type's CSS.
            var context = new Factory().FactoryContext;
            context.ModuleCss.InsertOnSubmit(new ModuleCss { ModuleTypeId = id, Css = ".gallery { }" });
            context.ModuleCss.InsertOnSubmit(new ModuleCss { ModuleTypeId = id, Css = ".gallery img { }" });
            context.SubmitChanges();

            Begin();
            ModuleType.DelModuleTypeById(id);
            Begin();
            Assert.Null(ModuleType.GetModuleByIdNoCache(id));
            Assert.Null(ModuleType.GetModuleById(id));
            Assert.DoesNotContain(ModuleType.GetModules(), m => m.Id == id);
            // A new context confirms that no CSS rows remain for the deleted type.
            Assert.Empty(new Factory().FactoryContext.ModuleCss.Where(c => c.ModuleTypeId == id));
        }

        [Fact]
        public void J37_SearchPagingAndBinding()
        {
            string tag = Unique("Srch");
            // The tag appears in b's name and path, only in a's name, and only in c's path.
            int b = NewModuleType(tag + "B", "~/Modules/" + tag + "/b.ascx");
            int a = NewModuleType(tag + "A", "~/Modules/a.ascx");
            int c = NewModuleType("Other" + Guid.NewGuid().ToString("N").Substring(0, 8), "~/Modules/" + tag + "/c.ascx");

            Begin();
            Assert.Equal(tag + "A", ModuleType.GetModuleTypeById(a).Name);
            Assert.Null(ModuleType.GetModuleTypeById(-1));
            Assert.Null(ModuleType.Get(tag + "Z"));
            // A search matches text in either the name or the path, so all three types are
            // returned. The ids are sorted because the result order is not asserted.
            Assert.Equal(new[] { b, a, c }, ModuleType.ModuleListBySearch(tag, 0).Select(m => m.Id).OrderBy(i => i));
            // A nonzero id takes precedence over the search text and returns only that module
            // type.
            Assert.Equal(new[] { a }, ModuleType.ModuleListBySearch("anything", a).Select(m => m.Id));

            var byName = new List<OrderByStruct> { new OrderByStruct("Name", OrderDirection.Descending) };
            // The name search leaves c out, so TotalCount is 2. Descending order with page size 1
            // puts B first.
            CustomDataSource page = ModuleType.List(null, "(Name@Like@" + tag + ")", byName, 0, 1);
            Assert.Equal(2, page.TotalCount);
            Assert.Equal(new[] { b }, page.DataSource.Cast<ModuleType>().Select(m => m.Id));
            // A Criteria list with an exact name match and an empty search string returns only A.
            page = ModuleType.List(new List<Criteria> { new Criteria { Key = "Name", Operand = Operand.Equal, Value = tag + "A" } }, "", byName, 0, 10);
            Assert.Equal(new[] { a }, page.DataSource.Cast<ModuleType>().Select(m => m.Id));

            // GetModulesNoCache is expected to list the types in name order, A before B.
            var sorted = ModuleType.GetModulesNoCache().Where(m => m.Name.StartsWith(tag)).Select(m => m.Id);
            Assert.Equal(new[] { a, b }, sorted);
            // BindModules rows are anonymous, with Id and Name as strings. They are read by
            // reflection and joined as "id=name".
            var bound = ModuleType.BindModules().Cast<object>()
                .Select(o => (string)o.GetType().GetProperty("Id").GetValue(o) + "=" + (string)o.GetType().GetProperty("Name").GetValue(o)).ToList();
            Assert.Contains(a + "=" + tag + "A", bound);
            Assert.Equal(3, ModuleType.AllModuleType().Count(m => m.Id == a || m.Id == b || m.Id == c));
        }

        [Fact]
        public void J37_DeleteOfATypeSeenInAnEarlierRequestTakesItsSectionsAndCssOnly()
        {
            int id = NewModuleType(Unique("Seen"));
            int other = NewModuleType(Unique("Kept"));
            var context = new Factory().FactoryContext;
            context.ModuleCss.InsertOnSubmit(new ModuleCss { ModuleTypeId = id, Css = ".seen { }" });
            context.ModuleCss.InsertOnSubmit(new ModuleCss { ModuleTypeId = other, Css = ".kept { }" });
            // The section refers to the module type, with page id 0 and a new random placeholder
            // Guid.
            var section = new Section { PageId = 0, ModuleTypeId = id, PlaceHolderId = Guid.NewGuid(), Position = 1, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now };
            context.Sections.InsertOnSubmit(section);
            context.SubmitChanges();

            Begin();
            // The type is read through the cached getter after one Begin and deleted after
            // another. This is the earlier read that the test name refers to.
            Assert.NotNull(ModuleType.GetModuleById(id));
            Begin();
            ModuleType.DelModuleTypeById(id);

            Begin();
            context = new Factory().FactoryContext;
            Assert.Null(ModuleType.GetModuleByIdNoCache(id));
            // The section and the CSS of the deleted type are gone, and the other type's CSS row
            // is untouched.
            Assert.Empty(context.Sections.Where(x => x.Id == section.Id));
            Assert.Empty(context.ModuleCss.Where(c => c.ModuleTypeId == id));
            Assert.Equal(new[] { ".kept { }" }, context.ModuleCss.Where(c => c.ModuleTypeId == other).Select(c => c.Css));
            // Deleting the same id again is expected not to throw.
            ModuleType.DelModuleTypeById(id);
        }
    }
}
