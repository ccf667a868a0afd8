/*
 * Maps the GraphQL endpoint through endpoint routing, so it must run after routing is added to the
 * request pipeline.
 */
using Microsoft.AspNetCore.Builder;

namespace Sysato.GraphQLServer.Extensions
{
    public static class ApplicationBuilderExtensions
    {
        public static void UseGraphQL(this IApplicationBuilder app)
        {
            app.UseEndpoints(endpoints =>
            {
                endpoints.MapGraphQL();
            });
        }
    }
}
