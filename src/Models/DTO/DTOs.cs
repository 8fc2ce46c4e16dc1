/*
 * Shapes of the JSON exchanged with the backend: dishes and their variants, cart lines, payment
 * methods, invoices and invoice lines, customers and accounts. GioHangDTO, HoaDonDTO and
 * HoaDonChiTietDTO are also the base classes of the stored models. ChiTietMonAnService.GetAll
 * overwrites a variant's Ten and Mota with its dish's.
 */
namespace API.Models.DTO
{
    public class AnhDTO
    {
        public string DuongDan { get; set; }
    }

    public class MonAnDTO
    {
        public string Id { get; set; }
        public string Ten { get; set; }
        public string? Mota { get; set; }
    }

    public class ChiTietMonAnDTO
    {
        public string Id { get; set; }
        public string MonAnId { get; set; }
        public string Ten { get; set; }
        public string? Mota { get; set; }
        public string LoaiVi { get; set; }
        public string KichCo { get; set; }
        public string NguyenLieu { get; set; }
        public decimal Gia { get; set; }
        /// <summary>
        /// Counts only when above zero and below Gia: with Gia 40000, a GiaGiam of 35000 sells at
        /// 35000, and a GiaGiam of 0 or 45000 sells at 40000.
        /// </summary>
        public decimal GiaGiam { get; set; }
        // The price the customer pays: the sale price when there is one, as the product page shows it.
        public decimal GiaBan => GiaGiam > 0 && GiaGiam < Gia ? GiaGiam : Gia;
        public int Soluong { get; set; }
        public bool TrangThai { get; set; }
        public List<AnhDTO> DanhSachAnh { get; set; } = new();
        public int SoLuongDat { get; set; }
    }

    public class GioHangDTO
    {
        public string Id { get; set; }
        public string ChiTietMonAnId { get; set; }
        /// <summary>
        /// Under the default camel-case web JSON naming this goes out as "khachHangid", the key the
        /// tests read, so renaming the property changes that key.
        /// </summary>
        public string KhachHangid { get; set; }
        public int Soluong { get; set; }
        /// <summary>
        /// Line total: the tests expect 2 of a 60000 variant to post 120000.
        /// </summary>
        public decimal TongGia { get; set; }
    }

    public class HinhThucThanhToanDTO
    {
        public string Id { get; set; }
        public string Ten { get; set; }
    }

    public class HoaDonDTO
    {
        public string KhachHangId { get; set; }
        public string LoaiHoaDon { get; set; }
        public string TrangThai { get; set; }
        public decimal TongTien { get; set; }
        public decimal TongTienSauKhiGiam { get; set; }
        public string? GhiChu { get; set; }
        public string DiaChi { get; set; }
        public string? HinhThucThanhToanId { get; set; }
    }

    public class HoaDonChiTietDTO
    {
        public string ChiTietMonAnId { get; set; }
        public string HoaDonId { get; set; }
        public int Soluong { get; set; }
        public decimal ThanhTien { get; set; }
    }

    public class KhachHangDTO
    {
        public string Id { get; set; }
        public string? HoTen { get; set; }
        public string? Ho { get; set; }
        public string? Ten { get; set; }
        public string? Sdt { get; set; }
    }

    public class NguoiDungDTO
    {
    }

    public class TaiKhoanDTO
    {
        public string TenDangNhap { get; set; }
        public string? MatKhau { get; set; }
        public string KhachHangId { get; set; }
    }
}
