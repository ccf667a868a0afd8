/*
 * Runs a web app that serves GraphQL over a fixed in-memory product list. ProductQueryProvider is
 * registered as the single IGplQueryProvider, the server is registered with a "products" module
 * drawn from this assembly, and routing is set up ahead of the GraphQL endpoint. ProductQuery adds
 * two fields to AppQuery: a filtered, sorted and paged product list, and a lookup by id. Both hand
 * their work to AppQuery along with the provider.
 */
using Example;
using HotChocolate;
using HotChocolate.Types;
using Sysato.GraphQLServer;
using Sysato.GraphQLServer.Extensions;
using Sysato.GraphQLServer.GqlDynamicFetch;
using Sysato.GraphQLServer.ServiceCollection;

var builder = WebApplication.CreateBuilder(args);
// Singleton, so every request reads the same list instance.
builder.Services.AddSingleton<IGplQueryProvider, ProductQueryProvider>();
builder.Services.AddTelrovoGraphQLServer(builder.Configuration, b => b.AddModule("products", typeof(Product).Assembly));

var app = builder.Build();
app.UseRouting();
app.UseGraphQL();
app.Run();

namespace Example
{
    public class Product
    {
        public long Id { get; set; }

        public string Name { get; set; } = "";

        public int Stock { get; set; }

        public decimal Price { get; set; }
    }

    public class ProductQueryProvider : IGplQueryProvider
    {
        private readonly List<Product> _products = new List<Product>
        {
            new Product { Id = 1, Name = "Green tea", Stock = 12, Price = 4.5m },
            new Product { Id = 2, Name = "Black tea", Stock = 0, Price = 3.2m },
            new Product { Id = 3, Name = "Coffee beans", Stock = 7, Price = 9.9m },
            new Product { Id = 4, Name = "Oolong tea", Stock = 5, Price = 6.8m },
            new Product { Id = 5, Name = "Jasmine tea", Stock = 3, Price = 5.1m },
        };

        public Task<IQueryable<TEntity>> GetQuery<TEntity>() where TEntity : class
        {
            // OfType keeps only elements of TEntity, so asking for any entity type other than
            // Product gives an empty query rather than an error.
            return Task.FromResult(_products.OfType<TEntity>().AsQueryable());
        }

        public async Task<IList<TEntity>> GetLoaderQuery<TEntity>(Func<IQueryable<TEntity>, IList<TEntity>> fn) where TEntity : class
        {
            // The loader function runs on the same in-memory queryable that GetQuery returns.
            return fn(await GetQuery<TEntity>());
        }
    }

    /// <summary>
    /// HotChocolate merges these resolvers into AppQuery's type and drops the Get prefix, so the
    /// fields appear as products and product.
    /// </summary>
    [ExtendObjectType(typeof(AppQuery))]
    public class ProductQuery
    {
        public Task<PageResult<Product>> GetProducts(GqlDynamicFetchInput input, [Parent] AppQuery appQuery,
            [Service] IGplQueryProvider provider, [Service] GqlDynamicFetchFilter<Product> filter)
        {
            return appQuery.QueryEntity(input, provider, filter);
        }

        public Task<Product?> GetProduct(long id, [Parent] AppQuery appQuery, [Service] IGplQueryProvider provider)
        {
            return appQuery.QueryEntityById<Product>(id, provider);
        }
    }
}
