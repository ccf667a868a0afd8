/*
 * Holds one page of items with its page number, page size and total matching count. It also
 * carries a free-form extension map that GraphQL exposes as Any.
 */
using HotChocolate;
using HotChocolate.Types;

namespace Sysato.GraphQLServer
{
    public class PageResult<T>
    {
        public PageResult(List<T> items, int pageNum, int pageSize, long totalCount)
        {
            Items = items;
            PageNum = pageNum;
            PageSize = pageSize;
            TotalCount = totalCount;
        }

        [GraphQLType(typeof(AnyType))]
        public Dictionary<string, object> Exts { get; set; } = new Dictionary<string, object>();
        /// <summary>
        /// Sets or replaces the value for key and returns this page, so calls can be chained.
        /// </summary>
        public PageResult<T> AddExt(string key, object value)
        {
            Exts[key] = value;
            return this;
        }

        public List<T> Items { get; set; }

        public int PageNum { get; set; }

        public int PageSize { get; set; }

        public long TotalCount { get; set; }
    }
}
