/*
 * Supplies the CMS factory with the data context held by the generic session manager, fetched
 * again on each access and also exposed internally.
 */
using ralmeVio.CMS.Data.DataContext;
using ralmeVio.DataCore;

namespace ralmeVio.CMS.Data
{
    public class Factory : Factory<DataCMSDataContext>
    {
        protected override DataCMSDataContext DataContext
        {
            get
            {
                return SessionManager<DataCMSDataContext>.Instance.GetContext();
            }
        }
        internal DataCMSDataContext FactoryContext { get { return this.DataContext; } }

    }
}
