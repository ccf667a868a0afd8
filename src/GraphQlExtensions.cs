/*
 * Registers GraphQL schema types found among an assembly's public concrete classes. Classes
 * deriving from ObjectType are added as types, and classes carrying ExtendObjectType are added as
 * type extensions. A class matching both tests is registered both ways. Each registration is
 * written to the console, and the same builder is returned for chaining.
 */
using HotChocolate.Execution.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Moonlit.Reflection;
using System.Reflection;
using HotChocolate.Types;

namespace Sysato.GraphQLServer
{
    public static class GraphQlExtensions
    {
        public static IRequestExecutorBuilder AddAssembly(this IRequestExecutorBuilder builder, Assembly assembly)
        {
            foreach (var type in assembly.GetExportedTypes().Where(x=>x.IsClass && !x.IsAbstract))
            {
                //type-node-class
                if (type.IsInheritFrom(typeof(ObjectType)) && !type.IsAbstract)
                {
                    builder.AddType(type);
                    Console.WriteLine("add object-type :" + type.Name);
                }
                //type-extensions
                if (type.GetCustomAttribute<ExtendObjectTypeAttribute>() != null)
                {
                    builder.AddTypeExtension(type);
                    Console.WriteLine("add type extensions:" + type.Name + " for " + type.GetCustomAttribute<ExtendObjectTypeAttribute>().ExtendsType.Name);
                }
            }

            return builder;
        }
    }
}
