/*
 * Registers the GraphQL server. It adds the open generic filter dispatcher as scoped, sets
 * AppQuery as the query root and adds schema types from the entry assembly. When a build callback
 * is given, it receives a builder bound to the graphql-server configuration section for adding
 * further modules.
 */
using HotChocolate.Execution;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Sysato.GraphQLServer.GqlDynamicFetch;
using System.Reflection;

namespace Sysato.GraphQLServer.ServiceCollection
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddTelrovoGraphQLServer(this IServiceCollection services, IConfiguration configuration,
            Action<ISysatoGraphQLServerBuilder> build)
        {
            //初始化
            services.AddScoped(typeof(GqlDynamicFetchFilter<>));
            var builder = services.AddGraphQLServer()
                .AddQueryType<AppQuery>()
                .AddAssembly(Assembly.GetEntryAssembly());
            if (build != null)
            {
                build(new SysatoGraphQLServerBuilder(services, builder, configuration.GetSection("graphql-server")));
            }

            return services;
        }
    }
}
