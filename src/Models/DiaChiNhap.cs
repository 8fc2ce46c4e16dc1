namespace API.Models.ViewModels.BanHang
{
    // One place of the address file: a province, district or ward, with the places inside it.
    public class DiaChiNhap
    {
        public string Ten { get; set; }
        public List<DiaChiNhap> Con { get; set; } = new();
    }
}
