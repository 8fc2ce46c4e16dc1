/*
 * Account calls behind sign-up and login. Sign-up checks the name and phone, sends and checks a
 * phone code, and then DangKy posts the customer and, with the id the backend gave it, the
 * account. DangNhap yields that customer id. The two code calls post no body and carry the phone
 * and code escaped in the path.
 */
using API.Models.DTO;
using JollyWeb.Service.IService;
using JollyWeb.ViewModel;

namespace JollyWeb.Service
{
    public class TaiKhoanService : ApiService, ITaiKhoanService
    {
        public TaiKhoanService(HttpClient http) : base(http) { }

        public async Task<string> CheckTk(string username, string sdt)
        {
            var taiKhoans = await GetAsync<List<TaiKhoanDTO>>("TaiKhoan") ?? new();
            // The name is checked first, so when both the name and the phone are taken, only the
            // name message comes back. Matching is exact, over every account.
            if (taiKhoans.Any(t => t.TenDangNhap == username))
                return "Tên đăng nhập đã tồn tại";
            var khachHangs = await GetAsync<List<KhachHangDTO>>("KhachHang") ?? new();
            if (khachHangs.Any(k => k.Sdt == sdt))
                return "Số điện thoại đã được đăng ký";
            return "";
        }

        // The backend checks the password and answers with the account, without it.
        public async Task<string?> DangNhap(string tenDangNhap, string matKhau)
        {
            var taiKhoan = await PostAsync<TaiKhoanDTO, TaiKhoanDTO>("TaiKhoan/DangNhap",
                new TaiKhoanDTO { TenDangNhap = tenDangNhap, MatKhau = matKhau });
            return taiKhoan?.KhachHangId;
        }

        public async Task<bool> GuiMaXacThuc(string sdt) =>
            (await _http.PostAsync($"XacThuc/{Uri.EscapeDataString(sdt)}", null)).IsSuccessStatusCode;

        public async Task<bool> XacThucMa(string sdt, string ma) =>
            (await _http.PostAsync($"XacThuc/{Uri.EscapeDataString(sdt)}/{Uri.EscapeDataString(ma ?? "")}", null)).IsSuccessStatusCode;

        public async Task<bool> DangKy(RegisterModel draft, string ho, string ten)
        {
            var khachHang = await PostAsync<KhachHangDTO, KhachHangDTO>("KhachHang",
                new KhachHangDTO { Ho = ho, Ten = ten, Sdt = draft.SDT });
            // No account is posted when the customer could not be created.
            if (khachHang == null)
                return false;
            var taiKhoan = await PostAsync<TaiKhoanDTO, TaiKhoanDTO>("TaiKhoan",
                new TaiKhoanDTO { TenDangNhap = draft.Username, MatKhau = draft.Password, KhachHangId = khachHang.Id });
            return taiKhoan != null;
        }
    }
}
