/*
 * Lets the host add modules to the GraphQL server while services are being registered. AddModule
 * registers the module assembly's schema types on the shared request executor builder. It then
 * returns a module builder that holds the service collection and the module's own configuration
 * section, found under endpoints and keyed by module name, so the module can register its
 * services.
 */
using HotChocolate.Execution;
using HotChocolate.Execution.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;
namespace Sysato.GraphQLServer.ServiceCollection
{
    public interface ISysatoGraphQLServerBuilder
    {
        ISysatoGraphQLServerModuleBuilder AddModule(string moduleName, Assembly assembly);
    }

    /// <summary>
    /// Holds the service collection, the executor builder and the graphql-server section, shared by
    /// every module added through it.
    /// </summary>
    internal class SysatoGraphQLServerBuilder : ISysatoGraphQLServerBuilder
    {
        private readonly IServiceCollection _services;

        private readonly IRequestExecutorBuilder _requestExecutorBuilder;

        private readonly IConfigurationSection _configurationSection;

        public SysatoGraphQLServerBuilder(IServiceCollection services, IRequestExecutorBuilder requestExecutorBuilder,
            IConfigurationSection configurationSection)
        {
            _services = services;
            _requestExecutorBuilder = requestExecutorBuilder;
            _configurationSection = configurationSection;
        }


        public ISysatoGraphQLServerModuleBuilder AddModule(string moduleName, Assembly assembly)
        {
            _requestExecutorBuilder.AddAssembly(assembly);

            // GetSection returns an empty section rather than null for a missing key, so a module
            // with no configuration still receives a section object.
            var section = _configurationSection.GetSection("endpoints")?.GetSection(moduleName);

            return new SysatoGraphQLServerModuleBuilder(_services, moduleName, assembly, section);
        }
    }


    public class SysatoGraphQLServerModuleBuilder : ISysatoGraphQLServerModuleBuilder
    {
        public SysatoGraphQLServerModuleBuilder(IServiceCollection services, string moduleName, Assembly assembly, IConfigurationSection configurationSection)
        {
            this.Services = services;
            this.ModuleName = moduleName;
            this.Assembly = assembly;
            this.ConfigurationSection = configurationSection;
        }

        public IServiceCollection Services { get; }
        public IConfigurationSection ConfigurationSection { get; }

        public string ModuleName { get; }

        public Assembly Assembly { get; }
    }

    public interface ISysatoGraphQLServerModuleBuilder
    {
        IServiceCollection Services { get; }
        IConfigurationSection ConfigurationSection { get; }
    }
}
