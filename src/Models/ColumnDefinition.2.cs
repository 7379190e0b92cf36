using System.Linq.Expressions;
using Kelpie.Abstractions.Attributes;
using Kelpie.Abstractions.Interfaces;

namespace Kelpie.Blazor.Models
{
    /// <summary>
    /// Describes one grid column built by reflection from a public property of T.
    /// </summary>
    public class ColumnDefinition<T> where T : IKelpieData
    {
        public string Prop { get; set; }

        public Expression<Func<T, FormattableData>> PropertyReader { get; set; }

        public string Title { get; set; }
        
        public string Format { get; set; }

        public string SortProperty { get; set; }
        
        public string Description { get; set; }
        
        public bool Sortable { get; set; }
        
        #region Static methods

        /// <summary>
        /// Returns one column for every public property, in reflection order; Title, Format,
        /// Description and Sortable are left at their defaults.
        /// </summary>
        public static List<ColumnDefinition<T>> GetDefinitions()
        {
            List<ColumnDefinition<T>> result = new();
            
            var type = typeof(T);
            
            var properties = type.GetProperties();

            // SingleOrDefault throws if a property carries the attribute more than once.
            var sortables = properties.Select(x => (x, x.CustomAttributes.SingleOrDefault(att => att.AttributeType == typeof(RestCrudSort))));
            
            foreach (var sortable in sortables)
            {
                ColumnDefinition<T> column = new ColumnDefinition<T>
                {
                    Prop = sortable.x.Name
                };
                
                // SortProperty comes from the first named argument of the JSON property attribute;
                // a property without that attribute gets a null sort key.
                string jsonName = sortable.x.CustomAttributes
                    .SingleOrDefault(att => att.AttributeType == typeof(Newtonsoft.Json.JsonPropertyAttribute))?
                    .NamedArguments[0].TypedValue.Value as string;

                column.SortProperty = jsonName;
                
                var param = Expression.Parameter(typeof(T), "x");
                var body = Expression.PropertyOrField(param, column.Prop);
                
                // Lambda creation throws if the property type does not match FormattableData.
                column.PropertyReader = Expression.Lambda<Func<T, FormattableData>>(body, param);
                
                result.Add(column);
            }

            return result;
        }
        #endregion
    }
}
