using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using System.Linq.Expressions;

namespace ralmeVio.DataCore
{
    /// <summary>
    /// Data access helpers over the one context that SessionManager holds for the current request
    /// (or logical call). Every static helper and FactoryContext work on that same context, so rows
    /// queued through either are written by the next SubmitChanges.
    /// </summary>
    public class Factory<TContext> where TContext : System.Data.Linq.DataContext, new()
    {
        protected virtual TContext DataContext
        {
            get { return SessionManager<TContext>.Instance.GetContext(); }
        }

        public TContext FactoryContext
        {
            get { return this.DataContext; }
        }

        private static TContext Context
        {
            get { return SessionManager<TContext>.Instance.GetContext(); }
        }

        public static void SubmitChanges()
        {
            Context.SubmitChanges();
        }

        public static void Insert<T>(T entity) where T : class
        {
            Context.GetTable<T>().InsertOnSubmit(entity);
        }

        public static void Remove<T>(T entity) where T : class
        {
            Context.GetTable<T>().DeleteOnSubmit(entity);
        }

        /// <summary>The row whose primary key is key, or null when there is none.</summary>
        public static T GetEntity<T, K>(K key) where T : class, IIdentifier<K>, new()
        {
            var table = Context.GetTable<T>();
            var member = Context.Mapping.GetMetaType(typeof(T)).IdentityMembers.Single().Member;
            var row = Expression.Parameter(typeof(T), "row");
            var match = Expression.Lambda<Func<T, bool>>(
                Expression.Equal(Expression.MakeMemberAccess(row, member), Expression.Constant(key, typeof(K))), row);
            return table.Where(match).SingleOrDefault();
        }

        /// <summary>The row with this key, or a new entity that the next SubmitChanges inserts.</summary>
        public static T GetEntityOrNew<T, K>(K key) where T : class, IIdentifier<K>, new()
        {
            return GetEntity<T, K>(key) ?? GetNewEntity<T, K>();
        }

        /// <summary>The row with this key, or a new entity that is not queued for insert.</summary>
        public static T GetEntityOrNewNotForPersistence<T, K>(K key) where T : class, IIdentifier<K>, new()
        {
            return GetEntity<T, K>(key) ?? new T();
        }

        /// <summary>A new entity, queued for insert by the next SubmitChanges.</summary>
        public static T GetNewEntity<T, K>() where T : class, IIdentifier<K>, new()
        {
            T entity = new T();
            Insert(entity);
            return entity;
        }

        /// <summary>The table as a query, filtered by the predicate when one is given.</summary>
        public static IQueryable<T> GetEntities<T>(Expression<Func<T, bool>> predicate = null) where T : class
        {
            IQueryable<T> query = Context.GetTable<T>();
            return predicate == null ? query : query.Where(predicate);
        }

        /// <summary>The first row whose named property equals value, or null.</summary>
        public static T GetByProperty<T>(string propertyName, object value) where T : class
        {
            return GetEntities<T>().AddClause(new List<Criteria> { new Criteria { Key = propertyName, Operand = Operand.Equal, Value = value } }).FirstOrDefault();
        }

        public static List<T> List<T>() where T : class
        {
            return List<T>(null);
        }

        /// <summary>The rows that meet every criterion; null criteria select every row.</summary>
        public static List<T> List<T>(List<Criteria> criteria) where T : class
        {
            return GetEntities<T>().AddClause(criteria).ToList();
        }

        /// <summary>The rows that meet every criterion, in the given order, as a data source whose
        /// DataSource is a List of T.</summary>
        public static CustomDataSource List<T>(List<Criteria> criteria, List<OrderByStruct> orderBy) where T : class
        {
            List<T> rows = GetEntities<T>().AddClause(criteria).AddOrder(orderBy).ToList();
            return new CustomDataSource(rows, rows.Count);
        }
    }
}
