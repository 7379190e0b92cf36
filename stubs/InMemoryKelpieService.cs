// Stand-in for the REST data service that a caller hands in: items kept in memory per type, as JSON
// copies, so that a caller never changes what is stored without Create or Update.
using ErrorHandler.Abstractions;
using Kelpie.Abstractions.Interfaces;
using Kelpie.Abstractions.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Kelpie.Stubs
{
    public class InMemoryKelpieService : IKelpieService
    {
        private readonly Dictionary<Type, List<IKelpieData>> _items = [];

        private List<IKelpieData> Items<T>()
        {
            if (!_items.TryGetValue(typeof(T), out List<IKelpieData>? items))
                _items[typeof(T)] = items = [];
            return items;
        }

        private static T Copy<T>(T data)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(data))!;
        }

        private int IndexOf<T>(string id)
        {
            int index = Items<T>().FindIndex(i => i.Id == id);
            if (index < 0)
                throw new ErrorDataException(new CustomErrorData { Message = $"Aucun élément d'Id {id}" });
            return index;
        }

        /// <summary>
        /// Sorts by the property whose JSON name is OrderedBy, then returns page CurrentPage (zero-based).
        /// </summary>
        public Task<PaginationContainer<T>> Read<T, TFilter>(TFilter filter, CancellationToken cancellationToken = default)
            where T : class, IKelpieData where TFilter : PaginationFilterData
        {
            IEnumerable<T> items = Items<T>().Cast<T>();
            var contract = (JsonObjectContract)JsonSerializer.CreateDefault().ContractResolver.ResolveContract(typeof(T));
            JsonProperty? sort = filter.OrderedBy is null ? null : contract.Properties.GetProperty(filter.OrderedBy, StringComparison.Ordinal);
            if (sort?.ValueProvider is IValueProvider value)
                items = filter.IsOrderByDescending ? items.OrderByDescending(value.GetValue) : items.OrderBy(value.GetValue);
            return Task.FromResult(new PaginationContainer<T>
            {
                Datas = items.Skip(filter.CurrentPage * filter.PageSize).Take(filter.PageSize).Select(Copy).ToList(),
                Total = Items<T>().Count
            });
        }

        public Task<T> Read<T>(string id) where T : class, IKelpieData
        {
            return Task.FromResult(Copy((T)Items<T>()[IndexOf<T>(id)]));
        }

        /// <summary>
        /// Gives the new item an Id when it has none.
        /// </summary>
        public Task Create<T>(T data) where T : class, IKelpieData
        {
            T item = Copy(data);
            if (string.IsNullOrEmpty(item.Id))
                item.Id = Guid.NewGuid().ToString("N");
            Items<T>().Add(item);
            return Task.CompletedTask;
        }

        public Task Update<T>(T data) where T : class, IKelpieData
        {
            Items<T>()[IndexOf<T>(data.Id)] = Copy(data);
            return Task.CompletedTask;
        }

        public Task Delete<T>(string id) where T : class, IKelpieData
        {
            Items<T>().RemoveAt(IndexOf<T>(id));
            return Task.CompletedTask;
        }
    }
}
