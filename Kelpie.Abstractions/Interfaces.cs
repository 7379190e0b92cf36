using Kelpie.Abstractions.Models;

namespace Kelpie.Abstractions.Interfaces
{
    /// <summary>
    /// A data record known by its Id.
    /// </summary>
    public interface IKelpieData
    {
        string Id { get; set; }
    }

    /// <summary>
    /// Reads and writes data records for the table.
    /// </summary>
    public interface IKelpieService
    {
        Task<PaginationContainer<T>> Read<T, TFilter>(TFilter filter, CancellationToken cancellationToken = default)
            where T : class, IKelpieData where TFilter : PaginationFilterData;

        Task<T> Read<T>(string id) where T : class, IKelpieData;

        Task Create<T>(T data) where T : class, IKelpieData;

        Task Update<T>(T data) where T : class, IKelpieData;

        Task Delete<T>(string id) where T : class, IKelpieData;
    }
}
