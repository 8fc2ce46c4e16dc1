namespace API.Models
{
    public class GioHang
    {
        public string Id { get; set; }
        public string ChiTietMonAnId { get; set; }
        public string KhachHangid { get; set; }
        public int Soluong { get; set; }
        public decimal TongGia { get; set; }
    }

    public class HoaDon
    {
        public string Id { get; set; }
        public string KhachHangId { get; set; }
        public string LoaiHoaDon { get; set; }
        public string TrangThai { get; set; }
        public decimal TongTien { get; set; }
        public decimal TongTienSauKhiGiam { get; set; }
        public string? GhiChu { get; set; }
        public string DiaChi { get; set; }
        public string? HinhThucThanhToanId { get; set; }
    }

    public class HoaDonChiTiet
    {
        public string Id { get; set; }
        public string ChiTietMonAnId { get; set; }
        public string HoaDonId { get; set; }
        public int Soluong { get; set; }
        public decimal ThanhTien { get; set; }
    }

    public class DiaChi
    {
        public string KhachHangId { get; set; }
        public string Tinh { get; set; }
        public string QuanHuyen { get; set; }
        public string XaPhuong { get; set; }
        public string DiaChiCuThe { get; set; }
        public bool TrangThai { get; set; }
    }
}
