using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElneTro.Services
{
    /// <summary>
    /// A read-only store of items the app gets from its servers.
    /// </summary>
    public interface IRemoteDataStore<T>
    {
        /// <summary>
        /// The item with the given id, or null when there is none.
        /// </summary>
        Task<T> GetAsync(string id);

        /// <summary>
        /// Every item.
        /// </summary>
        Task<IEnumerable<T>> GetAsync(bool forceRefresh = false);
    }
}
