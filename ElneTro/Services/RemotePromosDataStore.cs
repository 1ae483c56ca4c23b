using ElneTro.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace ElneTro.Services
{
    /// <summary>
    /// The group's deals, fetched from App.PromosUrl on every call. Nothing after the request
    /// starts waits for the main thread, so IsMultipleDeals can block on Result there.
    /// </summary>
    public class RemotePromosDataStore : IRemoteDataStore<Promos>
    {
        /// <summary>
        /// forceRefresh changes nothing: the deals are fetched on every call. A failed fetch gives
        /// an empty list.
        /// </summary>
        public async Task<IEnumerable<Promos>> GetAsync(bool forceRefresh = false)
        {
            return await LoadPromos().ConfigureAwait(false);
        }

        public async Task<Promos> GetAsync(string id)
        {
            var promos = await LoadPromos().ConfigureAwait(false);
            return promos.FirstOrDefault(s => s.Code == id);
        }

        static async Task<List<Promos>> LoadPromos()
        {
            try
            {
                using (var httpClient = new HttpClient())
                using (var response = await httpClient.GetAsync(new Uri(App.PromosUrl)).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return JsonConvert.DeserializeObject<List<Promos>>(content) ?? new List<Promos>();
                }
            }
            catch (Exception)
            {
                return new List<Promos>();
            }
        }
    }
}
