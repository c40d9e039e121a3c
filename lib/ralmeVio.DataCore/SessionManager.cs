using System.Runtime.Remoting.Messaging;
using System.Web;

namespace ralmeVio.DataCore
{
    /// <summary>
    /// Holds one data context of type TContext per web request, or per logical call when there is
    /// no request. The context is made with its parameterless constructor, so it reads its own
    /// connection setting.
    /// </summary>
    public class SessionManager<TContext> where TContext : System.Data.Linq.DataContext, new()
    {
        private static readonly SessionManager<TContext> instance = new SessionManager<TContext>();
        private static readonly string slot = "ralmeVio.DataCore.SessionManager:" + typeof(TContext).FullName;

        public static SessionManager<TContext> Instance
        {
            get { return instance; }
        }

        public TContext GetContext()
        {
            HttpContext http = HttpContext.Current;
            TContext context = http != null ? http.Items[slot] as TContext : CallContext.LogicalGetData(slot) as TContext;
            if (context == null)
            {
                context = new TContext();
                if (http != null) http.Items[slot] = context;
                else CallContext.LogicalSetData(slot, context);
            }
            return context;
        }
    }
}
