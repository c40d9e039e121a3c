/*
 * Fixes the generic session manager to the CMS data context, adding nothing.
 */
using ralmeVio.DataCore;
using ralmeVio.CMS.Data.DataContext;

namespace ralmeVio.CMS.Data
{
    public sealed class SessionManager : ralmeVio.DataCore.SessionManager<DataCMSDataContext>
    {
    }
}
