/*
 * Handles the return from VNPay at /payment-result: it reads the vnp_* query values, shows a
 * success, failure or error card, and sends the user back to the home page after three seconds.
 * OnInitialized sets status and orderId from the query before the first render. After that render,
 * OnAfterRenderAsync reads the customer id, the checked-out items and the pending order from
 * browser localStorage, then checks the query again. When the signature is valid and vnp_Amount
 * matches the item total, it calls ConfirmOrder, which creates the order and its detail lines and
 * removes the bought items from the cart.
 */
using API.Models;
using API.Models.DTO;
using AutoMapper;
using Blazored.LocalStorage;
using JollyWeb.Components.Layout;
using JollyWeb.Service.IService;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System.Text.Json;
using System.Web;

namespace JollyWeb.Components.Pages.ThanhToan
{
    [Layout(typeof(LoginLayout))]
    [Route("/payment-result")]
    public class Payment : ComponentBase
    {
        [Inject] private IMapper _mapper { get; set; }
        [Inject] private IHoaDonService HoaDonService { get; set; }
        [Inject] private IKhachHangService apiService { get; set; }
        [Inject] private IJSRuntime JS { get; set; }
        [Inject] private ILocalStorageService LocalStorage { get; set; }
        [Inject] private NavigationManager Nav { get; set; }
        [Inject] private IVnPayService vnPayService { get; set; }

        /// <summary>
        /// Both parameters are overwritten from the query string in OnInitialized and again in
        /// OnAfterRenderAsync, so any values passed in by a parent do not last.
        /// </summary>
        [Parameter] public string status { get; set; }
        [Parameter] public string orderId { get; set; }

        private List<GioHangDTO> cartItems = new();
        private List<ChiTietMonAnDTO> chiTietMonAnList = new();
        private HoaDonDTO hoadon = new();
        /// <summary>
        /// Customer id read from the localStorage key KhachHangId; it tags the new order and
        /// selects this customer's cart rows.
        /// </summary>
        public string? Id = "";
        /// <summary>
        /// Guards the localStorage reading and the order confirmation so they run at most once per
        /// component instance.
        /// </summary>
        private bool _hasInitialized = false;

