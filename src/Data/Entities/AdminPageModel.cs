/*
 * Holds page data for the administration side. AdminPageModel carries a page's ids, alias, texts,
 * position and version, and calls AdminTemplate.Get with the current TemplateId on every read of
 * PageTemplate.
 */
namespace ralmeVio.CMS.Data.Entities
{
    public class AdminPageSiteHash
    {
        public string Alias { get; set; }
        public int PageId { get; set; }
    }

    public class AdminPageModel
    {
        public int PageId { get; set; }
        public int? ParentPageId { get; set; }
        public string PageAlias { get; set; }
        public int TemplateId { get; set; }
        public int? SiteId { get; set; }
        public string Title { get; set; }
        public string ShortDescription { get; set; }
        public int Position { get; set; }
        public PageVersion PageVersion { get; set; }

        public AdminTemplate PageTemplate
        {
            get { return AdminTemplate.Get(TemplateId); }
        }
    }
}
