// Stand-in for the Moonlit library, which no package registry serves:
// only the members that Sysato.GraphQLServer calls, written from its callers.
using System.Globalization;
using System.Linq.Expressions;

namespace Moonlit
{
    public class MoonlitValidationException : Exception
    {
        public MoonlitValidationException(string message) : base(message)
        {
        }
    }

    public static class StringExtensions
    {
        public static bool EqualsIgnoreCase(this string s, string other)
        {
            return string.Equals(s, other, StringComparison.OrdinalIgnoreCase);
        }
    }
}

namespace Moonlit.Utility
{
    public static class StringConverter
    {
        /// <summary>
        /// s as a value of the simple type that type names
        /// </summary>
        public static object ConvertTo(string type, string s)
        {
            var target = type.ToLowerInvariant() switch
            {
                "string" => typeof(string),
                "int" => typeof(int),
                "long" => typeof(long),
                "decimal" => typeof(decimal),
                "double" => typeof(double),
                "bool" => typeof(bool),
                "datetime" => typeof(DateTime),
                _ => throw new NotSupportedException("不支持的类型: " + type)
            };
            return Convert.ChangeType(s, target, CultureInfo.InvariantCulture);
        }
    }
}

namespace Moonlit.Reflection
{
    public static class TypeExtensions
    {
        public static bool IsInheritFrom(this Type type, Type baseType)
        {
            return type.IsSubclassOf(baseType);
        }
    }
}

namespace Moonlit.Data
{
    public static class QueryableExtensions
    {
        /// <summary>
        /// the entity whose Id equals id, or null
        /// </summary>
        public static TEntity? ById<TEntity>(this IQueryable<TEntity> query, long id) where TEntity : class
        {
            var x = Expression.Parameter(typeof(TEntity), "x");
            var equal = Expression.Equal(Expression.Convert(Expression.Property(x, "Id"), typeof(long)), Expression.Constant(id));
            return query.FirstOrDefault(Expression.Lambda<Func<TEntity, bool>>(equal, x));
        }
    }
}

namespace Moonlit.DependencyInjection
{
    public interface IScopedDependency
    {
    }
}
