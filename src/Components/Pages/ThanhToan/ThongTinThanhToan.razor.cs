/*
 * Checkout page component that turns the items a customer picked into an online order. After the
 * first render it reads the customer id, the selected items and any pending order from browser
 * localStorage, then loads the customer, their addresses, the payment methods and the cart from
 * the API. HandleSubmit validates the form and builds the order. For cash on delivery it saves the
 * order at once through ConfirmOrder, which posts the header and its detail lines and removes
 * matching cart entries; for VNPay it stores the order in localStorage and redirects to the
 * payment URL. The Safe helpers do nothing once Dispose has set _disposed, and they swallow
 * interop errors.
 */
using API.Models;
using API.Models.DTO;
using API.Models.ViewModels.BanHang;
using AutoMapper;
using JollyWeb.Service;
using JollyWeb.Service.IService;
using JollyWeb.ViewModel;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Text.Json;
namespace JollyWeb.Components.Pages.ThanhToan
{
    public partial class ThongTinThanhToan : ComponentBase, IDisposable
    {
        [Inject] private IVnPayService vnPayService { get; set; }
        [Inject] IMapper _mapper { get; set; }
        [Inject] private IHoaDonService HoaDonService { get; set; }
        [Inject] private IKhachHangService apiService { get; set; }
        [Inject] private IJSRuntime JS { get; set; }
        [Inject] private IChiTietMonAnService ChiTietMonAnService { get; set; }
        [Inject] NavigationManager Nav { get; set; }
        [Inject] API.HeThong.IHeThong.IXuLyDiaChi xuLyDiaChi { get; set; }

        private CheckoutModel checkoutModel = new CheckoutModel();
        private string discountCode = "";
        private int shippingFee = 34000;
        private string successMessage = "";
        private string infoMessage = "";
        private List<DiaChiNhap> TinhThanh = new();
        private List<DiaChiNhap> HuyenXa = new();
        private List<DiaChiNhap> XaPhuong = new();
        private List<GioHangDTO> cartItems = new();
        private List<HinhThucThanhToanDTO> hinhThucThanhToanDTOs = new();
        //hiển thị ChiTietMonAn
        private List<ChiTietMonAnDTO> chiTietMonAnList = new();
        private KhachHangDTO khachHang = new();
        private List<DiaChi> diaChis = new();
        private bool isLoading = true;
        private int discountAmount = 0;
        private bool IsAddressModalVisible = false;
        /// <summary>
        /// Customer id read from localStorage. It filters addresses and the cart and becomes
        /// KhachHangId on the order; when it is empty, LoadServerData loads nothing.
        /// </summary>
        public string Id = "";
        private HoaDonDTO hoadon = new HoaDonDTO();
        string Tinh = "";
        string Huyen = "";
        string Phuong = "";
        private DateTime deliveryDate;
        /// <summary>
        /// Makes sure the localStorage reads and server loads run only once, even if another first
        /// render happens.
        /// </summary>
        private bool _hasInitialized = false;
        /// <summary>
        /// Set by Dispose; ConfirmOrder and every Safe helper check it so no JS or navigation call
        /// is made on a dead component.
        /// </summary>
        private bool _disposed = false;

        protected override void OnInitialized()
        {
            // The delivery date is fixed when the component initializes, three days from the
            // current local time.
            deliveryDate = DateTime.Now.AddDays(3);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // localStorage is reached through JS interop, which Blazor only allows once the
            // component has rendered, so loading happens here rather than in OnInitialized.
            if (firstRender && !_hasInitialized)
            {
                try
                {

                    Id = await JS.InvokeAsync<string>("localStorage.getItem", "KhachHangId");
                    //lấy chi tiết
                    string? json = await JS.InvokeAsync<string>("localStorage.getItem", "checkoutItems");
                    if (!string.IsNullOrEmpty(json))
                    {
                        try
                        {
                            // If the JSON is bad or deserializes to null, the list is left empty,
                            // and ValidateCheckout will then refuse submission with a "no
                            // products" warning.
                            chiTietMonAnList = JsonSerializer.Deserialize<List<ChiTietMonAnDTO>>(json) ?? new();
                        }
                        catch
                        {
                            chiTietMonAnList = new();
                        }
                    }

                    // pendingOrder is written by HandleSubmit before the VNPay redirect and
                    // restored here into hoadon; a malformed value is ignored and hoadon keeps its
                    // default.
                    string? pendingOrderJson = await JS.InvokeAsync<string?>("localStorage.getItem", "pendingOrder");
                    if (!string.IsNullOrEmpty(pendingOrderJson))
                    {
                        try
                        {
                            var hoaDon = JsonSerializer.Deserialize<HoaDonDTO>(pendingOrderJson);
                            if (hoaDon != null)
                            {
                                hoadon = hoaDon;
                            }
                        }
                        catch { }
                    }
                    await LoadServerData();

                    _hasInitialized = true;
                    // Changes made in OnAfterRenderAsync do not trigger a re-render on their own,
                    // so the page is refreshed explicitly.
                    StateHasChanged();
                }
                catch (JSDisconnectedException)
                {

                }
            }
        }

