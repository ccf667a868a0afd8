/*
 * Custom filter hook for one entry; returning null hands the entry on to the next handler.
 */
namespace Sysato.GraphQLServer.GqlDynamicFetch
{
    public interface IGqlDynamicFetchFilter<T>
    {
        Task<IQueryable<T>> DoFilter(IQueryable<T> queryable, GqlDynamicFetchFilterEntry filterEntry);
    }
}
