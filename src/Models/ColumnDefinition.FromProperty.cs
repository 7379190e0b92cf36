using System.Linq.Expressions;
using System.Reflection;
using Kelpie.Abstractions.Attributes;
using Kelpie.Abstractions.Interfaces;

namespace Kelpie.Blazor.Models
{
    /// <summary>
    /// Describes one grid column built by reflection from a public property of T.
    /// </summary>
    internal partial class ColumnDefinition<T> where T : class, IKelpieData
    {
        public string Prop { get; set; }

        /// <summary>
        /// Title, Description, Format and Order come from the property's Column attribute.
        /// </summary>
        public ColumnDefinition(PropertyInfo property)
        {
            Prop = property.Name;

            ColumnAttribute column = property.GetCustomAttributes<ColumnAttribute>().First();
            Title = column.Title;
            Description = column.Description;
            Format = column.Format;
            Order = column.Order;

            // SingleOrDefault throws if a property carries the attribute more than once.
            Sortable = property.CustomAttributes.SingleOrDefault(att => att.AttributeType == typeof(RestCrudSort)) != null;

            // SortProperty is the name given to the JSON property attribute, as a constructor or a
            // named argument; a property without that attribute gets a null sort key.
            SortProperty = property.GetCustomAttribute<Newtonsoft.Json.JsonPropertyAttribute>()?.PropertyName;

            var param = Expression.Parameter(typeof(T), "x");
            var body = Expression.PropertyOrField(param, Prop);

            // The value, whatever its type, is wrapped in FormattableData so that Format applies.
            var data = Expression.Bind(typeof(FormattableData).GetProperty(nameof(FormattableData.Data))!, Expression.Convert(body, typeof(object)));
            PropertyReader = Expression.Lambda<Func<T, FormattableData>>(Expression.MemberInit(Expression.New(typeof(FormattableData)), data), param);
        }
    }
}
