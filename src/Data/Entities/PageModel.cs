/*
 * Serializable models that describe a page for rendering. A PageModel holds its SectionModels, and
 * each section carries its HTML, key/value settings, placeholder id and module path. A section
 * picks its list templates with a section-first fallback.
 */
using System;
using System.Collections.Generic;

namespace ralmeVio.CMS.Data.Entities
{
    [Serializable]
    public class PageModel
    {
        public string Title { get; set; }
        public int Id { get; set; }
        public PageType PageType { get; set; }

        public List<SectionModel> Sections { get; set; }
        public string Theme { get; set; }

        public string MasterPageFile { get; set; }

        public string PageAlias { get; set; }
    }

    [Serializable]
    public class SectionModel
    {
        public int Id { get; set; }
        public bool? ShowTitle { get; set; }
        public string Title { get; set; }
        public StaticHtmlModel SectionHtml { get; set; }
        public int PageId { get; set; }
        public List<SettingModel> SectionSettings { get; set; }
        public string ContentPlaceHolderId { get; set; }
        
        public string ModulePath { get; set; }

        public int Position { get; set; }

        /// <summary>
        /// Uses the section's own templates from SectionTemplate.List(Id). Only when that list is
        /// empty does it fall back to the application-wide list for the given template type, site
        /// and site version.
        /// </summary>
        public List<ListTemplate> ListTemplates(ListTemplateType templateType, int currentSiteId, SiteVersion siteVersion)
        {
            List<ListTemplate> templates = SectionTemplate.List(Id);

            if (templates.Count == 0)
                return ApplicationListTemplate.List(templateType, currentSiteId, siteVersion);
            else return templates;
        }
    }

    [Serializable]
    public class StaticHtmlModel
    {
        public string Name { get; set; }
        public string Content { get; set; }
    }

    [Serializable]
    public class SettingModel
    {
        public string Key { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// Shallow copy. Key and Value are strings, so reassigning either on the clone leaves the
        /// original unchanged.
        /// </summary>
        public SettingModel Clone()
        {
            return (SettingModel)this.MemberwiseClone();
        }
    }
}
