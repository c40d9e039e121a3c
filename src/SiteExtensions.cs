/*
 * Provides lookup helpers over settings and property websites, and query builders that narrow and
 * order site queries from criteria lists. Each Key overload scans in list order and returns the
 * first matching value, or null when nothing matches. AddSiteClause and AddSiteOrder only compose
 * the IQueryable; nothing runs until the caller enumerates it.
 */
using System.Data.Linq;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using ralmeVio.CMS.Data.Entities;
using ralmeVio.DataCore;
using ralmeVio.DataCore.Repository;
using System.Web;

namespace ralmeVio.CMS
{
    public static class SiteExtensions
    {
        public static string Key(this EntitySet<Setting> obj, string searchedKey)
        {
            foreach (Setting item in obj)
            {
                // string.Equals here is ordinal and case-sensitive, so "Theme" does not match
                // "theme".
                if (item.Key.Equals(searchedKey)) return item.Value;
                
            }
            return null;
        }
        public static string Key(this List<Setting> obj, string searchedKey)
        {
            foreach (Setting item in obj)
            {
                if (item.Key.Equals(searchedKey)) return item.Value;
                
            }
            return null;
        }
        public static string Key(this List<SettingModel> obj, string searchedKey)
        {
            foreach (SettingModel item in obj)
            {
                if (item.Key.Equals(searchedKey)) return item.Value;

            }
            return null;
        }
        public static string GetURL(this List<PropertyWebsite> obj, object searchedKey)
        {
            int key = 0;
            // A non-numeric key leaves key at 0: "abc" searches for listing 0, while "42" searches
            // for 42.
            int.TryParse(searchedKey.ToString(), out key);
            foreach (PropertyWebsite item in obj)
            {
                if (item.ListingId.Equals(key)) return item.Url;

            }
            return null;
        }
        public static string Key(this List<AdminSetting>  obj, string searchedKey) 
        {
            foreach (AdminSetting item in obj)
            {
                if (item.Key.Equals(searchedKey)) return item.Value;
                
            }
            return null;
        }
        public static string Key(this List<UserSetting>  obj, string searchedKey) 
        {
            foreach (UserSetting item in obj)
            {
                if (item.SettingsKey.Equals(searchedKey)) return item.SettingsValue;

            }
            return null;
        }
        public static IQueryable<T> AddSiteClause<T>(this IQueryable<T> queryable, List<Criteria> searchCriteria) where T : Data.Entities.Site
        {
            var result = queryable;
            // A null list returns the query untouched. Each criterion adds its own Where, so
            // several criteria combine as AND, and criteria with any other key are ignored.
            if (searchCriteria != null)
            {
                foreach (var criteria in searchCriteria)
                {
                    // hasMatched is reset for each criterion, so it only stops one criterion from
                    // taking both branches.
                    bool hasMatched = false;
                    if (criteria.ObjectKey.QSValue.Equals("Description") && !hasMatched)
                    {
                        // Matches when the site description contains the value, or when any page
                        // has a section whose SectionChange description contains it; sections
                        // without a SectionChange are skipped.
                        result = result.Where(l => l.Description.Contains(criteria.Value.ToString())
                            || (l.Pages.Count() > 0 && l.Pages.Where(p => (p.Sections.Count() > 0
                                && p.Sections.Where(s=> s.SectionChange != null && s.SectionChange.Description.Contains(criteria.Value.ToString())).Count() > 0)
                                ).Count() > 0));
                        hasMatched = true;
                    }
                    if (criteria.ObjectKey.QSValue.Equals("Alias") && !hasMatched)
                    {
                        // Matches when any of the site's alias URLs contains the value as a
                        // substring.
                        result = result.Where(l => l.SiteAlias.Where(s => s.Url.Contains(criteria.Value.ToString())).Count() > 0);
                        hasMatched = true;
                    }
                }
            }

            return result;

        }
        public static IQueryable<T> AddSiteOrder<T>(this IQueryable<T> queryable, List<OrderByStruct> orderBy) where T : Data.Entities.Site
        {
            var result = queryable;
            // Orders are applied one after another in list order through AddOrder; a null list
            // leaves the query unchanged.
            if (orderBy != null)
            {
                foreach (var order in orderBy)
                {
                    result = result.AddOrder<T>(order);
                }
            }

            return result;

        }


    }
}
