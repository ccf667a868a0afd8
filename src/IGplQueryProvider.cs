/*
 * Supplies the base queryable for an entity type, plus a loader variant that takes a function from
 * queryable to list.
 */
using HotChocolate.Execution;

namespace Sysato.GraphQLServer
{
    public interface IGplQueryProvider
    {
        Task<IQueryable<TEntity>> GetQuery<TEntity>() where TEntity : class;

        Task<IList<TEntity>> GetLoaderQuery<TEntity>(Func<IQueryable<TEntity>, IList<TEntity>> fn) where TEntity : class;
    }
}
