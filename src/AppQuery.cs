/*
 * Holds an injected logger and exposes it to C# code but not to the HotChocolate schema.
 */
#region

using Microsoft.Extensions.Logging;
using HotChocolate;

#endregion

namespace Sysato.GraphQLServer;

public class AppQuery
{
    private readonly ILogger<AppQuery> _logger;

    public AppQuery(ILogger<AppQuery> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// GraphQLIgnore keeps this property out of the schema, so clients cannot query it.
    /// </summary>
    [GraphQLIgnore]
    public ILogger Logger => _logger;
}
