/*
 * JSON calls to the backend and the services built on them. ApiService wraps the HttpClient verbs.
 * KhachHangService and TaiKhoanService inherit it, while ChiTietMonAnService and HoaDonService
 * reach it through IApiService. Endpoints are relative to the client's base address.
 */
using System.Net.Http.Json;
using API.Models.DTO;
using JollyWeb.Service.IService;

namespace JollyWeb.Service
{
    public class ApiService : IApiService
    {
        protected readonly HttpClient _http;

        public ApiService(HttpClient http)
        {
            _http = http;
        }

        /// <summary>
        /// Unlike PostAsync, a non-success status here throws HttpRequestException instead of
        /// giving null; null comes only from a JSON null body.
        /// </summary>
        public Task<T?> GetAsync<T>(string endpoint) => _http.GetFromJsonAsync<T>(endpoint);

        public async Task<TResponse?> PostAsync<TRequest, TResponse>(string endpoint, TRequest data)
        {
            var response = await _http.PostAsJsonAsync(endpoint, data);
            // A failed status yields default, which is null for reference types, without reading
            // the body; callers treat null as failure.
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<TResponse>() : default;
        }

        public async Task<bool> PutAsync<T>(string endpoint, T data) =>
            (await _http.PutAsJsonAsync(endpoint, data)).IsSuccessStatusCode;

        public async Task<bool> DeleteAsync<T>(string endpoint, T id) =>
            (await _http.DeleteAsync($"{endpoint}/{id}")).IsSuccessStatusCode;
    }

    public class KhachHangService : ApiService, IKhachHangService
    {
        public KhachHangService(HttpClient http) : base(http) { }

        public async Task<List<KhachHangDTO>> GetAll() => await GetAsync<List<KhachHangDTO>>("KhachHang") ?? new();
    }

    public class ChiTietMonAnService : IChiTietMonAnService
    {
        private readonly IApiService _api;

        public ChiTietMonAnService(IApiService api)
        {
            _api = api;
        }

        // Each variant carries its dish's name and description.
        public async Task<List<ChiTietMonAnDTO>> GetAll()
        {
            // Both lists are fetched one after the other and joined in memory: a variant whose
            // MonAnId matches no dish gets Ten "" and Mota null.
            var monAns = await _api.GetAsync<List<MonAnDTO>>("MonAn") ?? new();
            var chiTiets = await _api.GetAsync<List<ChiTietMonAnDTO>>("ChiTietMonAn") ?? new();
            foreach (var chiTiet in chiTiets)
            {
                var monAn = monAns.FirstOrDefault(m => m.Id == chiTiet.MonAnId);
                chiTiet.Ten = monAn?.Ten ?? "";
                chiTiet.Mota = monAn?.Mota;
            }
            return chiTiets;
        }

        public async Task<List<ChiTietMonAnDTO>> GetChiTiet(string monAnId) =>
            (await GetAll()).Where(c => c.MonAnId == monAnId).ToList();
    }

    public class HoaDonService : IHoaDonService
    {
        private readonly IApiService _api;

        public HoaDonService(IApiService api)
        {
            _api = api;
        }

        public async Task<bool> LichSuTrangThai(string hoaDonId, string trangThai, string ghiChu)
        {
            var lichSu = new { HoaDonId = hoaDonId, TrangThai = trangThai, GhiChu = ghiChu, ThoiGian = DateTime.Now };
            // True only when the post succeeds and its answer reads as a non-null value.
            return await _api.PostAsync<object, object>("LichSuTrangThai", lichSu) != null;
        }
    }
}
