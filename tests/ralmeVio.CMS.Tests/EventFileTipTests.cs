/*
 * Integration tests of the CMS data layer for calendar events, event categories, uploaded files,
 * resource folders and per-culture tip texts. Each test writes rows through the static helpers,
 * calls Begin() before each read phase, and then checks what the entity methods return for lookup,
 * listing, paging, filtering and deletion. Each test gets a random site id and names passed
 * through Unique, so rows written by other tests do not match its filters. Filters are given as
 * Criteria lists or as a criteria text built from "(Key@Operand@Value)" groups, joined with Or
 * where several apply.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using ralmeVio.CMS.Data.DataContext;
using ralmeVio.CMS.Data.Entities;
using ralmeVio.DataCore;
using Xunit;

namespace ralmeVio.CMS.Tests
{
    /// <summary>J44 calendar events, J45 event categories, J46 uploaded files, J47 resource folders, J48 tip texts.</summary>
    public class EventFileTipTests : WebRequest
    {
        /// <summary>
        /// One shared generator for every test's site ids; it is static, so all tests in the class
        /// draw from the same sequence.
        /// </summary>
        private static readonly Random random = new Random();

        /// <summary>A site id no other test uses (the tables take it without a Site row).</summary>
        private static int NewSiteId()
        {
            // Ids fall between 1,000,000 and 100,999,999, because Next(100000000) returns 0 to
            // 99,999,999.
            return 1000000 + random.Next(100000000);
        }

        /// <summary>
        /// A null siteId makes a shared category, which J45 expects to be listed for every site
        /// alongside that site's own categories.
        /// </summary>
        private static EventCategory NewEventCategory(int? siteId, string name)
        {
            var category = new EventCategory { CategoryName = name, SiteId = siteId };
            EventCategory.SaveOrUpdate(category);
            return category;
        }

        /// <summary>Events have no public insert: the site queues them on the context, as here.</summary>
        private static Event NewEvent(int siteId, int categoryId, string name, DateTime date)
        {
            // AddedDate is stamped with the current time, and the fixed location fills the
            // remaining field the event needs.
            var item = new Event { EventName = name, Location = "Town hall", EventDate = date, CategoryId = categoryId, SiteId = siteId, AddedDate = DateTime.Now };
            // The event is queued through the static Factory and then submitted, so item.Id is
            // read only after SubmitChanges has run the insert.
            Factory<DataCMSDataContext>.Insert(item);
            Factory<DataCMSDataContext>.SubmitChanges();
            return item;
        }

        private static Resource Upload(string fileName, byte[] bytes, string mimeType, int? categoryId)
        {
            // UploadedById is a fixed 77 and Uploaded is the current time; neither is checked by
            // the tests below.
            var resource = new Resource { FileName = fileName, MimeType = mimeType, CategoryId = categoryId, UploadedById = 77, Uploaded = DateTime.Now };
            // ContentType is derived from the MIME type before saving; "application/pdf", for
            // example, gives ContentType.PDF, as J46 checks.
            resource.ContentType = resource.FileContentType(mimeType);
            resource.FileContent = new Binary(bytes);
            resource.Save();
            return resource;
        }

        /// <summary>
        /// Folders default to mode All and are always visible; tests that need DefaultFolder,
        /// CreatedById, CategoryType or ImageGallery build the entity themselves.
        /// </summary>
        private static ResourceCategory NewFolder(int? siteId, string name, int? parentId = null, FileManagerMode mode = FileManagerMode.All)
        {
            var folder = new ResourceCategory { CategoryName = name, SiteId = siteId, ParentId = parentId, Mode = mode, IsVisible = true };
            int id = ResourceCategory.InsertResourceCat(folder);
            // InsertResourceCat both returns the new id and writes it into the entity, and the
            // helper asserts that the two agree.
            Assert.Equal(folder.Id, id);
            return folder;
        }

        // ---- J44 calendar events

        [Fact]
        public void J44_EventsOfASiteAreListedPagedReadAndDeleted()
        {
            int site = NewSiteId();
            int category = NewEventCategory(site, Unique("Open house")).Id;
            Event first = NewEvent(site, category, "Spring open house", new DateTime(2031, 3, 5, 10, 0, 0));
            Event second = NewEvent(site, category, "Summer open house", new DateTime(2031, 6, 5, 10, 0, 0));
            // An event in the same category but on another site must be left out by the SiteId
            // filter.
            NewEvent(NewSiteId(), category, "Elsewhere", new DateTime(2031, 3, 6));

            Begin();
            Event read = Event.GetEventById(first.Id);
            Assert.Equal("Spring open house", read.EventName);
            Assert.Equal(new DateTime(2031, 3, 5, 10, 0, 0), read.EventDate);
            // The event's Category navigation is expected to resolve to the category it was
            // created with.
            Assert.Equal(category, read.Category.Id);

            var bySite = new List<Criteria> { new Criteria { Key = "SiteId", Operand = Operand.Equal, Value = site } };
            var byDate = new List<OrderByStruct> { new OrderByStruct("EventDate", OrderDirection.Descending) };
            // Page index 0 with page size 1, sorted by date descending and with no date bounds,
            // gives the June event alone, while TotalCount still reports both events of the site.
            CustomDataSource page = Event.List(bySite, byDate, 0, 1, null, null);
            Assert.Equal(2, page.TotalCount);
            Assert.Equal(new[] { second.Id }, ((IEnumerable<Event>)page.DataSource).Select(e => e.Id));

            // After deletion the site's list holds only the second event, even with a page size of
            // 10.
            Event.DeleteEvent(first.Id);
            Begin();
            Assert.Equal(new[] { second.Id }, ((IEnumerable<Event>)Event.List(bySite, byDate, 0, 10, null, null).DataSource).Select(e => e.Id));
        }

        [Fact]
        public void J44_DateBoundsCriteriaTreeAndPagesOfTheList()
        {
            int site = NewSiteId();
            int category = NewEventCategory(site, Unique("Auction")).Id;
            Event march = NewEvent(site, category, "March auction", new DateTime(2032, 3, 1));
            Event april = NewEvent(site, category, "April auction", new DateTime(2032, 4, 10, 18, 0, 0));
            Event may = NewEvent(site, category, "May auction", new DateTime(2032, 5, 20));
            var byDate = new List<OrderByStruct> { new OrderByStruct("EventDate", OrderDirection.Ascending) };
            // The criteria text filters on SiteId alone, so only this test's three auctions match.
            string tree = "(SiteId@Equal@" + site + ")";

            Begin();
            // Bounds are yyyy-MM-dd strings. The May 20 event sits at midnight and is still
            // included by an end bound of 2032-05-20.
            CustomDataSource bounded = Event.List(null, tree, byDate, 0, 10, "2032-03-01", "2032-05-20");
            Assert.Equal(new[] { march.Id, april.Id, may.Id }, ((IEnumerable<Event>)bounded.DataSource).Select(e => e.Id));
            // An empty end string leaves the range open above, so only the start bound of March 2
            // applies and the March 1 event drops out.
            CustomDataSource from = Event.List(null, tree, byDate, 0, 10, "2032-03-02", "");
            Assert.Equal(new[] { april.Id, may.Id }, ((IEnumerable<Event>)from.DataSource).Select(e => e.Id));
            // Page index 1 with page size 2 over three events skips the first two and returns only
            // May, while TotalCount stays 3.
            CustomDataSource secondPage = Event.List(null, tree, byDate, 1, 2, null, null);
            Assert.Equal(3, secondPage.TotalCount);
            Assert.Equal(new[] { may.Id }, ((IEnumerable<Event>)secondPage.DataSource).Select(e => e.Id));
            // A negative page index returns the same rows as page 0: the first two events in
            // ascending date order.
            Assert.Equal(new[] { march.Id, april.Id }, ((IEnumerable<Event>)Event.List(null, tree, byDate, -1, 2, null, null).DataSource).Select(e => e.Id));
        }

        [Fact]
        public void J44_AMonthHoldsItsFirstToItsLastDayWhateverTheTime()
        {
            int site = NewSiteId();
            int category = NewEventCategory(site, Unique("Viewing")).Id;
            // Boundary events at 23:00 on January 31 and at midnight on March 1 must fall outside
            // February 2033.
            NewEvent(site, category, "Day before", new DateTime(2033, 1, 31, 23, 0, 0));
            Event first = NewEvent(site, category, "First day", new DateTime(2033, 2, 1));
            Event middle = NewEvent(site, category, "Middle", new DateTime(2033, 2, 14, 12, 30, 0));
            Event last = NewEvent(site, category, "Last day evening", new DateTime(2033, 2, 28, 19, 0, 0));
            NewEvent(site, category, "Day after", new DateTime(2033, 3, 1));
            // This event at the current time is the only one the MinValue call below is expected
            // to return.
            Event today = NewEvent(site, category, "Today", DateTime.Now);

            Begin();
            string tree = "(SiteId@Equal@" + site + ")";
            // Any day of February 2033 selects the whole month, 1 to 28, whatever the time of day.
            // The ids are sorted because the method's order is not asserted.
            Assert.Equal(new[] { first.Id, middle.Id, last.Id }, Event.SelEventsByMonth(new DateTime(2033, 2, 14), tree).Select(e => e.Id).OrderBy(id => id));
            // DateTime.MinValue is expected to select the current month, where this site has only
            // the "Today" event.
            Assert.Equal(new[] { today.Id }, Event.SelEventsByMonth(DateTime.MinValue, tree).Select(e => e.Id));
        }

        [Fact]
        public void J44_AnUnknownEventIdGivesANewEventAndDeletesNothing()
        {
            int site = NewSiteId();
            int category = NewEventCategory(site, Unique("Open day")).Id;
            Event kept = NewEvent(site, category, "Kept", new DateTime(2034, 1, 1));

            Begin();
            // An id 100000 past an existing one is assumed to be unused.
            Event unknown = Event.GetEventById(kept.Id + 100000);
            // An unknown id yields a blank Event with Id 0 and a null name rather than null.
            Assert.Equal(0, unknown.Id);
            Assert.Null(unknown.EventName);

            Begin();
            // Deleting an unknown id is expected neither to throw nor to remove any other row.
            Event.DeleteEvent(kept.Id + 100000);
            Begin();
            Assert.Equal("Kept", Event.GetEventById(kept.Id).EventName);
        }

        // ---- J45 event categories

        [Fact]
        public void J45_SharedAndOwnCategoriesOfASiteAreSavedListedRenamedAndDeleted()
        {
            int site = NewSiteId();
            EventCategory own = NewEventCategory(site, Unique("Seminar"));
            // The shared category has no site and should appear in this site's listing; the third
            // category belongs to another site and should not.
            EventCategory shared = NewEventCategory(null, Unique("Holiday"));
            EventCategory other = NewEventCategory(NewSiteId(), Unique("Other site"));
            Assert.NotEqual(0, own.Id);
            NewEvent(site, shared.Id, "New year", new DateTime(2026, 1, 1));
            NewEvent(site, shared.Id, "Easter", new DateTime(2026, 4, 5));

            Begin();
            // The category's Event collection holds the two events added to it above.
            Assert.Equal(2, EventCategory.SelEventCategoryByID(shared.Id).Event.Count);
            var ofSite = EventCategory.SelEventCategory(site).Cast<EventCategory>().Select(c => c.Id).ToList();
            Assert.Contains(own.Id, ofSite);
            Assert.Contains(shared.Id, ofSite);
            Assert.DoesNotContain(other.Id, ofSite);
            // List() takes no site and returns categories of every site, including the other
            // site's.
            Assert.Contains(other.Id, EventCategory.List().Select(c => c.Id));

            EventCategory edit = EventCategory.SelEventCategoryByID(own.Id);
            edit.CategoryName = "Renamed seminar";
            // SaveOrUpdate is called here on an entity that already exists, to rename it, and in
            // NewEventCategory to insert a new one.
            EventCategory.SaveOrUpdate(edit);

            Begin();
            Assert.Equal("Renamed seminar", EventCategory.SelEventCategoryByID(own.Id).CategoryName);
            EventCategory.DelEventCategory(own.Id);
            Begin();
            Assert.Null(EventCategory.SelEventCategoryByID(own.Id));
            // Deleting a category that is already gone throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => EventCategory.DelEventCategory(own.Id));
        }

        [Fact]
        public void J45_SavingACategoryLogsItsFieldsUnderItsNewId()
        {
            string name = Unique("Logged");
            EventCategory category = NewEventCategory(NewSiteId(), name);

            // Action logs are read through a separate log data context, matched on the entity's
            // full type name and on the id as a string.
            var logs = new Factory<global::ralmeVio.Log.DAO.LogDataContext>().FactoryContext.ActionLogs
                .Where(l => l.EntityType == typeof(EventCategory).FullName && l.ObjectId == category.Id.ToString()).ToList();
            // At least one entry must record the CategoryName field with the saved name as its new
            // value.
            Assert.Contains(logs, l => l.Field == "CategoryName" && l.NewValue == name);
        }

        // ---- J46 uploaded files

        [Fact]
        public void J46_AnUploadIsStoredWholeReadBackFoundAndDeleted()
        {
            int folder = NewFolder(NewSiteId(), "Public").Id;
            // 1536 bytes whose values wrap through the byte cast; for example, i = 37 gives 259,
            // stored as 3.
            byte[] bytes = Enumerable.Range(0, 1536).Select(i => (byte)(i * 7)).ToArray();
            string name = Unique("floor plan") + ".pdf";
            Resource upload = Upload(name, bytes, "application/pdf", folder);
            Assert.NotEqual(0, upload.Id);

            Begin();
            Resource read = Resource.GetById(upload.Id);
            // Spaces in the uploaded name come back as hyphens, so "floor plan" is stored as
            // "floor-plan".
            Assert.Equal(name.Replace(" ", "-"), read.FileName);
            Assert.Equal(bytes, read.FileContent.ToArray());
            Assert.Equal(1536D, read.Size);
            // The size is 1536 bytes, and 1536 / 1024 = 1.5, formatted with two decimals as "1.50
            // KB".
            Assert.Equal("1.50 KB", read.KBSize);
            Assert.Equal(ContentType.PDF, read.ContentType);
            // A lookup by file name must use the hyphenated stored name.
            Assert.Equal(upload.Id, Resource.GetByFileName(name.Replace(" ", "-")).Id);
            // The folder listing in mode All holds only this upload.
            Assert.Equal(new[] { upload.Id }, Resource.SelResourceByCategoyID(folder, FileManagerMode.All).Cast<Resource>().Select(r => r.Id));

            Resource.DelResource(upload.Id);
            Begin();
            Assert.Null(Resource.SelResourceByID(upload.Id));
            // The bytes are also checked through the Files entity type of the same name, whose
            // FileContent is null once the upload is deleted.
            Assert.Null(global::ralmeVio.Files.Data.Entities.Resource.GetById(upload.Id).FileContent);
        }

        [Fact]
        public void J46_ContentTypesSizesAndAnEmptyUpload()
        {
            var resource = new Resource();
            // These MIME-type checks need no database; "image/pjpeg" maps to the same type as
            // "image/jpeg".
            Assert.Equal(ContentType.ImageGif, resource.FileContentType("image/gif"));
            Assert.Equal(ContentType.ImageJpeg, resource.FileContentType("image/jpeg"));
            Assert.Equal(ContentType.ImageJpeg, resource.FileContentType("image/pjpeg"));
            Assert.Equal(ContentType.DOC, resource.FileContentType("application/msword"));
            Assert.Equal(ContentType.VideoWmv, resource.FileContentType("video/x-ms-wmv"));
            Assert.Equal(ContentType.Text, resource.FileContentType("text/plain"));
            Assert.Equal(ContentType.VideoMov, resource.FileContentType("video/quicktime"));
            // Types without a mapping, and a null MIME type, fall back to GenericFile.
            Assert.Equal(ContentType.GenericFile, resource.FileContentType("application/zip"));
            Assert.Equal(ContentType.GenericFile, resource.FileContentType(null));
            // 1,572,864 bytes / 1,048,576 = 1.5, shown as "1.50 MB".
            Assert.Equal("1.50 MB", new Resource { Size = 1572864 }.MBSize);

            // A zero-byte upload with no folder must still save and read back with size 0 and
            // empty content.
            Resource empty = Upload(Unique("empty") + ".txt", new byte[0], "text/plain", null);
            Begin();
            Resource read = Resource.SelResourceByID(empty.Id);
            Assert.Equal(0D, read.Size);
            Assert.Empty(read.FileContent.ToArray());
        }

        [Fact]
        public void J46_SearchByModeAndExpressionNewestFirstAndByPathlessName()
        {
            int folder = NewFolder(NewSiteId(), "Public").Id;
            Resource photo = Upload(Unique("photo") + ".jpg", new byte[] { 1, 2 }, "image/jpeg", folder);
            Resource sheet = Upload(Unique("sheet") + ".doc", new byte[] { 3, 4 }, "application/msword", folder);
            string stem = Unique("logo");
            // The file name is given with a Windows directory prefix; the GetByFileName lookup
            // below finds it by the bare name.
            Resource logo = Upload("C:\\uploads\\" + stem + ".gif", new byte[] { 5 }, "image/gif", folder);
            string tree = "(CategoryId@Equal@" + folder + ")";

            Begin();
            // ImageGallery mode returns only the GIF and JPEG uploads, newest first, so the logo
            // uploaded last leads.
            Assert.Equal(new[] { logo.Id, photo.Id }, Resource.SelResouceSearch(tree, FileManagerMode.ImageGallery).Cast<Resource>().Select(r => r.Id));
            // FilesManagement mode returns only the Word document.
            Assert.Equal(new[] { sheet.Id }, Resource.SelResouceSearch(tree, FileManagerMode.FilesManagement).Cast<Resource>().Select(r => r.Id));
            Assert.Equal(new[] { logo.Id, sheet.Id, photo.Id }, Resource.SelResouceSearch(tree, FileManagerMode.All).Cast<Resource>().Select(r => r.Id));
            // Mode All and SelResouceByIdDefEx both list all three uploads, newest first.
            Assert.Equal(new[] { logo.Id, sheet.Id, photo.Id }, Resource.SelResouceByIdDefEx(tree).Cast<Resource>().Select(r => r.Id));
            // The highest resource id is expected to be the logo's, since it was the last row
            // inserted.
            Assert.Equal(logo.Id, Resource.SelResIdMax());
            Assert.Equal(logo.Id, Resource.GetByFileName(stem + ".gif").Id);
            // A name with no match gives a resource with Id 0 rather than null.
            Assert.Equal(0, Resource.GetByFileName(Unique("missing") + ".gif").Id);
        }

        [Fact]
        public void J46_ARenamedFileGetsItsNewBytesAndAFolderIsEmptiedWhole()
        {
            int folder = NewFolder(NewSiteId(), "Public").Id;
            int other = NewFolder(NewSiteId(), "Public").Id;
            Resource first = Upload(Unique("a") + ".txt", new byte[] { 1, 2, 3 }, "text/plain", folder);
            Resource second = Upload(Unique("b") + ".txt", new byte[] { 4, 5, 6 }, "text/plain", folder);
            Resource kept = Upload(Unique("c") + ".txt", new byte[] { 7, 8, 9 }, "text/plain", other);

            Begin();
            Resource edit = Resource.GetById(first.Id);
            edit.FileName = "renamed.txt";
            // Setting a new name and new bytes on a loaded resource and calling Save replaces
            // both.
            edit.FileContent = new Binary(new byte[] { 9, 9 });
            edit.Save();
            Begin();
            Resource read = Resource.GetById(first.Id);
            Assert.Equal("renamed.txt", read.FileName);
            Assert.Equal(new byte[] { 9, 9 }, read.FileContent.ToArray());

            // DelAllResource empties one folder; the file in the other folder must keep its bytes.
            Resource.DelAllResource(folder);
            Begin();
            Assert.Empty(Resource.SelResourceByCategoyID(folder, FileManagerMode.All).Cast<Resource>());
            // The deleted file's content is gone from the Files entity as well.
            Assert.Null(global::ralmeVio.Files.Data.Entities.Resource.GetById(second.Id).FileContent);
            Assert.Equal(new byte[] { 7, 8, 9 }, Resource.SelResourceByID(kept.Id).FileContent.ToArray());
        }

        // ---- J47 resource folders

        [Fact]
        public void J47_FoldersOfASiteAreAddedListedByLevelAndDeleted()
        {
            int site = NewSiteId();
            ResourceCategory root = NewFolder(site, "Public");
            // The subfolder's parent is the root folder, so it is listed at the second level
            // rather than among the roots.
            ResourceCategory sub = NewFolder(site, "Brochures", root.Id);
            Assert.NotEqual(root.Id, sub.Id);

            Begin();
            string tree = "(SiteId@Equal@" + site + ")";
            // Only the parentless folder of the site is returned as a root.
            Assert.Equal(new[] { root.Id }, ResourceCategory.SelResCatParentIDNull(tree, FileManagerMode.All).Cast<ResourceCategory>().Select(c => c.Id));
            Assert.Equal(new[] { sub.Id }, ResourceCategory.SelResCatByParentID(tree, root.Id, FileManagerMode.All).Cast<ResourceCategory>().Select(c => c.Id));
            // SelAllResourceCategoryByParentID takes no criteria text or mode and still returns
            // only the child.
            Assert.Equal(new[] { sub.Id }, ResourceCategory.SelAllResourceCategoryByParentID(root.Id).Cast<ResourceCategory>().Select(c => c.Id));
            // The search returns both levels; ids are sorted because the method's order is not
            // asserted.
            Assert.Equal(new[] { root.Id, sub.Id }, ResourceCategory.SelResCatSearch(tree).Cast<ResourceCategory>().Select(c => c.Id).OrderBy(id => id));
            Assert.Equal("Brochures", ResourceCategory.SelResCatByID(sub.Id).CategoryName);

            ResourceCategory.DelResourceCat(sub.Id);
            Begin();
            Assert.Null(ResourceCategory.SelResCatByID(sub.Id));
            // Deleting the child leaves the root readable.
            Assert.Equal(root.Id, ResourceCategory.SelResourceCategoryByID(root.Id).Id);
        }

        [Fact]
        public void J47_ModesNarrowTheListingAndSiteFoldersComeFirst()
        {
            int site = NewSiteId();
            ResourceCategory files = NewFolder(site, "Files", null, FileManagerMode.FilesManagement);
            ResourceCategory images = NewFolder(site, "Images", null, FileManagerMode.ImageGallery);
            // DefaultFolder is set here, which the NewFolder helper cannot do.
            var both = new ResourceCategory { CategoryName = "Both", SiteId = site, Mode = FileManagerMode.All, DefaultFolder = true };
            both.Id = ResourceCategory.InsertResourceCat(both);
            ResourceCategory shared = NewFolder(null, Unique("Shared"));
            ResourceCategory inner = NewFolder(site, "Inner", files.Id, FileManagerMode.ImageGallery);

            Begin();
            // Matches this site's folders plus the one shared folder, which has no site.
            string tree = "((SiteId@Equal@" + site + ")Or(Id@Equal@" + shared.Id + "))";
            Func<FileManagerMode, IEnumerable<int>> roots = mode => ResourceCategory.SelResCatParentIDNull(tree, mode).Cast<ResourceCategory>().Select(c => c.Id);
            // The default folder comes first, then the site's folders allowed by the mode, then
            // the shared folder last; a FilesManagement listing includes mode-All folders but not
            // ImageGallery ones.
            Assert.Equal(new[] { both.Id, files.Id, shared.Id }, roots(FileManagerMode.FilesManagement));
            Assert.Equal(new[] { both.Id, images.Id, shared.Id }, roots(FileManagerMode.ImageGallery));
            List<int> all = roots(FileManagerMode.All).ToList();
            // In mode All the default folder is first and the shared folder fourth, while the
            // order of the two mode-specific folders between them is not fixed, so they are
            // checked sorted on the next line.
            Assert.Equal(new[] { both.Id, shared.Id }, new[] { all[0], all[3] });
            Assert.Equal(new[] { files.Id, images.Id }, all.Skip(1).Take(2).OrderBy(id => id));
            // A null criteria text with a parent id lists children by mode: the only child is an
            // ImageGallery folder, so the FilesManagement listing is empty.
            Assert.Empty(ResourceCategory.SelResCatByParentID(null, files.Id, FileManagerMode.FilesManagement).Cast<ResourceCategory>());
            Assert.Equal(new[] { inner.Id }, ResourceCategory.SelResCatByParentID(null, files.Id, FileManagerMode.ImageGallery).Cast<ResourceCategory>().Select(c => c.Id));
        }

        [Fact]
        public void J47_NamedTypedAndSpecialFoldersAreFound()
        {
            int site = NewSiteId();
            ResourceCategory listings = NewFolder(site, "Listings");
            ResourceCategory house = NewFolder(site, "12 Oak Street", listings.Id);
            // A second "12 Oak Street" under the same parent, this one with creator 55; the
            // creator-filtered counts below distinguish by this field.
            var mine = new ResourceCategory { CategoryName = "12 Oak Street", SiteId = site, ParentId = listings.Id, CreatedById = 55 };
            ResourceCategory.InsertResourceCat(mine);
            // Flagged both as an Agents-type folder and as an image gallery, so the type and
            // image-gallery lookups below both find it.
            var agents = new ResourceCategory { CategoryName = "Agents", SiteId = site, CategoryType = CategoryType.Agents, ImageGallery = true };
            agents.Id = ResourceCategory.InsertResourceCat(agents);
            string globalName = Unique("Global");
            ResourceCategory global = NewFolder(null, globalName);
            // A "Listings" folder on another site must not raise this site's name count above 1.
            NewFolder(NewSiteId(), "Listings");

            Begin();
            Assert.Equal(1, ResourceCategory.SelResCatByCategoryNameCount("Listings", site));
            // With no parent given the expected count is 0, since both "12 Oak Street" folders sit
            // under Listings.
            Assert.Equal(0, ResourceCategory.SelResCatByCategoryNameCount("12 Oak Street", site));
            Assert.Equal(1, ResourceCategory.SelResCatByCategoryNameCount("12 Oak Street", site, listings.Id));
            // Narrowed by creator, 55 gives 1 and 56 gives 0.
            Assert.Equal(1, ResourceCategory.SelResCatByCategoryNameCount("12 Oak Street", site, listings.Id, 55));
            Assert.Equal(0, ResourceCategory.SelResCatByCategoryNameCount("12 Oak Street", site, listings.Id, 56));
            Assert.Equal(1, ResourceCategory.SelByListingNameCount("12 Oak Street", site, listings.Id));
            Assert.Equal(listings.Id, ResourceCategory.SelListingID(site));
            Assert.Equal(house.Id, ResourceCategory.SelListingNameID(site, "12 Oak Street", listings.Id));
            Assert.Equal(listings.Id, ResourceCategory.GetResourceCategoryByName(site, "Listings"));
            // A name lookup with a parent id under which no "Listings" exists gives 0.
            Assert.Equal(0, ResourceCategory.GetResourceCategoryByName(site, "Listings", agents.Id));
            Assert.Equal(global.Id, ResourceCategory.GetResourceCategoryByName(globalName).Id);
            // Name lookups without a site return entities; "Listings" exists on more than one
            // site, so only the name is checked.
            Assert.Equal("Listings", ResourceCategory.GetResourceCategoryByName("Listings").CategoryName);
            Assert.Equal(agents.Id, ResourceCategory.SelResourceCategoryByType(ResourceCategoryTypes.Agents, site).Id);
            // The Listings folder was created without a CategoryType, so the type lookup finds
            // nothing and returns null.
            Assert.Null(ResourceCategory.SelResourceCategoryByType(ResourceCategoryTypes.Listings, site));
            Assert.Equal(agents.Id, ResourceCategory.SelResCatImageGalleryID(site));
            Assert.Equal(1, ResourceCategory.SelResCatImageGalleryCount(site));
            Assert.Equal(0, ResourceCategory.SelResCatDefaultFolderCount(site));
            // With no default folder on the site, the count is 0 and the id lookup throws
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => ResourceCategory.SelResCatDefaultFolderID(site));
            // The syriVoFiles folder found by its dedicated lookup is expected to have no SiteId.
            Assert.Null(ResourceCategory.SelResCatByID(ResourceCategory.SelResCatSyriVoFilesID()).SiteId);
        }

        [Fact]
        public void J47_SystemFoldersAreNotEditableAndUnknownIdsThrow()
        {
            int site = NewSiteId();
            ResourceCategory agents = NewFolder(site, "Agents");
            ResourceCategory sub = NewFolder(site, "Public", agents.Id);
            ResourceCategory own = NewFolder(site, "Mine");
            // A siteless folder with the name the editability check treats like the site's Agents
            // folder.
            ResourceCategory files = NewFolder(null, "syriVoFiles");

            Begin();
            // Returns 1 for this site's Agents folder and 0 when asked with another site id.
            Assert.Equal(1, ResourceCategory.SelResCatByCategoryNameEditable(agents.Id, site));
            Assert.Equal(0, ResourceCategory.SelResCatByCategoryNameEditable(agents.Id, site + 1));
            // A folder named Public under Agents, and an ordinary folder, both give 0.
            Assert.Equal(0, ResourceCategory.SelResCatByCategoryNameEditable(sub.Id, site));
            Assert.Equal(0, ResourceCategory.SelResCatByCategoryNameEditable(own.Id, site));
            Assert.Equal(1, ResourceCategory.SelResCatByCategoryNameEditable(files.Id, site));
            // SelResCatEditable gives 1 only when the criteria text matches the folder's site.
            Assert.Equal(1, ResourceCategory.SelResCatEditable("(SiteId@Equal@" + site + ")", own.Id, site));
            Assert.Equal(0, ResourceCategory.SelResCatEditable("(SiteId@Equal@" + (site + 1) + ")", own.Id, site));
            // An unknown folder id throws here, unlike the Event and TipDescriptions lookups,
            // which return a blank entity.
            Assert.Throws<InvalidOperationException>(() => ResourceCategory.SelResourceCategoryByID(own.Id + 100000));
            // This site has no Listings folder, so SelListingID throws.
            Assert.Throws<InvalidOperationException>(() => ResourceCategory.SelListingID(site));

            ResourceCategory.DelResourceCat(files.Id); // a shared folder of that name is looked up by others
        }

        // ---- J48 tip texts per culture

        private static int NewTip()
        {
            var tip = new Tip();
            // The empty tip is queued on an instance's FactoryContext and submitted through the
            // static method, and its Id is read once that submit has run.
            new Factory<DataCMSDataContext>().FactoryContext.Tips.InsertOnSubmit(tip);
            Factory<DataCMSDataContext>.SubmitChanges();
            return tip.Id;
        }

        private static TipDescriptions NewTipText(int tipId, string culture, string text)
        {
            var description = new TipDescriptions { TipId = tipId, Culture = culture, Description = text };
            // Save on a new TipDescriptions inserts it; J48 also calls Save on a loaded one to
            // update it.
            description.Save();
            return description;
        }

        [Fact]
        public void J48_TheTextsOfATipAreSavedPerCultureReadEditedAndDeleted()
        {
            int tip = NewTip();
            TipDescriptions english = NewTipText(tip, "en-US", "Add photos to every listing.");
            TipDescriptions romanian = NewTipText(tip, "ro-RO", "Adaugati fotografii.");
            int otherTip = NewTip();
            // A second tip with its own text must be left untouched by this tip's queries and by
            // DeleteAll.
            NewTipText(otherTip, "en-US", "Another tip.");

            Begin();
            Assert.Equal("Add photos to every listing.", TipDescriptions.GetByTipIdCultureFirst(tip, "en-US").Description);
            // Ids are sorted because the order of GetAllByTipID is not asserted.
            Assert.Equal(new[] { english.Id, romanian.Id }, TipDescriptions.GetAllByTipID(tip).Cast<TipDescriptions>().Select(t => t.Id).OrderBy(id => id));
            Assert.Equal(2, TipDescriptions.GetAllByTipIDCount(tip));
            // The culture filter returns only the ro-RO text of this tip.
            Assert.Equal(new[] { romanian.Id }, TipDescriptions.GetByTipIdCulture(tip, "ro-RO").Cast<TipDescriptions>().Select(t => t.Id));

            TipDescriptions edit = TipDescriptions.GetById(english.Id);
            edit.Description = "Add at least five photos.";
            edit.Save();
            Begin();
            Assert.Equal("Add at least five photos.", TipDescriptions.GetById(english.Id).Description);

            TipDescriptions.Delete(romanian.Id);
            Begin();
            Assert.Equal(new[] { english.Id }, TipDescriptions.GetAllByTipID(tip).Cast<TipDescriptions>().Select(t => t.Id));
            // DeleteAll removes every text of one tip; the other tip's count stays 1.
            TipDescriptions.DeleteAll(tip);
            Begin();
            Assert.Equal(0, TipDescriptions.GetAllByTipIDCount(tip));
            Assert.Equal(1, TipDescriptions.GetAllByTipIDCount(otherTip));
        }

        [Fact]
        public void J48_CountsByCultureAMissingCultureAndAnUnknownId()
        {
            int tip = NewTip();
            TipDescriptions german = NewTipText(tip, "de-DE", "Fotos hinzufuegen.");
            // Another tip's text in the same culture; both counts below must still be 1, so each
            // counts only this tip.
            NewTipText(NewTip(), "de-DE", "Anderer Tipp.");

            Begin();
            Assert.Equal(1, TipDescriptions.GetByTipIdCultureCount(tip, "de-DE"));
            Assert.Equal(1, TipDescriptions.GetByCultureCount(tip, "de-DE"));
            Assert.Equal(0, TipDescriptions.GetByTipIdCultureCount(tip, "fr-FR"));
            // With no text in the asked culture, the count is 0 and the first-match lookup returns
            // null.
            Assert.Null(TipDescriptions.GetByTipIdCultureFirst(tip, "fr-FR"));
            // An unknown id yields a blank TipDescriptions with Id 0 rather than null.
            Assert.Equal(0, TipDescriptions.GetById(german.Id + 100000).Id);

            Begin();
            // Deleting an unknown id does not throw, and the existing text stays as it was.
            TipDescriptions.Delete(german.Id + 100000);
            Begin();
            Assert.Equal("Fotos hinzufuegen.", TipDescriptions.GetById(german.Id).Description);
        }
    }
}
