/*
 * Tests the settings layer of the CMS through the data context: how global, site and section rows
 * merge into effective values, whether cached and uncached readers agree, how the admin lists
 * filter, whether writes and deletes show in later reads, and how contact-form recipients are
 * listed. Each test builds its own sites with MakeSite, writes settings with the Setting save
 * methods, calls Begin() and then asserts on what the readers return. Every key a test writes
 * starts with the instance prefix k. Mine and the names helper keep only those keys, so rows left
 * by other tests never enter a comparison.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ralmeVio.CMS.Data;
using ralmeVio.CMS.Data.Entities;
using ralmeVio.Log.DAO;
using Xunit;

namespace ralmeVio.CMS.Tests
{
    /// <summary>J31 effective settings, J32 browsing them, J33 writing them, J34 contact-form recipients.</summary>
    public class SettingTests : WebRequest
    {
        // Global rows are seen by every test of the run: every key of a test starts with its own prefix.
        private readonly string k = "T" + Guid.NewGuid().ToString("N").Substring(0, 12) + "_";

        /// <summary>
        /// Holds what MakeSite created. Contact is the section of the ContactBase module type and
        /// Text the one of the TextBase type, and both sit on the same page.
        /// </summary>
        private class Place { public Site Site; public Page Page; public Section Contact; public Section Text; }

        /// <summary>A site with one page holding a contact form section and a text section.</summary>
        private Place MakeSite(string name)
        {
            // All rows go through one context in the order their ids are needed: template and
            // module types, then site, then page, then sections.
            var ctx = new Factory().FactoryContext;
            // One timestamp serves as both the insert and update time of every row built here.
            DateTime now = DateTime.Now;
            // The template and site names carry the prefix k, so assertions on SiteName, such as k
            // + "j32" in J32, stay specific to this instance.
            var template = new Template { Name = k + name, BasePath = "/t", InsertTimeStamp = now, UpdateTimeStamp = now };
            // Each module type uses the class name as both Name and ClassName; its other fields
            // hold fixed short strings.
            Func<string, ModuleType> type = cls => new ModuleType { Name = cls, AssemblyName = "m", ClassName = cls, Path = "p", EditPath = "e", InsertTimeStamp = now, UpdateTimeStamp = now };
            // J34 expects GetSiteEmails to list the ContactBase section and not the TextBase one,
            // even when both hold the same key.
            ModuleType contactType = type("ContactBase"), textType = type("TextBase");
            ctx.Templates.InsertOnSubmit(template);
            ctx.ModuleTypes.InsertOnSubmit(contactType);
            ctx.ModuleTypes.InsertOnSubmit(textType);
            // Submitting here fills template.Id and both type Ids, which the site and the sections
            // below refer to.
            ctx.SubmitChanges();
            // DefaultPageId starts at 0 because the page needs site.Id first; it is set once the
            // page exists.
            var site = new Site { Name = k + name, HomeUrl = "http://" + name, WebMasterEmail = "web@" + name, TemplateId = template.Id, DefaultPageId = 0, IsEnabled = true, InsertTimeStamp = now, UpdateTimeStamp = now };
            ctx.Sites.InsertOnSubmit(site);
            ctx.SubmitChanges();
            // The page alias "contact-" + name and the title "Contact " + name come back in the
            // similar-settings labels and in the Pagina column of the recipient rows.
            var page = new Page { ParentPageId = 0, Title = "Contact " + name, PageAlias = "contact-" + name, SiteId = site.Id, TemplateId = template.Id, InsertTimeStamp = now, UpdateTimeStamp = now };
            ctx.Pages.InsertOnSubmit(page);
            ctx.SubmitChanges();
            // This can only be set after the page is submitted and has an Id. It goes out with the
            // SubmitChanges that stores the sections.
            site.DefaultPageId = page.Id;
            var contact = new Section { PageId = page.Id, ModuleTypeId = contactType.Id, Title = "Form " + name, PlaceHolderId = Guid.NewGuid(), InsertTimeStamp = now, UpdateTimeStamp = now };
            // Text gets Position 1 and Contact's Position is left unset. J31_KeyLookups expects
            // the Text value to win as the last section of the page holding the key.
            var text = new Section { PageId = page.Id, ModuleTypeId = textType.Id, Title = "Text " + name, PlaceHolderId = Guid.NewGuid(), Position = 1, InsertTimeStamp = now, UpdateTimeStamp = now };
            ctx.Sections.InsertOnSubmit(contact);
            ctx.Sections.InsertOnSubmit(text);
            ctx.SubmitChanges();
            // Begin() runs once all rows are stored, before the caller writes any setting.
            Begin();
            return new Place { Site = site, Page = page, Contact = contact, Text = text };
        }

        /// <summary>This test's rows of a list as "key=value", sorted, its prefix cut.</summary>
        private string Mine(IEnumerable<Setting> list)
        {
            // Maps entity rows to SettingModel, so both overloads share one filter and one format.
            return Mine(list.Select(s => new SettingModel { Key = s.Key, Value = s.Value }));
        }

        /// <summary>
        /// Keeps the keys that start with k, strips the prefix, sorts, and joins with single
        /// spaces. For example, k+"Size"="12" and k+"Color"="red" give "Color=red Size=12". A null
        /// value prints as "Key=", and a list with no k keys gives "".
        /// </summary>
        private string Mine(IEnumerable<SettingModel> list)
        {
            return string.Join(" ", list.Where(s => s.Key.StartsWith(k)).Select(s => s.Key.Substring(k.Length) + "=" + s.Value).OrderBy(s => s));
        }

        /// <summary>
        /// Reads a public property by name through reflection, for list rows whose type the tests
        /// never name. An unknown name makes GetProperty return null, so the call throws
        /// NullReferenceException.
        /// </summary>
        private static object Get(object row, string name)
        {
            return row.GetType().GetProperty(name).GetValue(row, null);
        }

        /// <summary>
        /// The named property must hold a Setting or null, or the cast throws. A missing recipient
        /// comes back as null, which the asserts check with Assert.Null.
        /// </summary>
        private static string Recipient(object row, string name)
        {
            var setting = (Setting)Get(row, name);
            return setting == null ? null : setting.Value;
        }

        /// <summary>
        /// Three global keys, two of them overridden by the site and one by the contact section.
        /// The contact section sees Color from itself, Font from the site and Size from the global
        /// row. The text section, which has no rows of its own, sees the site's view.
        /// </summary>
        [Fact]
        public void J31_TheMostSpecificValueWins()
        {
            var p = MakeSite("j31");
            // A Guid.Empty id with empty site and section ids stores a global row.
            Setting.SaveOrUpdate(Guid.Empty, "", "", k + "Color", "grey");
            Setting.SaveOrUpdate(Guid.Empty, "", "", k + "Font", "serif");
            Setting.SaveOrUpdate(Guid.Empty, "", "", k + "Size", "12");
            Setting.SaveOrUpdateBySiteIdAndKey(p.Site.Id, k + "Color", "blue");
            Setting.SaveOrUpdateBySiteIdAndKey(p.Site.Id, k + "Font", "sans");
            Setting.SaveBySectionIdAndKey(p.Contact.Id, k + "Color", "red");

            Begin();
            // The global list keeps "grey" even though the site overrides Color.
            Assert.Equal("grey", Setting.ApplicationSettings().Key(k + "Color"));
            Assert.Equal("blue", Setting.SiteSettings(p.Site.Id, k + "Color"));
            // The site has no Size row, so the site lookup falls back to the global "12".
            Assert.Equal("12", Setting.SiteSettings(p.Site.Id, k + "Size"));
            List<SettingModel> form = Section.GetSectionById(p.Contact.Id).SectionSettings;
            Assert.Equal("Color=red Font=sans Size=12", Mine(form));
            Assert.Equal("Color=blue Font=sans Size=12", Mine(Section.GetSectionById(p.Text.Id).SectionSettings));
        }

        /// <summary>
        /// Two sites, so any leak of q's rows into p's lists shows. The expected strings are as
        /// follows. Global lists hold G and O. Site lists lay site rows over global ones, so O
        /// becomes "site" and S is added. Section-only readers return just the section's rows.
        /// Merged lists lay section over site over global.
        /// </summary>
        [Fact]
        public void J31_EveryReaderMergesAlikeCachedOrNot()
        {
            var p = MakeSite("j31a");
            var q = MakeSite("j31b");
            Setting.SaveOrUpdate(Guid.Empty, "", "", k + "G", "global");
            Setting.SaveOrUpdate(Guid.Empty, "", "", k + "O", "global");
            Setting.SaveOrUpdateBySiteIdAndKey(p.Site.Id, k + "O", "site");
            Setting.SaveOrUpdateBySiteIdAndKey(p.Site.Id, k + "S", "site");
            Setting.SaveOrUpdateBySiteIdAndKey(q.Site.Id, k + "S", "other site");
            Setting.SaveBySectionIdAndKey(p.Contact.Id, k + "S", "section");
            Setting.SaveBySectionIdAndKey(q.Contact.Id, k + "X", "other section");

            Begin();
            Assert.Equal("G=global O=global", Mine(Setting.ApplicationSettings()));
            Assert.Equal("G=global O=global", Mine(Setting.ApplicationSettingsNoCache()));
            string site = "G=global O=site S=site";
            // Each cached reader is called twice, and both calls must equal the NoCache result.
            Assert.Equal(site, Mine(Setting.SiteSettings(p.Site.Id)));
            Assert.Equal(site, Mine(Setting.SiteSettings(p.Site.Id)));
            Assert.Equal(site, Mine(Setting.SiteSettingsNoCache(p.Site.Id)));
            Assert.Equal(site, Mine(Setting.GetSiteSettings(p.Site.Id)));
            Assert.Equal(site, Mine(Setting.GetSiteSettings(p.Site.Id)));
            // the section's own rows alone
            Assert.Equal("S=section", Mine(Setting.SectionSettings(p.Contact.Id)));
            Assert.Equal("S=section", Mine(Setting.SectionSettingsNoCache(p.Contact.Id)));
            Assert.Equal("S=section", Mine(Setting.GetSectionSettings(p.Contact.Id)));
            Assert.Equal("S=section", Mine(Section.GetSectionById(p.Contact.Id).OnlySectionSettingsNoCache));
            // A section with no rows of its own yields an empty list.
            Assert.Equal("", Mine(Setting.SectionSettings(p.Text.Id)));
            // merged over the site
            string merged = "G=global O=site S=section";
            Assert.Equal(merged, Mine(Section.GetSectionSettings(p.Contact.Id, p.Site.Id)));
            Assert.Equal(merged, Mine(Section.GetSectionById(p.Contact.Id).SectionSettings));
            Assert.Equal(merged, Mine(Section.GetSectionById(p.Contact.Id).SectionSettings));
            // q's contact sees G and O from global, since q has no O override, S from q's site and
            // X from itself, and none of p's rows.
            Assert.Equal("G=global O=global S=other site X=other section", Mine(Section.GetSectionById(q.Contact.Id).SectionSettings));
        }

        /// <summary>
        /// Each step changes one level, site or global, and checks that the section's merged list
        /// and both site lists all show the new value under a fresh Begin().
        /// </summary>
        [Fact]
        public void J31_SiteAndGlobalWritesReachTheListsTheSiteReads()
        {
            var p = MakeSite("j31d");
            Setting.SaveOrUpdate(Guid.Empty, "", "", k + "G", "1");
            Setting.SaveOrUpdateBySiteIdAndKey(p.Site.Id, k + "S", "1");
            Guid global = Setting.ApplicationSettingsNoCache().Single(s => s.Key == k + "G").Id;
            // the section's merged list and the site's lists, read as the site's own request
            Func<string> read = () => AsSite(p.Site.Id, () => Mine(Section.GetSectionById(p.Contact.Id).SectionSettings) + " | " +
                Mine(Setting.SiteSettings(p.Site.Id)) + " | " + Mine(Setting.GetSiteSettings(p.Site.Id)));

            Begin();
            // Section, site and site-model lists must agree at every step.
            Assert.Equal("G=1 S=1 | G=1 S=1 | G=1 S=1", read());
            Setting.SaveOrUpdateBySiteIdAndKey(p.Site.Id, k + "S", "2");
            Begin();
            Assert.Equal("G=1 S=2 | G=1 S=2 | G=1 S=2", read());
            // An update by id with empty site and section ids leaves the row global, so G=2 must
            // reach every list of the site.
            Setting.SaveOrUpdate(global, "", "", k + "G", "2");
            Begin();
            Assert.Equal("G=2 S=2 | G=2 S=2 | G=2 S=2", read());
        }

        /// <summary>
        /// Readers must return items whose changes affect neither later reads nor the stored rows.
        /// </summary>
        [Fact]
        public void J31_ReadersHandOutCopiesSoNeitherCacheNorRowsChange()
        {
            var p = MakeSite("j31c");
            Setting.SaveOrUpdateBySiteIdAndKey(p.Site.Id, k + "S", "site");
            Setting.SaveBySectionIdAndKey(p.Contact.Id, k + "S", "section");

            Begin();
            // the write drops the cached lists, so the reads below load through this request's context
            Setting.SaveOrUpdateBySiteIdAndKey(p.Site.Id, k + "Other", "x");
            // The merged list resolves S to the section value even though the site also holds S.
            Assert.Equal("section", Section.GetSectionSettings(p.Contact.Id, p.Site.Id).Key(k + "S"));
            // Each assignment changes only the returned item; the reads that follow must still
            // give the stored "site" and "section".
            Setting.SiteSettings(p.Site.Id).Single(s => s.Key == k + "S").Value = "changed";
            Setting.GetSiteSettings(p.Site.Id).Single(s => s.Key == k + "S").Value = "changed";
            Setting.SectionSettings(p.Contact.Id).Single(s => s.Key == k + "S").Value = "changed";
            Assert.Equal("site", Setting.SiteSettings(p.Site.Id, k + "S"));
            Assert.Equal("site", Setting.GetSiteSettings(p.Site.Id).Key(k + "S"));
            Assert.Equal("section", Setting.SectionSettings(p.Contact.Id).Key(k + "S"));
            // One more write follows the changes. After Begin(), the lookups below must still find
            // the original values in the store.
            Setting.SaveOrUpdateBySiteIdAndKey(p.Site.Id, k + "Other", "y");

            Begin();
            Assert.Equal("site", Setting.SelSettingBySiteIdSettingsKey(p.Site.Id, k + "S").Value);
            Assert.Equal("section", Setting.SelSettingBySectionIdSettingsKey(p.Contact.Id, k + "S").Value);
        }

        /// <summary>
        /// The site flag is true only for the exact value "true". "yes" and an unknown site id -1
        /// both give false.
        /// </summary>
        [Fact]
        public void J31_KeyLookupsAndTheValuesReadFromSettings()
        {
            var p = MakeSite("j31d");
            var q = MakeSite("j31e");
            // This key has no prefix; each site is new, so its row is the only one read for that
            // site.
            Setting.SaveOrUpdateBySiteIdAndKey(p.Site.Id, "RedirectDetailsLinkToPropertyWebsite", "true");
            Setting.SaveOrUpdateBySiteIdAndKey(q.Site.Id, "RedirectDetailsLinkToPropertyWebsite", "yes");
            Setting.SaveBySectionIdAndKey(p.Contact.Id, k + "DetailsPageType", "Subscribe");
            Setting.SaveBySectionIdAndKey(p.Text.Id, k + "DetailsPageType", "Photo");

            Begin();
            Assert.True(Setting.RedirectDetailsLinkToPropertyWebsite(p.Site.Id));
            Assert.False(Setting.RedirectDetailsLinkToPropertyWebsite(q.Site.Id));
            Assert.False(Setting.RedirectDetailsLinkToPropertyWebsite(-1));
            // keys compared ignoring case; the last section of the page that has the key wins
            Assert.Equal("Photo", Setting.GetDetailsPageTypeSetting(p.Page.Id, k.ToLower() + "detailspagetype"));
            // With no section holding the key, and for the unknown page -1, the result is
            // "Property".
            Assert.Equal("Property", Setting.GetDetailsPageTypeSetting(q.Page.Id, k + "DetailsPageType"));
            Assert.Equal("Property", Setting.GetDetailsPageTypeSetting(-1, k + "DetailsPageType"));
            Assert.Equal("Subscribe", Setting.GetValueBySectionAndKey(p.Contact.Id, k + "DetailsPageType"));
            // The lookup reads one section only, so q's contact gets null even though p's has the
            // key.
            Assert.Null(Setting.GetValueBySectionAndKey(q.Contact.Id, k + "DetailsPageType"));

            // Key: the first exact (case-sensitive) match, null when none
            Assert.Equal("true", Site.GetSiteByIdNoCache(p.Site.Id).Settings.Key("RedirectDetailsLinkToPropertyWebsite"));
            Assert.Null(Site.GetSiteByIdNoCache(p.Site.Id).Settings.Key("redirectdetailslinktopropertywebsite"));
            // With a key repeated, Key returns the first value, "1".
            var settings = new List<Setting> { new Setting { Key = "A", Value = "1" }, new Setting { Key = "A", Value = "2" } };
            Assert.Equal("1", settings.Key("A"));
            Assert.Null(settings.Key("a"));
            Assert.Equal("1", new List<SettingModel> { new SettingModel { Key = "A", Value = "1" }, new SettingModel { Key = "A", Value = "2" } }.Key("A"));
            Assert.Equal("1", new List<AdminSetting> { new AdminSetting { Key = "A", Value = "1" }, new AdminSetting { Key = "A", Value = "2" } }.Key("A"));
            Assert.Null(new List<AdminSetting> { new AdminSetting { Key = "A", Value = "1" } }.Key("B"));
            // UserSetting keeps its pair in SettingsKey and SettingsValue, and Key follows the
            // same first-match, null-when-absent rule.
            Assert.Equal("1", new List<UserSetting> { new UserSetting { SettingsKey = "A", SettingsValue = "1" }, new UserSetting { SettingsKey = "A", SettingsValue = "2" } }.Key("A"));
            Assert.Null(new List<UserSetting> { new UserSetting { SettingsKey = "A", SettingsValue = "1" } }.Key("B"));
        }

        /// <summary>
        /// The admin list takes the site id as a string, and an empty key means all keys. It
        /// returns the site row only, not the section row with the same key. The Id column is a
        /// string that parses to the row's Guid.
        /// </summary>
        [Fact]
        public void J32_AdminListsAndFindsTheSettingsOfASite()
        {
            var p = MakeSite("j32");
            Setting.SaveOrUpdateBySiteIdAndKey(p.Site.Id, k + "Logo", "logo.png");
            Setting.SaveBySectionIdAndKey(p.Contact.Id, k + "Logo", "form.png");

            Begin();
            var rows = Setting.SettingsListBySiteAndSettingsKey(p.Site.Id.ToString(), "").Cast<object>().ToList();
            Assert.Single(rows);
            Assert.Equal(k + "j32", Get(rows[0], "SiteName"));
            Assert.Equal(k + "Logo", Get(rows[0], "Key"));
            Setting found = Setting.SelSettingBySiteIdSettingsKey(p.Site.Id, k + "Logo");
            Assert.Equal(found.Id, new Guid((string)Get(rows[0], "Id")));
            Assert.Equal("logo.png", Setting.GetSettingById(found.Id).Value);
        }

        /// <summary>
        /// The names helper renders each k row as "Key@SiteName", or "Key@SectionName" when
        /// SiteName is null. For example, the contact's A row gives "A@Form j32a". An empty site or
        /// section id drops that filter, so both list methods with two empty filters return every
        /// site and section row.
        /// </summary>
        [Fact]
        public void J32_ListsFilterBySiteSectionKeyOrNothing()
        {
            var p = MakeSite("j32a");
            var q = MakeSite("j32b");
            Setting.SaveOrUpdateBySiteIdAndKey(p.Site.Id, k + "A", "1");
            Setting.SaveOrUpdateBySiteIdAndKey(p.Site.Id, k + "B", "1");
            Setting.SaveOrUpdateBySiteIdAndKey(q.Site.Id, k + "A", "1");
            Setting.SaveBySectionIdAndKey(p.Contact.Id, k + "A", "1");
            Setting.SaveBySectionIdAndKey(p.Contact.Id, k + "C", "1");

            Begin();
            Func<IEnumerable, string> names = list => string.Join(" ", list.Cast<object>().Where(r => ((string)Get(r, "Key")).StartsWith(k))
                .Select(r => ((string)Get(r, "Key")).Substring(k.Length) + "@" + (Get(r, "SiteName") ?? Get(r, "SectionName"))).OrderBy(s => s));
            string site = p.Site.Id.ToString(), section = p.Contact.Id.ToString(), P = k + "j32a", Q = k + "j32b";
            Assert.Equal("A@" + P + " B@" + P, names(Setting.SettingsListBySiteAndSettingsKey(site, "")));
            Assert.Equal("A@" + P, names(Setting.SettingsListBySiteAndSettingsKey(site, k + "A")));
            Assert.Equal("A@Form j32a A@" + P + " A@" + Q, names(Setting.SettingsListBySiteAndSettingsKey("", k + "A")));
            string all = "A@Form j32a A@" + P + " A@" + Q + " B@" + P + " C@Form j32a";
            Assert.Equal(all, names(Setting.SettingsListBySiteAndSettingsKey("", "")));
            // Filtering by section returns only that section's rows, with no site rows.
            Assert.Equal("A@Form j32a C@Form j32a", names(Setting.SettingsListBySectionAndSettingsKey(section, "")));
            Assert.Equal("C@Form j32a", names(Setting.SettingsListBySectionAndSettingsKey(section, k + "C")));
            Assert.Equal("A@Form j32a A@" + P + " A@" + Q, names(Setting.SettingsListBySectionAndSettingsKey("", k + "A")));
            Assert.Equal(all, names(Setting.SettingsListBySectionAndSettingsKey("", "")));

            // site rows only, not the rows of its sections
            Assert.Equal(new[] { k + "A", k + "B" }, Setting.GetSettingsBySiteId(p.Site.Id).Select(s => s.Key).OrderBy(s => s));
            Assert.Null(Setting.SelSettingBySiteIdSettingsKey(p.Site.Id, k + "C"));
            Assert.Equal(p.Contact.Id, Setting.SelSettingBySectionIdSettingsKey(p.Contact.Id, k + "C").SectionId);
            Assert.Null(Setting.SelSettingBySectionIdSettingsKey(p.Text.Id, k + "C"));
        }

        /// <summary>
        /// Similar values, and get-or-new lookups by site and by section.
        /// </summary>
        [Fact]
        public void J32_SimilarValuesAndGetOrNew()
        {
            var p = MakeSite("j32c");
            var q = MakeSite("j32d");
            Setting.SaveOrUpdateBySiteIdAndKey(p.Site.Id, k + "Mail", "office@p");
            Setting.SaveBySectionIdAndKey(p.Contact.Id, k + "Mail", "sales@p");
            Setting.SaveBySectionIdAndKey(p.Text.Id, k + "Mail", "office@p");
            Setting.SaveOrUpdateBySiteIdAndKey(q.Site.Id, k + "Mail", "office@q");

            Begin();
            // one item a distinct value of the site and its sections, labelled by where it is set
            var similar = Setting.GetSimilarSettingsBySiteIdAndSettingKey(p.Site.Id, k + "Mail");
            // office@p is set on both the site and the text section but appears once: one item per
            // distinct value.
            Assert.Equal(new[] { "office@p", "sales@p" }, similar.Select(i => i.Value).OrderBy(v => v));
            // A section item is labelled Page alias, Section title and Key. The site label below
            // uses "Site:" and a lower-case "key:".
            Assert.Equal("Page:contact-j32c,Section:Form j32c,Key:" + k + "Mail", similar.Single(i => i.Value == "sales@p").Text);
            Assert.Equal(new[] { "Site:" + k + "j32d,key:" + k + "Mail" }, Setting.GetSimilarSettingsBySiteIdAndSettingKey(q.Site.Id, k + "Mail").Select(i => i.Text));
            // The lookup by site, key and value also finds section rows of that site, and gives
            // null for a value held only by another site.
            Assert.Equal(p.Contact.Id, Setting.SelSettingBySiteIdSettingsKeySettingsValue(p.Site.Id, k + "Mail", "sales@p").SectionId);
            Assert.Null(Setting.SelSettingBySiteIdSettingsKeySettingsValue(p.Site.Id, k + "Mail", "office@q"));

            // When the row exists, get-or-new returns it with its stored Id and Value.
            Setting existing = Setting.GetSettingOrNewBySiteIdAndKey(p.Site.Id, k + "Mail");
            Assert.Equal("office@p", existing.Value);
            Assert.Equal(Setting.SelSettingBySiteIdSettingsKey(p.Site.Id, k + "Mail").Id, existing.Id);
            Assert.Equal("sales@p", Setting.GetSettingOrNewBySectionIdAndKey(p.Contact.Id, k + "Mail").Value);
            // When no row exists, it returns an unsaved Setting: Key is null, Id is a new
            // non-empty Guid, and GetSettingById finds nothing for that Id.
            Setting fresh = Setting.GetSettingOrNewBySiteIdAndKey(p.Site.Id, k + "None");
            Assert.Null(fresh.Key);
            Assert.NotEqual(Guid.Empty, fresh.Id);
            Assert.Null(Setting.GetSettingOrNewBySectionIdAndKey(p.Contact.Id, k + "None").Key);
            Assert.Null(Setting.GetSettingById(fresh.Id));

            // a value stored as null is labelled too
            Begin();
            // A null value is stored and still gets a site label.
            Setting.SaveOrUpdateBySiteIdAndKey(q.Site.Id, k + "Fax", null);
            Begin();
            Assert.Equal(new[] { "Site:" + k + "j32d,key:" + k + "Fax" }, Setting.GetSimilarSettingsBySiteIdAndSettingKey(q.Site.Id, k + "Fax").Select(i => i.Text));
        }

        /// <summary>
        /// Saves, updates and deletes a site setting through the admin methods. A save must also
        /// rewrite both cache files in AppFolder.
        /// </summary>
        [Fact]
        public void J33_AdminSavesUpdatesAndDeletesASetting()
        {
            var p = MakeSite("j33");
            string countFile = Path.Combine(AppFolder, "CountListings.cache"), rewriteFile = Path.Combine(AppFolder, "RewriteRules.cache");
            // Both files start as "before", so the newline check below can only pass if the save
            // rewrote them.
            File.WriteAllText(countFile, "before");
            File.WriteAllText(rewriteFile, "before");
            Setting.SaveOrUpdate(Guid.Empty, p.Site.Id.ToString(), "", k + "Title", "Homes");
            // After the save, each file holds just a newline.
            Assert.Equal(Environment.NewLine, File.ReadAllText(countFile));
            Assert.Equal(Environment.NewLine, File.ReadAllText(rewriteFile));

            Begin();
            Assert.Equal("Homes", Setting.SiteSettings(p.Site.Id, k + "Title"));
            Setting row = Setting.SelSettingBySiteIdSettingsKey(p.Site.Id, k + "Title");
            // Passing the existing row's Id updates it; the single row afterwards confirms no
            // second row was added.
            Setting.SaveOrUpdate(row.Id, p.Site.Id.ToString(), "", k + "Title", "Houses");

            Begin();
            Assert.Equal("Houses", Setting.SiteSettings(p.Site.Id, k + "Title"));
            Assert.Single(Setting.GetSettingsBySiteId(p.Site.Id));
            Setting.DelSetting(row.Id);

            Begin();
            // After the delete, both the site lookup and the lookup by id return null.
            Assert.Null(Setting.SiteSettings(p.Site.Id, k + "Title"));
            Assert.Null(Setting.GetSettingById(row.Id));
        }

        /// <summary>
        /// A site write, a section write, a delete by site and key, a delete of a section's rows
        /// and a direct Save are each followed by a read of ten values.
        /// </summary>
        [Fact]
        public void J33_EveryWriteIsReadBackAtOnceByEveryReader()
        {
            var p = MakeSite("j33a");
            Setting.SaveOrUpdateBySiteIdAndKey(p.Site.Id, k + "Site", "1");
            Setting.SaveBySectionIdAndKey(p.Contact.Id, k + "Sec", "1");
            Setting.SaveOrUpdateBySiteIdAndKey(p.Site.Id, k + "Gone", "here");
            Setting.SaveBySectionIdAndKey(p.Text.Id, k + "Text", "1");

            // the dependency file drops every entry a moment after a write: wait, so the first read's entries stay
            Thread.Sleep(1500);
            Begin();
            // the lists of SettingModel first: they were the ones left in the cache after a write
            Func<string> read = () => string.Join(",", Setting.GetSiteSettings(p.Site.Id).Key(k + "Site"), Setting.GetSectionSettings(p.Contact.Id).Key(k + "Sec"),
                Section.GetSectionById(p.Contact.Id).SectionSettings.Key(k + "Sec"), Setting.SiteSettings(p.Site.Id, k + "Gone"),
                Setting.GetSectionSettings(p.Text.Id).Key(k + "Text"), Setting.GetSectionSettings(p.Contact.Id).Key(k + "New"),
                Section.GetSectionById(p.Contact.Id).SectionSettings.Key(k + "New"), Setting.SectionSettings(p.Contact.Id).Key(k + "New"),
                Setting.SiteSettings(p.Site.Id, k + "Site"), Setting.SectionSettings(p.Contact.Id).Key(k + "Sec"));
            // The values are comma-joined, and a missing key joins as empty. Here: Site, contact
            // Sec, merged Sec, Gone, Text, three "New" lookups (not yet written), Site again,
            // contact's own Sec.
            Assert.Equal("1,1,1,here,1,,,,1,1", read());
            Setting.SaveOrUpdateBySiteIdAndKey(p.Site.Id, k + "Site", "2");
            // Only positions 1 and 9 read the site's Site key, so only they become 2.
            Assert.Equal("2,1,1,here,1,,,,2,1", read());
            Setting.SaveBySectionIdAndKey(p.Contact.Id, k + "Sec", "2");
            // The contact's Sec changes in all three section readers: positions 2, 3 and 10.
            Assert.Equal("2,2,2,here,1,,,,2,2", read());
            Setting.DelSettingBySiteIdAndKey(p.Site.Id, k + "Gone");
            Begin();
            Assert.Equal("2,2,2,,1,,,,2,2", read());
            Setting.DelSectionSettings(p.Text.Id);
            Begin();
            Assert.Equal("2,2,2,,,,,,2,2", read());
            // A Setting built with only SectionId, Key and Value is saved directly; all three
            // "New" lookups must then return "new".
            new Setting { SectionId = p.Contact.Id, Key = k + "New", Value = "new" }.Save(true);
            Begin();
            Assert.Equal("2,2,2,,,new,new,new,2,2", read());
        }

        /// <summary>
        /// The stored rows must match what the save calls were given, and repeated saves by site or
        /// section key must update the row.
        /// </summary>
        [Fact]
        public void J33_WritesStoreWhatTheyAreGiven()
        {
            var p = MakeSite("j33b");
            // ids that are empty or not numbers are stored as none; an empty value as NULL
            Setting.SaveOrUpdate(Guid.Empty, "none", "", k + "Global", "");
            // Both ids are given, so the row carries SiteId and SectionId and shows in the site
            // list and in the contact's list.
            Setting.SaveOrUpdate(Guid.Empty, p.Site.Id.ToString(), p.Contact.Id.ToString(), k + "Both", "b");
            Setting.SaveOrUpdateBySiteIdAndKey(p.Site.Id, k + "Site", "1");
            // The second save by site and key replaces the value, which is why the list shows
            // Site=2 and not two rows.
            Setting.SaveOrUpdateBySiteIdAndKey(p.Site.Id, k + "Site", "2");
            Setting.SaveBySectionIdAndKey(p.Contact.Id, k + "Sec", "1");
            Setting.SaveBySectionIdAndKey(p.Contact.Id, k + "Sec", "2");
            Setting.SaveBySectionIdAndKey(p.Text.Id, k + "Sec", "text");

            Begin();
            Setting global = Setting.ApplicationSettingsNoCache().Single(s => s.Key == k + "Global");
            Assert.Null(global.Value);
            Setting both = Setting.SelSettingBySectionIdSettingsKey(p.Contact.Id, k + "Both");
            Assert.Equal(p.Site.Id, both.SiteId);
            Assert.Equal("Both=b Site=2", Mine(Setting.GetSettingsBySiteId(p.Site.Id)));
            Assert.Equal("Both=b Sec=2", Mine(Setting.SectionSettingsNoCache(p.Contact.Id)));

            // an update by id keeps the row and writes the change to the action log
            Setting.SaveOrUpdate(global.Id, "", "", k + "Global", "set");
            Begin();
            Assert.Equal("set", Setting.GetSettingById(global.Id).Value);
            Assert.Single(Setting.ApplicationSettings(), s => s.Key == k + "Global");
            // The action log records the change with ObjectId as the row's Guid string and Field
            // "Value".
            Assert.Contains(new LogDataContext().ActionLogs.Where(l => l.ObjectId == global.Id.ToString() && l.Field == "Value").ToList(), l => l.NewValue == "set");

            // a setting saved with its site: the site, its template and pages are saved with it
            var setting = new Setting { Key = k + "WithSite", Value = "w" };
            setting.Site = Site.GetSiteByIdNoCache(p.Site.Id);
            setting.Save(true);
            Begin();
            Assert.Equal("w", Setting.SiteSettings(p.Site.Id, k + "WithSite"));

            // deletes of what is not there change nothing; a section's delete takes only its own rows
            Setting.DelSettingBySiteIdAndKey(p.Site.Id, k + "Absent");
            Setting.DelSetting(Guid.NewGuid());
            Setting.DelSectionSettings(p.Contact.Id);
            Begin();
            Assert.Equal("Site=2 WithSite=w", Mine(Setting.GetSettingsBySiteId(p.Site.Id)));
            Assert.Equal("", Mine(Setting.SectionSettings(p.Contact.Id)));
            Assert.Equal("Sec=text", Mine(Setting.SectionSettings(p.Text.Id)));
        }

        /// <summary>
        /// The rows must be read in this order: first a site row with Pagina "" holding the site's
        /// To, Cc and Bcc rows, then one row per ContactBase section with Pagina, Sectiune and
        /// IdSectiune. Each section row holds its own To and Bcc next to the site's as dTo and
        /// dBcc. A key with no row gives null, as Cc does here.
        /// </summary>
        [Fact]
        public void J34_ContactFormsListTheirRecipientsNextToTheSiteDefaults()
        {
            var p = MakeSite("j34");
            Setting.SaveOrUpdateBySiteIdAndKey(p.Site.Id, k + "To", "office@j34");
            Setting.SaveOrUpdateBySiteIdAndKey(p.Site.Id, k + "Bcc", "audit@j34");
            Setting.SaveBySectionIdAndKey(p.Contact.Id, k + "To", "sales@j34");
            Setting.SaveBySectionIdAndKey(p.Text.Id, k + "To", "not a form");

            Begin();
            var rows = Setting.GetSiteEmails(p.Site.Id, k + "To", k + "Cc", k + "Bcc").Cast<object>().ToList();
            // The text section also has a To row, but it is not listed, so there are two rows, not
            // three.
            Assert.Equal(2, rows.Count);
            Assert.Equal("", Get(rows[0], "Pagina"));
            Assert.Equal("office@j34", Recipient(rows[0], "To"));
            Assert.Null(Recipient(rows[0], "Cc"));
            Assert.Equal("audit@j34", Recipient(rows[0], "Bcc"));
            Assert.Equal("Contact j34", Get(rows[1], "Pagina"));
            Assert.Equal("Form j34", Get(rows[1], "Sectiune"));
            Assert.Equal(p.Contact.Id.ToString(), Get(rows[1], "IdSectiune"));
            Assert.Equal("sales@j34", Recipient(rows[1], "To"));
            Assert.Null(Recipient(rows[1], "Bcc"));
            Assert.Equal("office@j34", Recipient(rows[1], "dTo"));
            Assert.Equal("audit@j34", Recipient(rows[1], "dBcc"));
        }

        /// <summary>
        /// Rows and values of another site must not appear. Two site rows with the same key make
        /// GetSiteEmails throw.
        /// </summary>
        [Fact]
        public void J34_OnlyThisSitesFormsAndADoubledKeyThrows()
        {
            var p = MakeSite("j34a");
            var q = MakeSite("j34b");
            Setting.SaveBySectionIdAndKey(q.Contact.Id, k + "To", "sales@q");
            Setting.SaveOrUpdateBySiteIdAndKey(q.Site.Id, k + "To", "office@q");

            Begin();
            var rows = Setting.GetSiteEmails(p.Site.Id, k + "To", k + "Cc", k + "Bcc").Cast<object>().ToList();
            // The site row's IdSectiune is "", followed by p's contact section only.
            Assert.Equal(new object[] { "", p.Contact.Id.ToString() }, rows.Select(r => Get(r, "IdSectiune")));
            // q's To rows, at site and section level, reach neither To nor dTo of p's rows.
            Assert.All(rows, r => Assert.Null(Recipient(r, "To")));
            Assert.All(rows, r => Assert.Null(Recipient(r, "dTo")));

            // Each call with Guid.Empty stores a row, so the site ends up with two rows for
            // k+"To".
            Setting.SaveOrUpdate(Guid.Empty, p.Site.Id.ToString(), "", k + "To", "a@p");
            Setting.SaveOrUpdate(Guid.Empty, p.Site.Id.ToString(), "", k + "To", "b@p");
            Begin();
            Assert.Throws<InvalidOperationException>(() => Setting.GetSiteEmails(p.Site.Id, k + "To", k + "Cc", k + "Bcc"));
        }
    }
}