        protected override async Task OnInitializedAsync()
        {
            // Province tree parsed from a file; HandleAddressSelected walks its Con children to
            // fill the district and ward lists.
            TinhThanh = await xuLyDiaChi.ParseDiaChiAsync("wwwroot/Files/ThanhPho.txt");
        }

        private async Task LoadServerData()
        {
            try
            {
                // With no customer id every fetch is skipped, but the finally block still clears
                // isLoading.
                if (!string.IsNullOrEmpty(Id))
                {
                    // The whole customer list is fetched and filtered on the client by Id; no
                    // match leaves an empty KhachHangDTO.
                    var khachHangs = await apiService.GetAll();

                    if (khachHangs != null)
                    {
                        khachHang = khachHangs.FirstOrDefault(x => x.Id == Id) ?? new KhachHangDTO();

                        // Name fallback example: HoTen blank, Ho "Nguyen", Ten "An" gives "Nguyen
                        // An"; if both parts are empty, Trim leaves "".
                        checkoutModel.FullName = string.IsNullOrWhiteSpace(khachHang.HoTen)
                            ? (khachHang.Ho + " " + khachHang.Ten).Trim()
                            : khachHang.HoTen;

                        checkoutModel.PhoneNumber = khachHang.Sdt ?? "";
                    }

                    var allDiaChis = await apiService.GetAsync<List<DiaChi>>("DiaChi");
                    diaChis = allDiaChis?.Where(x => x.KhachHangId == Id).ToList() ?? new();

                    var hinhThucs = await apiService.GetAsync<List<HinhThucThanhToanDTO>>("HinhThucThanhToan");
                    if (hinhThucs != null)
                    {
                        hinhThucThanhToanDTOs = hinhThucs;
                    }

                    var gioHangs = await apiService.GetAsync<List<GioHangDTO>>("GioHang");
                    if (gioHangs != null)
                    {
                        // Only this customer's cart rows are kept; ConfirmOrder uses them to
                        // delete what was ordered.
                        cartItems = gioHangs.Where(x => x.KhachHangid == Id).ToList();
                    }
                    else
                    {
                        cartItems = new List<GioHangDTO>();
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are only logged, so the page shows whatever was loaded before the
                // failure.
                Console.WriteLine("Lỗi khi LoadServerData: " + e.Message);
            }
            finally
            {
                isLoading = false;
            }
        }

        private void SelectPayment(string paymentType)
        {
            // HandleSubmit recognises only "cod" and "vnpay"; any other non-empty value passes
            // validation but triggers neither branch.
            checkoutModel.PaymentMethod = paymentType;
            StateHasChanged();
        }

        private async Task ConfirmOrder()
        {
            if (_disposed) return;

            try
            {
                // The DTO is mapped to the entity before posting; the returned Id links each
                // detail line and the status history entry.
                var result = await apiService.PostAsync<HoaDon, HoaDon>("HoaDon", _mapper.Map<HoaDon>(hoadon));

                if (result != null)
                {
                    await HoaDonService.LichSuTrangThai(result.Id, result.TrangThai, "Hóa đơn online");
                    foreach (var item in chiTietMonAnList)
                    {
                        HoaDonChiTietDTO hoaDonCTITemp = new HoaDonChiTietDTO();
                        hoaDonCTITemp.ChiTietMonAnId = item.Id;
                        hoaDonCTITemp.HoaDonId = result.Id;
                        hoaDonCTITemp.Soluong = item.SoLuongDat;
                        // Line total is unit price times quantity, e.g. GiaBan 50000 and
                        // SoLuongDat 2 give ThanhTien 100000.
                        hoaDonCTITemp.ThanhTien = item.GiaBan * item.SoLuongDat;

                        var hoaDonCTIResult = await apiService
                            .PostAsync<HoaDonChiTiet, HoaDonChiTiet>("HoaDonChiTiet", _mapper.Map<HoaDonChiTiet>(hoaDonCTITemp));

                        // Returning here leaves the order header and earlier lines saved, keeps
                        // the localStorage keys and skips the final navigation.
                        if (hoaDonCTIResult == null)
                        {
                            await SafeSwal("warning", "Thất bại", "Thêm chi tiết hóa đơn thất bại.");
                            return;
                        }

                        // The cart row is matched by ChiTietMonAnId and only the first match is
                        // deleted; items not in the cart are simply not removed.
                        var giohangTemp = cartItems.FirstOrDefault(x => x.ChiTietMonAnId == item.Id);
                        if (giohangTemp != null)
                        {
                            await apiService.DeleteAsync<string>("GioHang", giohangTemp.Id);
                        }
                    }

                    await SafeSwal("success", "Thành công", "Đơn hàng đã được ghi nhận.");

                    // The stored order and items are cleared only after every detail line
                    // succeeded.
                    await SafeLocalStorageRemove("pendingOrder");
                    await SafeLocalStorageRemove("checkoutItems");
                }
                else
                {
                    await SafeSwal("warning", "Lỗi!", "Có lỗi khi lưu đơn hàng.");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[POST] Exception on HoaDon: " + ex.Message);
                await SafeSwal("error", "Lỗi", "Có lỗi khi lưu đơn hàng.");
            }

            // Runs after success, a null result or an exception, but not after the early return
            // for a failed detail line; forceLoad reloads the app from the home page.
            await SafeNavigateTo("/", forceLoad: true);
        }

        private async Task SafeSwal(string icon, string title, string text)
        {
            if (_disposed) return;
            try
            {
                // The anonymous object is serialized into the SweetAlert2 options, with property
                // names icon, title and text.
                await JS.InvokeVoidAsync("Swal.fire", new { icon, title, text });
            }
            catch (JSDisconnectedException) { }
            catch (Exception) { }
        }

        private async Task SafeLocalStorageRemove(string key)
        {
            if (_disposed) return;
            try
            {
                await JS.InvokeVoidAsync("localStorage.removeItem", key);
            }
            catch (JSDisconnectedException) { }
            catch (Exception) { }
        }

        private async Task SafeLocalStorageSetString(string key, string value)
        {
            if (_disposed) return;
            try
            {
                await JS.InvokeVoidAsync("localStorage.setItem", key, value);
            }
            catch (JSDisconnectedException) { }
            catch (Exception) { }
        }

        /// <summary>
        /// NavigateTo is synchronous; the method is async only to match the other helpers and
        /// completes immediately.
        /// </summary>
        private async Task SafeNavigateTo(string url, bool forceLoad = false)
        {
            if (_disposed) return;
            try
            {
                Nav.NavigateTo(url, forceLoad);
            }
            catch (JSDisconnectedException) { }
            catch (Exception) { }
        }

        /// <summary>
        /// Sums price times quantity over the selected items, e.g. 30000×2 plus 45000×1 gives
        /// 105000; shippingFee and discountAmount are not added.
        /// </summary>
        private decimal TotalAmount => chiTietMonAnList.Sum(item => item.GiaBan * item.SoLuongDat);

        private async Task HandleSubmit()
        {
            var isValid = await ValidateCheckout();
            if (!isValid)
            {
                return;
            }

            // A new order replaces any restored pendingOrder. Both total fields get the same
            // TotalAmount, and the address is joined as specific, ward, district, province.
            hoadon = new HoaDonDTO()
            {
                KhachHangId = Id,
                LoaiHoaDon = "Online",
                TrangThai = "Chờ xác nhận",
                TongTien = TotalAmount,
                TongTienSauKhiGiam = TotalAmount,
                GhiChu = checkoutModel.Notes,
                DiaChi = $"{checkoutModel.SpecificAddress}, {checkoutModel.Ward}, {checkoutModel.District}, {checkoutModel.Province}"
            };

            if (checkoutModel.PaymentMethod == "cod")
            {
                // The payment method is found by exact name; if it is absent, HinhThucThanhToanId
                // keeps its default and the order is still posted.
                var codMethod = hinhThucThanhToanDTOs.FirstOrDefault(x => x.Ten == "Tiền mặt");
                if (codMethod != null)
                {
                    hoadon.HinhThucThanhToanId = codMethod.Id;
                }
                await ConfirmOrder();
            }
            else if (checkoutModel.PaymentMethod == "vnpay")
            {
                var vnpayMethod = hinhThucThanhToanDTOs.FirstOrDefault(x => x.Ten == "VNPay");
                if (vnpayMethod != null)
                {
                    hoadon.HinhThucThanhToanId = vnpayMethod.Id;
                }

                // The order is kept in localStorage because the full-page redirect to VNPay
                // discards this component's state.
                string hoaDonJson = JsonSerializer.Serialize(hoadon);
                await SafeLocalStorageSetString("pendingOrder", hoaDonJson);

                // The current time in ticks gives each submission a different reference number for
                // the payment request.
                string orderId = DateTime.Now.Ticks.ToString();
                // The VNPay amount is the same TotalAmount stored on the order.
                var paymentUrl = vnPayService.CreatePaymentUrl(TotalAmount, orderId, "Thanh toán hóa đơn Jolly", null, "vn");

                await SafeNavigateTo(paymentUrl, forceLoad: true);
            }

            // Re-renders in case the COD path failed without leaving the page.
            StateHasChanged();
        }

        private async Task<bool> ValidateCheckout()
        {
            if (chiTietMonAnList == null || chiTietMonAnList.Count == 0)
            {
                await SafeSwal("warning", "Chưa thêm sản phẩm", "Đơn hàng chưa được thêm sản phẩm.");
                return false;
            }

            if (string.IsNullOrWhiteSpace(checkoutModel.FullName))
            {
                await SafeSwal("warning", "Thiếu dữ liệu", "Họ và tên là bắt buộc.");
                return false;
            }
            if (string.IsNullOrWhiteSpace(checkoutModel.PhoneNumber))
            {
                await SafeSwal("warning", "Thiếu dữ liệu", "Số điện thoại là bắt buộc.");
                return false;
            }
            // Digits only, 9 to 11 of them: "0912345678" passes, while "+84912345678" or a number
            // with spaces fails.
            if (!System.Text.RegularExpressions.Regex.IsMatch(checkoutModel.PhoneNumber ?? "", @"^\d{9,11}$"))
            {
                await SafeSwal("warning", "Không hợp lệ", "Số điện thoại không hợp lệ (9–11 chữ số).");
                return false;
            }
            // Ward, district and province are all required because they are concatenated into the
            // order's DiaChi string.
            if (string.IsNullOrWhiteSpace(checkoutModel.Province) ||
                string.IsNullOrWhiteSpace(checkoutModel.District) ||
                string.IsNullOrWhiteSpace(checkoutModel.Ward))
            {
                await SafeSwal("warning", "Thiếu dữ liệu", "Chưa chọn đầy đủ tỉnh/thành phố, quận/huyện, xã/phường.");
                return false;
            }
            if (string.IsNullOrWhiteSpace(checkoutModel.SpecificAddress))
            {
                await SafeSwal("warning", "Thiếu dữ liệu", "Vui lòng nhập địa chỉ cụ thể.");
                return false;
            }
            if (string.IsNullOrWhiteSpace(checkoutModel.PaymentMethod))
            {
                await SafeSwal("warning", "Thiếu dữ liệu", "Chưa chọn phương thức thanh toán.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fills the cascading lists from a saved address: the province name selects its districts,
        /// the district name selects its wards. If a name is not in the tree, the list below
        /// becomes empty, but the model still gets the saved text.
        /// </summary>
        private void HandleAddressSelected(DiaChi diaChi)
        {
            Tinh = diaChi.Tinh;
            checkoutModel.Province = Tinh;

            var XPMP = TinhThanh.FirstOrDefault(t => t.Ten == Tinh);
            HuyenXa = XPMP?.Con ?? new();
            Huyen = diaChi.QuanHuyen;
            checkoutModel.District = Huyen;

            var Huyen1 = HuyenXa.FirstOrDefault(h => h.Ten == Huyen);
            XaPhuong = Huyen1?.Con ?? new();
            Phuong = diaChi.XaPhuong;
            checkoutModel.Ward = Phuong;
            checkoutModel.SpecificAddress = diaChi.DiaChiCuThe;
        }

        public void Dispose()
        {
            // Only raises the flag; no resources are released and pending awaits continue but skip
            // further interop.
            _disposed = true;
        }

    }
}
