/*
 * Checks the GraphQL server and the dynamic-fetch pipeline against a five-item in-memory list.
 * Post builds and starts a whole web app on a free port for each call and posts one query. Most
 * other tests call AppQuery.QueryEntity directly, with a GqlDynamicFetchFilter<Item> resolved from
 * a service collection where EmptyFilter is registered as the caller's own filter. Entry builds
 * filter entries whose Name equals Field, and ListLogger records the exception of each log call so
 * tests can check what AppQuery logged.
 */
using System.Net.Http.Json;
using HotChocolate;
using HotChocolate.Types;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Moonlit;
using Sysato.GraphQLServer.Extensions;
using Sysato.GraphQLServer.GqlDynamicFetch;
using Sysato.GraphQLServer.ServiceCollection;
using Xunit;

namespace Sysato.GraphQLServer.Tests
{
    public class Item
    {
        public long Id { get; set; }

        public string Name { get; set; } = "";

        public int Qty { get; set; }

        /// <summary>
        /// Nullable, and null for banana, so the shelf2 cases show how comparisons and "in" treat a
        /// missing value: id 2 is never matched.
        /// </summary>
        public int? Shelf2 { get; set; }
    }

    public class ItemProvider : IGplQueryProvider
    {
        private readonly List<Item> _items = new List<Item>
        {
            new Item { Id = 1, Name = "apple", Qty = 5, Shelf2 = 1 },
            new Item { Id = 2, Name = "banana", Qty = 0 },
            new Item { Id = 3, Name = "cherry", Qty = 12, Shelf2 = 3 },
            new Item { Id = 4, Name = "apricot", Qty = 3, Shelf2 = 1 },
            new Item { Id = 5, Name = "grape", Qty = 8, Shelf2 = 2 },
        };

        public Task<IQueryable<TEntity>> GetQuery<TEntity>() where TEntity : class
        {
            return Task.FromResult(_items.OfType<TEntity>().AsQueryable());
        }

        public Task<IList<TEntity>> GetLoaderQuery<TEntity>(Func<IQueryable<TEntity>, IList<TEntity>> fn) where TEntity : class
        {
            return Task.FromResult(fn(_items.OfType<TEntity>().AsQueryable()));
        }
    }

    /// <summary>
    /// The caller's own filter: answers the field "empty", leaves the rest to the entry.
    /// </summary>
    public class EmptyFilter : IGqlDynamicFetchFilter<Item>
    {
        public Task<IQueryable<Item>> DoFilter(IQueryable<Item> queryable, GqlDynamicFetchFilterEntry filterEntry)
        {
            // Any field other than "empty" gets null, which CallersFilterIsAskedFirst shows lets
            // the entry's own operator handle it; for "empty" the operator and value are ignored.
            return Task.FromResult(filterEntry.Field == "empty" ? queryable.Where(x => x.Qty == 0) : null!);
        }
    }

    [ExtendObjectType(typeof(AppQuery))]
    public class ItemQuery
    {
        public async Task<PageResult<Item>> GetItems(GqlDynamicFetchInput input, [Parent] AppQuery appQuery,
            [Service] IGplQueryProvider provider, [Service] GqlDynamicFetchFilter<Item> filter)
        {
            // The ext added here comes back under exts, as ClientReadsExts expects.
            return (await appQuery.QueryEntity(input, provider, filter)).AddExt("inStock", 2);
        }
    }

    public class GraphQLServerTests
    {
        /// <summary>
        /// Left open so callers append a selection set and the closing braces. Worked: qty &gt; 4
        /// keeps ids 1 (5), 3 (12) and 5 (8); id desc orders them 5,3,1; page 1 of size 2 gives
        /// 5,3.
        /// </summary>
        private const string ItemsQuery = "{ items(input: {filters: [{name: \"q\", field: \"qty\", op: \">\", value: \"4\"}], pageNum: 1, pageSize: 2, sort: \"id desc\"}) ";

        private readonly ListLogger _logger = new ListLogger();

