/*
 * Builds column metadata for a data type from its public instance properties that carry
 * ColumnAttribute, ordered by each definition's Order. FormattableData wraps a read value so a
 * column's format string can be applied to it, whatever the value's type.
 */
using Kelpie.Abstractions.Attributes;
using Kelpie.Abstractions.Interfaces;
using System.Linq.Expressions;
using System.Reflection;

namespace Kelpie.Blazor.Models
{
    internal partial class ColumnDefinition<T> where T : class, IKelpieData
    {
        public string Title { get; set; }
        public string? Description { get; set; }
        public string? Format { get; set; }
        /// <summary>
        /// Reads a row's value wrapped in FormattableData, so the column's Format can be applied
        /// through IFormattable.
        /// </summary>
        public Expression<Func<T, FormattableData>> PropertyReader { get; set; }
        public bool Sortable { get; set; } = false;
        public string? SortProperty { get; set; } = null;
        public int Order { get; set; } = 0;

        /// <summary>
        /// OrderBy is a stable sort, so columns with equal Order keep the order in which
        /// GetProperties returned their properties.
        /// </summary>
        public static List<ColumnDefinition<T>> GetDefinitions()
        {
            var type = typeof(T);
            return [.. type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.GetCustomAttributes<ColumnAttribute>().Any())
                .Select(p => new ColumnDefinition<T>(p))
                .OrderBy(c=>c.Order)];
        }
    }

    /// <summary>
    /// Lets values of any type go through the IFormattable path; values that cannot be formatted
    /// fall back to their plain ToString and ignore the format.
    /// </summary>
    internal class FormattableData : IFormattable
    {
        public required object Data { get; set; }

        public override string ToString()
        {
            return Data?.ToString() ?? "";
        }

        public string ToString(string? format, IFormatProvider? formatProvider)
        {
            // For example, a decimal 3.5 with format "N2" gives "3.50" in an English culture,
            // while a string value ignores the format.
            if (Data is IFormattable formattable)
                return formattable.ToString(format, formatProvider);
            else
                return Data?.ToString() ?? "";
        }
    }
}
