/*
 * Adds the chosen dish variant to the current customer's cart through the API. AddToCart first
 * clamps the requested quantity to the variant's stock, then loads all cart rows and keeps this
 * customer's. If a row for the same variant exists, its quantity is merged and capped, its total
 * recomputed and the row sent with PUT; otherwise a new row is sent with POST. The outcome is
 * shown in a browser alert and the dialog closes, while an empty Id opens the login modal instead.
 */
using API.Models;
using API.Models.DTO;
using AutoMapper;
using JollyWeb.Components;
using JollyWeb.Service.IService;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Net.Http.Json;

namespace JollyWeb.Components.Pages.SanPham
{
    public partial class ThemVaoGio
    {
        [Inject] private IMapper _mapper { get; set; }
        [Inject] private IApiService apiService { get; set; }
        [Inject] private IChiTietMonAnService ChiTietMonAn { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }

        private async Task AddToCart()
        {
            if (selectedChiTiet != null)
            {
                if (!string.IsNullOrEmpty(Id))
                {
                    // Keeps the quantity between 1 and stock, e.g. 0 with stock 5 becomes 1 and 8
                    // becomes 5; with stock 0 the outer Max still yields 1.
                    selectedQuantity = Math.Max(1, Math.Min(selectedQuantity, selectedChiTiet.Soluong));
                    // Lấy giỏ hàng
                    var gioHangs = await apiService.GetAsync<List<GioHangDTO>>("GioHang");
                    // The endpoint returns every customer's cart rows, so they are filtered by Id
                    // here.
                    cartItems = gioHangs.Where(x => x.KhachHangid == Id).ToList() ?? new List<GioHangDTO>();

                    // Tìm mục giống hệt (MonAn + ChiTietMonAn)
                    var existingItem = cartItems.FirstOrDefault(c =>
                        c.ChiTietMonAnId == selectedChiTiet.Id);

                    if (existingItem != null)
                    {
                        // Merging can exceed stock, e.g. 3 already in cart plus 4 with stock 5
                        // gives 7, which the next check caps to 5.
                        int newQuantity = existingItem.Soluong + selectedQuantity;
                        if (newQuantity > selectedChiTiet.Soluong)
                        {
                            newQuantity = selectedChiTiet.Soluong;
                        }

                        existingItem.Soluong = newQuantity;
                        // The total is recomputed from the whole merged quantity rather than
                        // incremented, so it stays quantity times unit price.
                        existingItem.TongGia = existingItem.Soluong * selectedChiTiet.GiaBan;
                        var success = await apiService.PutAsync("GioHang", _mapper.Map<GioHang>(existingItem));
                        // Only a successful update shows an alert.
                        if (success)
                        {
                            await JSRuntime.InvokeVoidAsync("alert",
                                $"Đã cập nhật giỏ hàng: {existingItem.Soluong} sản phẩm {ProductName} ({selectedChiTiet.LoaiVi} {selectedChiTiet.KichCo} {selectedChiTiet.NguyenLieu})");
                        }
                    }
                    else
                    {
                        // Thêm mục mới
                        var cartItem = new GioHangDTO
                        {
                            ChiTietMonAnId = selectedChiTiet.Id,
                            Soluong = selectedQuantity,
                            KhachHangid = Id,
                            TongGia = selectedChiTiet.GiaBan * selectedQuantity
                        };

                        var result =
                            await apiService.PostAsync<GioHang, GioHang>("GioHang", _mapper.Map<GioHang>(cartItem));
                        // A null result from the POST is treated as failure.
                        if (result != null)
                        {
                            await JSRuntime.InvokeVoidAsync("alert",
                                $"Đã thêm {selectedQuantity} {ProductName} ({selectedChiTiet.LoaiVi} {selectedChiTiet.KichCo} {selectedChiTiet.NguyenLieu}) vào giỏ hàng!");
                        }
                        else
                        {
                            await JSRuntime.InvokeVoidAsync("alert", "Lỗi khi thêm vào giỏ hàng!");
                        }
                    }

                    // Runs after both the update and the add branch, whether or not the API call
                    // succeeded.
                    Close();
                }
                else
                {
                    // An empty Id is treated as not signed in.
                    ShowAuthModal("login");
                }
            }
        }
    }
}
