namespace Kelpie.Abstractions.Attributes
{
    /// <summary>
    /// Grants the right to read the data class it is set on.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AllowReadAttribute : Attribute { }

    /// <summary>
    /// Grants the right to create items of the data class it is set on.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AllowCreateAttribute : Attribute { }

    /// <summary>
    /// Grants the right to update items of the data class it is set on.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AllowUpdateAttribute : Attribute { }

    /// <summary>
    /// Grants the right to delete items of the data class it is set on.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AllowDeleteAttribute : Attribute { }

    /// <summary>
    /// Makes a property a column of the table.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnAttribute : Attribute
    {
        public string Title { get; set; } = "";
        /// <summary>
        /// Shown as the header tooltip.
        /// </summary>
        public string? Description { get; set; }
        public string? Format { get; set; }
        public int Order { get; set; }
    }

    /// <summary>
    /// Marks a property that the data service can sort by.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RestCrudSort : Attribute { }
}
