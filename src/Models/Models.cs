using API.Models.DTO;

namespace API.Models
{
    // The stored records carry what their DTOs carry; the backend gives them their ids.
    public class GioHang : GioHangDTO
    {
    }

    public class HoaDon : HoaDonDTO
    {
        public string Id { get; set; }
    }

    public class HoaDonChiTiet : HoaDonChiTietDTO
    {
        public string Id { get; set; }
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