        /// <summary>
        /// Sum of price times quantity over the items read from checkoutItems; e.g. two items at
        /// 50000 and one at 30000 give 130000. It is zero until OnAfterRenderAsync loads the list.
        /// </summary>
        private decimal TotalAmount =>
            chiTietMonAnList.Sum(item => item.GiaBan * item.SoLuongDat);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<link href=\"css/Payment.css\" rel=\"stylesheet\">");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "payment-result-container");

            // Any status other than success or fail, including null, shows the generic error card.
            if (status == "success")
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "payment-status-card success");
                builder.AddMarkupContent(5, "<span class=\"status-icon\">✅</span>");
                builder.AddMarkupContent(6, "<p class=\"success-message\">Thanh toán thành công!</p>");
                RenderOrderId(builder, 7);
                builder.AddMarkupContent(8, "<p>⏳ Bạn sẽ được chuyển về trang bán hàng trong 3 giây...</p>");
                builder.CloseElement();
            }
            else if (status == "fail")
            {
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "payment-status-card fail");
                builder.AddMarkupContent(11, "<span class=\"status-icon\">❌</span>");
                builder.AddMarkupContent(12, "<p class=\"fail-message\">Thanh toán thất bại!</p>");
                RenderOrderId(builder, 13);
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(14,
                    "<div class=\"payment-status-card error\"><span class=\"status-icon\">⚠</span>" +
                    "<p class=\"error-message\">Có lỗi xảy ra khi xác thực thanh toán</p></div>");
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Writes nothing when orderId is empty; the region lets the success and failure cards
        /// reuse the same inner sequence numbers.
        /// </summary>
        private void RenderOrderId(RenderTreeBuilder builder, int sequence)
        {
            if (string.IsNullOrEmpty(orderId))
            {
                return;
            }

            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "order-id");
            builder.AddContent(2, "Mã đơn hàng: #");
            builder.AddContent(3, orderId);
            builder.CloseElement();
            builder.CloseRegion();
        }

        protected override async Task OnInitializedAsync() { }

        protected override void OnInitialized()
        {
            // Runs before the first render, so the card matches the query at once. Success needs
            // both status codes equal to "00" and a valid signature; anything else counts as
            // failure. Either way, a delayed navigation to / is started without being awaited.
            var uri = Nav.ToAbsoluteUri(Nav.Uri);
            var query = HttpUtility.ParseQueryString(uri.Query);

            var vnp_TransactionStatus = query["vnp_TransactionStatus"];
            var vnp_ResponseCode = query["vnp_ResponseCode"];
            orderId = query["vnp_TxnRef"];

            if (vnp_TransactionStatus == "00" && vnp_ResponseCode == "00" && vnPayService.ValidateSignature(query))
            {
                status = "success";
                _ = Task.Run(async () =>
                {
                    await Task.Delay(3000);
                    Nav.NavigateTo("/", forceLoad: false, replace: false);
                });
            }
            else
            {
                status = "fail";
                _ = Task.Run(async () =>
                {
                    await Task.Delay(3000);
                    Nav.NavigateTo("/", forceLoad: false, replace: false);
                });
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // JS interop is used only after the first render, when the browser is reachable. A
            // missing localStorage key comes back null, which leaves the item list and pending
            // order at their empty defaults.
            if (firstRender && !_hasInitialized)
            {
                try
                {
                    // Lấy dữ liệu từ localStorage
                    Id = await JS.InvokeAsync<string>("localStorage.getItem", "KhachHangId");
                    string? tempItem = await JS.InvokeAsync<string>("localStorage.getItem", "checkoutItems");
                    if (!string.IsNullOrEmpty(tempItem))
                    {
                        chiTietMonAnList = JsonSerializer.Deserialize<List<ChiTietMonAnDTO>>(tempItem) ?? new();
                    }
                    string? pendingOrderJson = await JS.InvokeAsync<string>("localStorage.getItem", "pendingOrder");
                    if (!string.IsNullOrEmpty(pendingOrderJson))
                    {
                        hoadon = JsonSerializer.Deserialize<HoaDonDTO>(pendingOrderJson) ?? new();
                    }

                    // Xử lý query parameters sau khi render hoàn tất
                    var uri = Nav.ToAbsoluteUri(Nav.Uri);
                    var query = HttpUtility.ParseQueryString(uri.Query);

                    var vnp_TransactionStatus = query["vnp_TransactionStatus"];
                    var vnp_ResponseCode = query["vnp_ResponseCode"];
                    orderId = query["vnp_TxnRef"];

                    // Repeats the success test from OnInitialized, because ConfirmOrder needs the
                    // localStorage data that has only now been loaded.
                    if (vnp_TransactionStatus == "00" && vnp_ResponseCode == "00" && vnPayService.ValidateSignature(query))
                    {
                        status = "success";
                        // Confirm order, once, for the amount that was paid
                        if (query["vnp_Amount"] == ((long)(TotalAmount * 100)).ToString())
                        {
                            await ConfirmOrder();
                        }
                        // Navigate after delay
                        await Task.Delay(3000);
                        // forceLoad reloads the page from the server instead of navigating on the
                        // client.
                        Nav.NavigateTo("/", forceLoad: true);


                    }
                    else
                    {
                        status = "fail";
                        await Task.Delay(3000);
                        Nav.NavigateTo("/", forceLoad: true);
                    }

                    // Marks the work as done and re-renders so the card reflects the status set
                    // above.
                    _hasInitialized = true;
                    StateHasChanged();
                }
                catch (JSDisconnectedException)
                {
                }
            }
        }

        /// <summary>
        /// Creates the order and its lines from the data loaded in OnAfterRenderAsync. The order is
        /// posted first because each detail line needs its Id, and a status-history entry is then
        /// recorded. Each item gets one line with ThanhTien = GiaBan × SoLuongDat, and the
        /// customer's matching cart row, if any, is deleted. The localStorage keys are removed only
        /// after every line succeeds, so a failed line returns early with a warning and leaves them
        /// in place.
        /// </summary>
        private async Task ConfirmOrder()
        {
            // Both totals equal TotalAmount, so no discount is applied; the note, address and
            // payment method come from the pending order.
            var addOrderDTO = new HoaDonDTO
            {
                KhachHangId = Id,
                LoaiHoaDon = "Online",
                TrangThai = "Chờ xác nhận",
                TongTien = TotalAmount,
                TongTienSauKhiGiam = TotalAmount,
                GhiChu = hoadon.GhiChu,
                DiaChi = hoadon.DiaChi,
                HinhThucThanhToanId = hoadon.HinhThucThanhToanId
            };

            try
            {
                var hoaDonResult = await apiService.PostAsync<HoaDon, HoaDon>(
                    "HoaDon", _mapper.Map<HoaDon>(addOrderDTO));

                // A null result ends here with no message and leaves localStorage untouched.
                if (hoaDonResult != null)
                {
                    await HoaDonService.LichSuTrangThai(hoaDonResult.Id, hoaDonResult.TrangThai, "Hóa đơn online");
                    foreach (var item in chiTietMonAnList)
                    {
                        var hoaDonChiTietDTO = new HoaDonChiTietDTO
                        {
                            ChiTietMonAnId = item.Id,
                            HoaDonId = hoaDonResult.Id,
                            Soluong = item.SoLuongDat,
                            ThanhTien = item.GiaBan * item.SoLuongDat
                        };

                        var hoaDonChiTietResult = await apiService.PostAsync<HoaDonChiTiet, HoaDonChiTiet>(
                            "HoaDonChiTiet", _mapper.Map<HoaDonChiTiet>(hoaDonChiTietDTO));

                        if (hoaDonChiTietResult == null)
                        {
                            await SafeSwal("warning", "Thất bại", "Thêm chi tiết hóa đơn thất bại.");
                            return;
                        }
                        // The full cart list is fetched once per item and narrowed to this
                        // customer before looking up the row for the current item.
                        var result = await apiService.GetAsync<List<GioHangDTO>>("GioHang");
                        cartItems = result?.Where(x => x.KhachHangid == Id)?.ToList() ?? new List<GioHangDTO>();
                        var cartItem = cartItems.FirstOrDefault(x => x.ChiTietMonAnId == item.Id);
                        if (cartItem is not null)
                        {
                            await apiService.DeleteAsync<string>("GioHang", cartItem.Id);
                        }

                    }
                    await LocalStorage.RemoveItemAsync("pendingOrder");
                    await LocalStorage.RemoveItemAsync("checkoutItems");
                }
            }
            catch (Exception ex)
            {
                // Any exception from the API calls is shown to the user as an error dialog
                // carrying its message.
                await SafeSwal("error", "Exception", ex.Message);
            }
        }

        /// <summary>
        /// Shows a SweetAlert dialog through JS interop and ignores JSDisconnectedException, which
        /// is thrown when the browser connection is already gone, for example after the page has
        /// navigated away.
        /// </summary>
        private async Task SafeSwal(string icon, string title, string text)
        {
            try
            {
                await JS.InvokeVoidAsync("Swal.fire", new { icon, title, text });
            }
            catch (JSDisconnectedException) { }
        }
    }
}
