/*
 * AutoMapper profile mapping cart, invoice and invoice-line DTOs onto the stored models that
 * extend them.
 */
using API.Models;
using API.Models.DTO;
using AutoMapper;

namespace JollyWeb
{
    public class MappingConfig : Profile
    {
        public MappingConfig()
        {
            CreateMap<GioHangDTO, GioHang>();
            CreateMap<HoaDonDTO, HoaDon>();
            CreateMap<HoaDonChiTietDTO, HoaDonChiTiet>();
        }
    }
}
