/*
 * Describes one client filter condition and turns it into a Dynamic LINQ Where clause on an
 * IQueryable. Filter picks the expression by operator. Field names are cut down to letters,
 * digits, underscore and dot before they are spliced into the expression text, while values go in
 * as the @0 parameter. Equality converts the value by Type, between splits a comma pair, and in
 * converts each comma item to the matching property's type.
 */
using Moonlit;
using Moonlit.Utility;
using System.Linq.Dynamic.Core;
using System.Reflection;
using System.Text.RegularExpressions;
namespace Sysato.GraphQLServer.GqlDynamicFetch
{
    public class GqlDynamicFetchFilterEntry
    {
        /// <summary>
        /// 键
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 字段名
        /// </summary>
        public string Field { get; set; }

        /// <summary>
        /// 操作符
        /// </summary>
        public string Op { get; set; }

        /// <summary>
        /// 需要过滤的值
        /// </summary>
        public string? Value { get; set; }

        /// <summary>
        /// 值的类型（只支持简单数据类型）
        /// </summary>
        public string? Type { get; set; }

        /// <summary>
        /// Builds the typed array for the in operator. It splits Value on commas, finds the
        /// property of T that matches GetField ignoring case, and converts each item to that
        /// property's underlying type. A blank Value gives an empty List&lt;T&gt;, and an unknown
        /// property throws a validation exception.
        /// </summary>
        private object GetValues<T>()
        {
            if (string.IsNullOrWhiteSpace(Value))
            {
                return new List<T>();
            }

            var typedValue = Value.Split(",");
            var propertyName = GetField();
            var property = typeof(T).GetProperties().FirstOrDefault(x => x.Name.EqualsIgnoreCase(propertyName));
            if (property != null)
            {
                var list = typedValue.Select(x => Convert.ChangeType(x, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType));
                // ToArray is private and generic, so it is looked up by name and closed over the
                // declared property type. A nullable int property therefore yields an int?[].
                return typeof(GqlDynamicFetchFilterEntry).GetMethod("ToArray", BindingFlags.NonPublic | BindingFlags.Static)
                    .MakeGenericMethod(property.PropertyType)
                    .Invoke(null, new object[] { list });
            }

            throw new MoonlitValidationException("属性" + propertyName + "不存在");
        }

        private static TItem[] ToArray<TItem>(IEnumerable<object> items)
        {
            return items.Cast<TItem>().ToArray();
        }

        /// <summary>
        /// Keeps only letters, digits, underscore and dot, so "user.Name" passes but spaces and
        /// operator characters are removed before the name enters the expression.
        /// </summary>
        public string GetField()
        {
            return Regex.Replace(Field, "[^a-zA-Z0-9_\\.]", "", RegexOptions.Compiled);
        }

        public string GetName()
        {
            return Regex.Replace(Name, "[^a-zA-Z0-9_\\.]", "", RegexOptions.Compiled);
        }

        /// <summary>
        /// 进行filter过滤
        /// </summary>
        /// <param name="queryable"></param>
        /// <returns></returns>
        /// <exception cref="NotSupportedException"></exception>
        public async Task<IQueryable<TEntity>> Filter<TEntity>(IQueryable<TEntity> queryable)
        {
            IQueryable<TEntity> query = null;
            // Symbol and word operators map to the same comparisons, such as gt with > and lte
            // with <=. Comparisons pass Value as a string, and only = and eq convert it first. An
            // unknown operator throws NotSupportedException.
            switch (this.Op)
            {
                case ">":
                    query = queryable.Where(GetField() + " > @0", Value);
                    break;
                case ">=":
                    query = queryable.Where(GetField() + " >= @0", Value);
                    break;
                case "gt":
                    query = queryable.Where(GetField() + " > @0", Value);
                    break;
                case "gte":
                    query = queryable.Where(GetField() + " >= @0", Value);
                    break;
                case "<":
                    query = queryable.Where(GetField() + " < @0", Value);
                    break;
                case "<=":
                    query = queryable.Where(GetField() + " <= @0", Value);
                    break;
                case "lt":
                    query = queryable.Where(GetField() + " < @0", Value);
                    break;
                case "lte":
                    query = queryable.Where(GetField() + " <= @0", Value);
                    break;
                case "=":
                    query = queryable.Where(GetField() + " = @0", DeserializedValue());
                    break;
                case "eq":
                    query = queryable.Where(GetField() + " = @0", DeserializedValue());
                    break;
                case "btw":
                    query = buildBetween(queryable);
                    break;
                case "in":
                    // Tests whether the typed array contains the field's value, so Value "1,2" on
                    // an int Id keeps rows whose Id is 1 or 2.
                    query = queryable.Where("@0.Contains(" + GetField() + ")", GetValues<TEntity>());
                    break;
                case "like":
                    query = queryable.Where(GetField() + ".Contains(@0)", Value);
                    break;
                default:
                    throw new System.NotSupportedException("不支持的操作符: " + this.Op);
            }

            return query;
        }

        /// <summary>
        /// Adds a lower bound, an upper bound or both from a comma pair. "10,20" gives &gt;= 10 and
        /// &lt;= 20, ",20" gives only &lt;= 20, and "10" gives only &gt;= 10.
        /// </summary>
        private IQueryable<TEntity> buildBetween<TEntity>(IQueryable<TEntity> queryable)
        {
            var start = DeserializedArrayValue(Type, Value, 0);
            if (start != null)
            {
                queryable = queryable.Where(GetField() + " >= @0 ", start);
            }

            var end = DeserializedArrayValue(Type, Value, 1);
            if (end != null)
            {
                queryable = queryable.Where(GetField() + " <= @0 ", end);
            }

            return queryable;
        }

        /// <summary>
        /// Returns the item at index in the comma-split value, converted by StringConverter using
        /// type, which defaults to "string". An empty value, a missing index or an empty item gives
        /// null.
        /// </summary>
        private object? DeserializedArrayValue(string type, string? value, int index)
        {
            if (string.IsNullOrEmpty(value))
            {
                Console.WriteLine($"DeserializedArrayValue#{index} return null");
                return null;
            }

            if (string.IsNullOrEmpty(type))
            {
                type = "string";
            }

            var list = value.Split(",");
            if (list.Length - 1 < index)
            {
                Console.WriteLine($"DeserializedArrayValue#{index} return null without index");
                return null;
            }

            var s = list[index];
            if (string.IsNullOrEmpty(s))
            {
                Console.WriteLine($"DeserializedArrayValue#{index} return null because split s is null");
                return null;
            }

            Console.WriteLine($"DeserializedArrayValue#{index} s = {s} type = {type}");
            return StringConverter.ConvertTo(type, s);
        }

        /// <summary>
        /// Converts Value to int only when Type is exactly "int", and a blank int value gives null.
        /// Any other Type keeps the raw string.
        /// </summary>
        private object? DeserializedValue()
        {
            if (Type == "int")
            {
                if (!string.IsNullOrWhiteSpace(Value))
                {
                    return Convert.ToInt32(Value);
                }

                return null;
            }

            return Value;
        }
    }
}
