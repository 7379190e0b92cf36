namespace Kelpie.Abstractions.Models
{
    /// <summary>
    /// The page, page size and sort that a read asks for.
    /// </summary>
    public class PaginationFilterData
    {
        /// <summary>
        /// Zero-based page index.
        /// </summary>
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
        /// <summary>
        /// Sort key: the JSON name of the property to sort by.
        /// </summary>
        public string? OrderedBy { get; set; }
        public bool IsOrderByDescending { get; set; }
    }

    /// <summary>
    /// One page of items and the count of all items.
    /// </summary>
    public class PaginationContainer<T>
    {
        public IEnumerable<T> Datas { get; set; } = [];
        public int Total { get; set; }
    }
}