        private static async Task<(string Body, ISysatoGraphQLServerModuleBuilder Module)> Post(string query)
        {
            var builder = WebApplication.CreateBuilder();
            // Port 0 lets the system pick a free port; app.Urls is read only after StartAsync,
            // when it holds the bound address.
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            // ServesTheModulesTypeExtensions expects the "items" module's ConfigurationSection to
            // read this path back.
            builder.Configuration.AddInMemoryCollection(new Dictionary<string, string?> { ["graphql-server:endpoints:items:path"] = "/items" });
            builder.Services.AddSingleton<IGplQueryProvider, ItemProvider>();
            ISysatoGraphQLServerModuleBuilder? module = null;
            // The lambda keeps the builder that AddModule returns, so the test can inspect its
            // configuration.
            builder.Services.AddTelrovoGraphQLServer(builder.Configuration, b => module = b.AddModule("items", typeof(ItemQuery).Assembly));
            await using var app = builder.Build();
            app.UseRouting();
            app.UseGraphQL();
            await app.StartAsync();
            using var client = new HttpClient { BaseAddress = new Uri(app.Urls.First()) };
            var response = await client.PostAsJsonAsync("/graphql", new { query });
            return (await response.Content.ReadAsStringAsync(), module!);
        }

        private static GqlDynamicFetchFilter<Item> Filter()
        {
            var services = new Microsoft.Extensions.DependencyInjection.ServiceCollection();
            services.AddTransient<IGqlDynamicFetchFilter<Item>, EmptyFilter>();
            services.AddTelrovoGraphQLServer(new ConfigurationBuilder().Build(), null!);
            return services.BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<GqlDynamicFetchFilter<Item>>();
        }

        private async Task<string> Ids(string sort, params GqlDynamicFetchFilterEntry[] filters)
        {
            // Every call asks for page 1 of size 2, so at most two ids come back, in sort order.
            var input = new GqlDynamicFetchInput { Filters = filters.ToList(), PageNum = 1, PageSize = 2, Sort = sort };
            var page = await new AppQuery(_logger).QueryEntity(input, new ItemProvider(), Filter());
            return string.Join(",", page.Items.Select(x => x.Id));
        }

        private static GqlDynamicFetchFilterEntry Entry(string field, string op, string? value, string? type = null)
        {
            return new GqlDynamicFetchFilterEntry { Name = field, Field = field, Op = op, Value = value, Type = type };
        }

        [Fact]
        public async Task ServesTheModulesTypeExtensions()
        {
            var (body, module) = await Post(ItemsQuery + "{ items { id } } }");

            Assert.Equal("{\"data\":{\"items\":{\"items\":[{\"id\":5},{\"id\":3}]}}}", body);
            Assert.Equal("/items", module.ConfigurationSection["path"]);
        }

        [Fact]
        public async Task ClientReadsExts()
        {
            var (body, _) = await Post(ItemsQuery + "{ exts } }");

            Assert.Equal("{\"data\":{\"items\":{\"exts\":{\"inStock\":2}}}}", body);
        }

        [Fact]
        public async Task QueryEntityFiltersSortsAndPages()
        {
            // Worked: qty >= 3 keeps ids 1 (5), 3 (12), 4 (3) and 5 (8); qty desc orders them
            // 3,5,1,4; page 2 of size 2 is 1,4. TotalCount counts all four matches before paging.
            var input = new GqlDynamicFetchInput { Filters = new List<GqlDynamicFetchFilterEntry> { Entry("qty", ">=", "3") }, PageNum = 2, PageSize = 2, Sort = "qty desc" };
            var page = await new AppQuery(_logger).QueryEntity(input, new ItemProvider(), Filter());

            Assert.Equal(new long[] { 1, 4 }, page.Items.Select(x => x.Id));
            Assert.Equal((2, 2, 4L), (page.PageNum, page.PageSize, page.TotalCount));
        }

