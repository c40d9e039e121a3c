using System;
using System.Collections.Generic;
using System.Linq;

namespace ralmeVio.CMS.Data.Entities
{
    public class MasterPageAdmin
    {
        public static List<string> ListDistinctPlaceholders()
        {
            Factory f = new Factory();
            // Names are trimmed before Distinct, so entries that differ only by surrounding spaces
            // collapse into one.
            return f.FactoryContext.PlaceHoldersMasterPageAdmins.Select(p => p.Placeholder.Trim()).Distinct().ToList();
        }

        public static List<PlaceHoldersMasterPageAdmin> ListByPlaceholder(string placeh)
        {
            Factory f = new Factory();
            // Returned in ascending Weight, the order in which the placeholder's entries are meant
            // to be used. Stored names are trimmed, as ListDistinctPlaceholders lists them.
            return f.FactoryContext.PlaceHoldersMasterPageAdmins.Where(p => p.Placeholder.Trim().Equals(placeh)).OrderBy(o => o.Weight).ToList();
        }

        public static List<SettingsMasterPageAdmin> GetSettingsByPlaceholderId(Guid id)
        {
            Factory f = new Factory();
            return f.FactoryContext.SettingsMasterPageAdmins.Where(s => s.PlaceholderId.Equals(id)).ToList();
        }
    }
}
