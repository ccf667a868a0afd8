/*
 * Applies one filter entry to a query. Registered custom filters get the first chance, and the
 * entry's own operator handling is the fallback. An entry with a null value leaves the query
 * unchanged.
 */
using Moonlit.DependencyInjection;

namespace Sysato.GraphQLServer.GqlDynamicFetch
{
    public class GqlDynamicFetchFilter<T> : IScopedDependency
    {
        private readonly IEnumerable<IGqlDynamicFetchFilter<T>> _filters;

        public GqlDynamicFetchFilter(IEnumerable<IGqlDynamicFetchFilter<T>> filters)
        {
            _filters = filters;
        }

        public async Task<IQueryable<T>> Filter(IQueryable<T> queryable, GqlDynamicFetchFilterEntry fetchFilterEntry)
        {
            if (fetchFilterEntry.Value == null)
            {
                return queryable;
            }

            var list = _filters.ToList();
            if (!list.Any())
            {
                return await fetchFilterEntry.Filter(queryable);
            }

            // Custom filters are tried in registration order. The first non-null result wins and
            // the rest are skipped.
            foreach (var filter in list)
            {
                var result = await filter.DoFilter(queryable, fetchFilterEntry);
                if (result != null)
                {
                    return result;
                }
            }

            return await fetchFilterEntry.Filter(queryable);
        }
    }
}