        [Fact]
        public async Task CallersFilterIsAskedFirst()
        {
            // The unknown op "zz" does not throw here because EmptyFilter answers "empty" first,
            // leaving only banana with Qty 0. In the next line, "like ap" matches apple, apricot
            // and grape, and page size 2 cuts that to 1,4.
            Assert.Equal("2", await Ids("id", Entry("empty", "zz", "x")));
            Assert.Equal("1,4", await Ids("id", Entry("name", "like", "ap")));
        }

        [Fact]
        public async Task QueryEntityByIdFindsOrGivesNull()
        {
            var appQuery = new AppQuery(_logger);

            Assert.Equal("cherry", (await appQuery.QueryEntityById<Item>(3, new ItemProvider()))?.Name);
            Assert.Null(await appQuery.QueryEntityById<Item>(9, new ItemProvider()));
        }

        /// <summary>
        /// Entry.Filter runs on the whole list with no paging, so results keep list order. btw
        /// includes both ends: "3,8" keeps qty 5, 3 and 8 (ids 1,4,5), and ",3" with an empty lower
        /// bound keeps qty 0 and 3 (ids 2,4). like matches anywhere in the name, so "ap" also hits
        /// grape.
        /// </summary>
        [Theory]
        [InlineData("qty", ">", "5", null, "3,5")]
        [InlineData("qty", ">=", "5", null, "1,3,5")]
        [InlineData("qty", "gt", "5", null, "3,5")]
        [InlineData("qty", "gte", "5", null, "1,3,5")]
        [InlineData("qty", "<", "5", null, "2,4")]
        [InlineData("qty", "<=", "5", null, "1,2,4")]
        [InlineData("qty", "lt", "5", null, "2,4")]
        [InlineData("qty", "lte", "5", null, "1,2,4")]
        [InlineData("name", "=", "apple", null, "1")]
        [InlineData("qty", "eq", "5", "int", "1")]
        [InlineData("qty", "btw", "3,8", "int", "1,4,5")]
        [InlineData("qty", "btw", ",3", "int", "2,4")]
        [InlineData("id", "in", "2,3", null, "2,3")]
        [InlineData("shelf2", ">", "1", null, "3,5")]
        [InlineData("shelf2", "in", "1,3", null, "1,3,4")]
        [InlineData("name", "like", "ap", null, "1,4,5")]
        public async Task EachOperatorFilters(string field, string op, string value, string? type, string expected)
        {
            var result = await Entry(field, op, value, type).Filter(await new ItemProvider().GetQuery<Item>());

            Assert.Equal(expected, string.Join(",", result.Select(x => x.Id)));
        }

        [Fact]
        public async Task EntryWithoutValueIsSkipped()
        {
            // A null value drops the entry, so even the unknown op "zz" is never checked and the
            // page holds the first two ids.
            Assert.Equal("1,2", await Ids("id", Entry("qty", "zz", null)));
        }

        [Fact]
        public async Task UnknownOperatorIsLoggedAndThrown()
        {
            await Assert.ThrowsAsync<NotSupportedException>(() => Ids("id", Entry("qty", "zz", "1")));
            Assert.IsType<NotSupportedException>(Assert.Single(_logger.Errors));
        }

        [Fact]
        public async Task InOnMissingPropertyThrows()
        {
            // Item has no colour property; the empty list shows the check fires while building the
            // filter, not per row.
            await Assert.ThrowsAsync<MoonlitValidationException>(() => Entry("colour", "in", "red").Filter(new List<Item>().AsQueryable()));
        }

        [Fact]
        public async Task SortLosesOtherCharacters()
        {
            // The trailing semicolon is dropped and the rest still sorts by qty descending: 12 (id
            // 3), then 8 (id 5).
            Assert.Equal("3,5", await Ids("qty desc;"));
        }

        /// <summary>
        /// Only the exception of each call is kept; level, state and message are ignored, and
        /// IsEnabled is always true, so no call is filtered out.
        /// </summary>
        private class ListLogger : ILogger<AppQuery>
        {
            public List<Exception?> Errors { get; } = new List<Exception?>();

            public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

            public bool IsEnabled(LogLevel logLevel) => true;

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
            {
                Errors.Add(exception);
            }
        }
    }
}
