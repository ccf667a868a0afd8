/*
 * Carries one paged fetch request: filter entries applied in order, a page number where page 1 is
 * the first page, a page size, and an optional sort string.
 */
using Microsoft.Extensions.Configuration;
namespace Sysato.GraphQLServer.GqlDynamicFetch
{
    public class GqlDynamicFetchInput
    {
        /// <summary>
        /// 搜索的条件
        /// </summary>
        public List<GqlDynamicFetchFilterEntry> Filters { get; set; }

        /// <summary>
        /// 第几页
        /// </summary>
        public int PageNum { get; set; }


        /// <summary>
        /// 每页的条数
        /// </summary>
        public int PageSize { get; set; }

        public string Sort { get; set; }
    }
}
