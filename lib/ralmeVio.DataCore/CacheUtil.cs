using System;
using System.Web;
using System.Web.Caching;

namespace ralmeVio.DataCore
{
    /// <summary>
    /// Keeps values in the HttpRuntime cache, each tied by a CacheDependency to the file named in
    /// the constructor: a change to that file drops every entry stored through it.
    /// </summary>
    public class CacheUtil<TContext>
    {
        private readonly string fileName;

        public CacheUtil(string fileName)
        {
            this.fileName = fileName;
        }

        /// <summary>The cached value under name, or, on a miss, the value load gives, which is then
        /// cached (null is returned and not cached).</summary>
        public T GetFromCache<T>(string name, Func<T> load)
        {
            object cached = HttpRuntime.Cache[name];
            if (cached != null)
                return (T)cached;
            T value = load();
            if (value != null)
                HttpRuntime.Cache.Insert(name, value, new CacheDependency(this.fileName));
            return value;
        }

        public virtual void RemoveFromCache(string name)
        {
            HttpRuntime.Cache.Remove(name);
        }
    }
}
