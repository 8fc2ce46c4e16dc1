/*
 * Service contracts registered in Program.cs. IKhachHangService extends IApiService, so whatever
 * holds it can also make raw calls. The account contract carries the sign-up steps CheckTk,
 * GuiMaXacThuc, XacThucMa and DangKy, and DangNhap for login.
 */
using API.Models.DTO;
using JollyWeb.ViewModel;

namespace JollyWeb.Service.IService
{
    public interface IApiService
    {
        Task<T?> GetAsync<T>(string endpoint);
        Task<TResponse?> PostAsync<TRequest, TResponse>(string endpoint, TRequest data);
        Task<bool> PutAsync<T>(string endpoint, T data);
        Task<bool> DeleteAsync<T>(string endpoint, T id);
    }

    public interface IKhachHangService : IApiService
    {
        Task<List<KhachHangDTO>> GetAll();
    }

    public interface IChiTietMonAnService
    {
        Task<List<ChiTietMonAnDTO>> GetAll();
        Task<List<ChiTietMonAnDTO>> GetChiTiet(string monAnId);
    }

    public interface IHoaDonService
    {
        Task<bool> LichSuTrangThai(string hoaDonId, string trangThai, string ghiChu);
    }

    public interface ITaiKhoanService
    {
        /// <summary>
        /// Gives "" when both the name and the phone are free; otherwise it gives the message for
        /// the first clash, with the user name checked first.
        /// </summary>
        Task<string> CheckTk(string username, string sdt);
        /// <summary>
        /// Gives the customer id, or null when the login fails.
        /// </summary>
        Task<string?> DangNhap(string tenDangNhap, string matKhau);
        Task<bool> GuiMaXacThuc(string sdt);
        Task<bool> XacThucMa(string sdt, string ma);
        Task<bool> DangKy(RegisterModel draft, string ho, string ten);
    }

    public interface IVnPayService
    {
        string CreatePaymentUrl(decimal amount, string orderId, string orderInfo, string? bankCode, string locale);
        bool ValidateSignature(System.Collections.Specialized.NameValueCollection query);
    }
}
