/*
 * Runs a paged, filtered and sorted fetch of one entity set for the GraphQL query root, plus a
 * lookup by id. QueryEntity gets the base queryable from the provider and narrows it with each
 * filter entry in list order. It then counts the result, applies an optional sort and slices out
 * one page.
 */
using Sysato.GraphQLServer.GqlDynamicFetch;
using Microsoft.Extensions.Logging;
using Moonlit.Data;
using System.Linq.Dynamic.Core;
using System.Text.RegularExpressions;

namespace Sysato.GraphQLServer
{
    public static class AppQueryExtensions
    {
        public static async Task<PageResult<TEntity>> QueryEntity<TEntity>(this AppQuery appQuery, GqlDynamicFetchInput input, IGplQueryProvider query
            , GqlDynamicFetchFilter<TEntity> filter) where TEntity : class
        {
            try
            {
                var queryable = await query.GetQuery<TEntity>();
                foreach (var item in input.Filters)
                {
                    queryable = await filter.Filter(queryable, item);
                }

                // The total is counted after filtering but before paging, so TotalCount covers
                // every matching row and not just the current page.
                var count = queryable.LongCount();
                if (!string.IsNullOrWhiteSpace(input.Sort))
                {
                    // Characters other than letters, digits, underscore, dot, comma and space are
                    // stripped, so a sort such as "Name desc, Id" passes through unchanged.
                    queryable = queryable.OrderBy(Regex.Replace(input.Sort, "[^a-zA-Z0-9_\\., ]", "")).OfType<TEntity>();
                }

                // PageNum 3 with PageSize 10 skips 20 rows and takes 10, so page 1 starts at the
                // first row.
                return new PageResult<TEntity>(queryable.Skip((input.PageNum * input.PageSize) - input.PageSize).Take(input.PageSize).ToList(), input.PageNum, input.PageSize, count);
            }
            catch (Exception e)
            {
                appQuery.Logger.LogError(e, "QueryEntity失败");
                throw;
            }
        }

        public static async Task<TEntity?> QueryEntityById<TEntity>(this AppQuery appQuery, long id, IGplQueryProvider query) where TEntity : class
        {
            var queryable = await query.GetQuery<TEntity>();
            return queryable.ById(id);
        }
    }
}
