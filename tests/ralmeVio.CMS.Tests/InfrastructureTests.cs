/*
 * Checks the data layer's basics: a row saved in one request reads back as a new object in the
 * next, and one request shares one data context. It also covers how CacheUtil keeps a value until
 * it is removed and records each removal in a per-site Site_N.cache file, plus the In, NotIn and
 * Copy helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using ralmeVio.CMS.Data;
using ralmeVio.CMS.Data.Entities;
using Xunit;

namespace ralmeVio.CMS.Tests
{
    /// <summary>J01 open the database, J02 the per-site cache, J04 small helpers.</summary>
    public class InfrastructureTests : WebRequest
    {
        [Fact]
        public void J01_ARowSavedInOneRequestReadsBackInTheNext()
        {
            var bug = new Bug { ShortTitle = "Menu overlaps logo", Description = "On small screens", ObservedBy = "ana", ObservedDate = new DateTime(2026, 3, 1, 14, 30, 0) };
            bug.Save();
            Assert.NotEqual(0, bug.Id);

            Begin();
            Bug read = Bug.Get(bug.Id);
            // Read in a new request, so the row comes back as a different object.
            Assert.NotSame(bug, read);
            Assert.Equal("Menu overlaps logo", read.ShortTitle);
            Assert.Equal(new DateTime(2026, 3, 1, 14, 30, 0), read.ObservedDate);
            Assert.False(read.Fixed);
            // A missing id gives null.
            Assert.Null(Bug.Get(bug.Id + 1000));
        }

        [Fact]
        public void J01_OneRequestSharesOneContextAndTheNextGetsItsOwn()
        {
            var first = new Factory().FactoryContext;
            Assert.Same(first, new Factory().FactoryContext);
            // The factory and SessionManager both give the request's single context.
            Assert.Same(first, SessionManager.Instance.GetContext());
            Begin();
            Assert.NotSame(first, new Factory().FactoryContext);
        }

        [Fact]
        public void J02_CacheServesTheStoredValueUntilRemoved()
        {
            string key = "test-key-" + Guid.NewGuid();
            int loads = 0;
            var cache = new CacheUtil();
            Assert.Equal("one", cache.GetFromCache(key, () => { loads++; return "one"; }));
            // A second CacheUtil sees the entry the first one stored, so the loader runs only
            // once.
            Assert.Equal("one", new CacheUtil().GetFromCache(key, () => { loads++; return "two"; }));
            Assert.Equal(1, loads);

            string file = Path.Combine(AppFolder, "Site_0.cache");
            long before = new FileInfo(file).Length;
            // Removing appends a "Cache Cleared:" line to the site's file, which makes the file
            // longer.
            cache.RemoveFromCache(key);
            Assert.Contains("Cache Cleared:", File.ReadAllText(file));
            Assert.True(new FileInfo(file).Length > before);
            Assert.Equal("three", cache.GetFromCache(key, () => "three"));
        }

        [Fact]
        public void J02_EntriesOfASiteDropWhenItsFileChangesAndOtherSitesKeepTheirs()
        {
            string key = "site-key-" + Guid.NewGuid();
            // SiteId is static and picks which Site_N.cache file a cache works against.
            CacheUtil.SiteId = 7;
            new CacheUtil().GetFromCache(key + "7", () => "seven");
            CacheUtil.SiteId = 8;
            new CacheUtil().GetFromCache(key + "8", () => "eight");
            // A removal under site 8 changes Site_8.cache, which drops site 8's entries while site
            // 7 keeps its own.
            new CacheUtil().RemoveFromCache("unrelated");
            Assert.True(WaitUntil(() => new CacheUtil().GetFromCache(key + "8", () => "eight again") == "eight again"));
            CacheUtil.SiteId = 7;
            Assert.Equal("seven", new CacheUtil().GetFromCache(key + "7", () => "seven again"));
            Assert.True(File.Exists(Path.Combine(AppFolder, "Site_8.cache")));
            // Reset because the static SiteId is shared with other tests.
            CacheUtil.SiteId = 0;
        }

        [Fact]
        public void J02_OutsideARequestTheLocalFolderSettingNamesTheFile()
        {
            HttpContext.Current = null;
            CacheUtil.SiteId = 9;
            new CacheUtil().RemoveFromCache("anything");
            CacheUtil.SiteId = 0;
            // Outside a request, the file is found through the local folder setting, here combined
            // with a relative prefix.
            Assert.Contains("Cache Cleared:", File.ReadAllText(Path.Combine(AppFolder, ".\\Site_9.cache")));
        }

        [Fact]
        public void J04_InNotInAndCopy()
        {
            Assert.True(3.In(1, 2, 3));
            Assert.False(PageType.Home.In(PageType.SEOPage));
            Assert.True(4.NotIn(1, 2, 3));

            var settings = new List<Setting> { new Setting { Key = "Color", Value = "red" } };
            // Copy gives a new list of copied items, so editing the copy leaves the original's
            // values alone.
            var copy = settings.Copy();
            copy[0].Value = "blue";
            Assert.Equal("red", settings[0].Value);
            Assert.NotSame(settings, copy);
        }
    }
}
