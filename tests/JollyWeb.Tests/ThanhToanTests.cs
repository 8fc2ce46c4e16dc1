/*
 * Drives the app's cart, checkout and payment-return pages against a new pair of hosts per test,
 * and asserts on Kho tables, browser storage, recorded JS calls and Nav.Uri. The helpers add cart
 * rows for customer "kh1", walk from the cart to checkout, pick the first saved address, and sign
 * query strings with the configured secret. The cart page stores "checkoutItems" and navigates to
 * checkout. From there a cash order is written at once, while the VNPay method stores
 * "pendingOrder" and navigates to the gateway. The return page is expected to create that pending
 * order after a signed success, and to create nothing on a failure code or a missing hash.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Web;
using API.Models.DTO;
using Bunit;
using JollyWeb.Components.Pages;
using JollyWeb.Components.Pages.ThanhToan;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace JollyWeb.Tests;

public class ThanhToanTests
{
    /// <summary>
    /// tongGia is the line total: 2 units at 120000 come back from the cart page as unit price
    /// 60000.
    /// </summary>
    private static void PutInCart(Shop shop, string chiTietMonAnId, int soluong, decimal tongGia) =>
        shop.Kho.Them("GioHang", new JsonObject { ["chiTietMonAnId"] = chiTietMonAnId, ["khachHangid"] = "kh1", ["soluong"] = soluong, ["tongGia"] = tongGia });

    // Two lines in the sample customer's cart, taken from the cart page to the checkout page.
    private static IRenderedComponent<ThongTinThanhToan> Checkout(Shop shop)
    {
        // These two line totals give 120000 + 65000 = 185000, the order total asserted for cash
        // and, times 100, the 18500000 vnp_Amount for VNPay.
        PutInCart(shop, "12", 2, 120000);
        PutInCart(shop, "14", 1, 65000);
        // Cart lines load asynchronously, so the test waits for the checkout button before
        // clicking it.
        var cart = shop.Render<XemGioHang>();
        cart.WaitForAssertion(() => Assert.NotNull(cart.Find(".checkout-btn")));
        cart.Click(".checkout-btn");
        // Navigation only changes Nav.Uri, so the next page is rendered by hand; it reads
        // checkoutItems from the shared Browser storage.
        var page = shop.Render<ThongTinThanhToan>();
        // The first input showing the customer's full name shows that the customer data has
        // finished loading.
        page.WaitForAssertion(() => Assert.Equal("Nguyễn Văn An", page.Find("input").GetAttribute("value")));
        return page;
    }

    // HMAC-SHA512 of the merchant secret, as the gateway signs.
    private static string Sign(Shop shop, string query) => Convert.ToHexString(HMACSHA512.HashData(
        Encoding.UTF8.GetBytes(shop.Web.Services.GetRequiredService<IConfiguration>()["VnPay:HashSecret"]!), Encoding.UTF8.GetBytes(query)));

    /// <summary>
    /// kh1 has exactly one saved address (asserted in the address test), so the first item is that
    /// address.
    /// </summary>
    private static void ChooseAddress(IRenderedComponent<ThongTinThanhToan> page)
    {
        page.Click(".address-btn");
        page.Click(".address-select-item");
    }

    [Fact]
    public void Cart_page_lists_the_customer_lines_and_hands_them_to_checkout()
    {
        using var shop = new Shop("kh1");
        PutInCart(shop, "12", 2, 120000);
        // A row for a different customer is added; the row count staying at two shows the page
        // lists only the stored customer's lines.
        shop.Kho.Them("GioHang", new JsonObject { ["chiTietMonAnId"] = "21", ["khachHangid"] = "khac", ["soluong"] = 1 });
        var cart = shop.Render<XemGioHang>();
        cart.WaitForAssertion(() => Assert.Equal(2, cart.FindAll(".cart tr").Count));
        Assert.Contains("Gà rán giòn", cart.Find(".cart").TextContent);
        Assert.Contains("Cay Lớn Cánh gà", cart.Find(".cart").TextContent);

        cart.Click(".checkout-btn");
        // The click serialises the lines into "checkoutItems", and Gia holds the unit price,
        // 120000 / 2 = 60000.
        var item = Assert.Single(JsonSerializer.Deserialize<List<ChiTietMonAnDTO>>(shop.Browser.Storage["checkoutItems"])!);
        Assert.Equal(("12", 2, 60000m), (item.Id, item.SoLuongDat, item.Gia));
        Assert.EndsWith("/checkout", shop.Nav.Uri);
    }

    [Fact]
    public void Cart_page_says_so_for_a_guest_or_an_empty_cart()
    {
        using var guest = new Shop();
        var cart = guest.Render<XemGioHang>();
        cart.WaitForAssertion(() => Assert.Contains("Vui lòng đăng nhập", cart.Find(".empty-cart").TextContent));

        // A separate Shop is needed because the guest Shop holds no customer id; this one has a
        // customer but no cart rows.
        using var shop = new Shop("kh1");
        cart = shop.Render<XemGioHang>();
        cart.WaitForAssertion(() => Assert.Contains("trống", cart.Find(".empty-cart").TextContent));
    }

    [Fact]
    public void Checkout_offers_the_customer_own_addresses_and_fills_the_chosen_one()
    {
        using var shop = new Shop("kh1");
        var page = Checkout(shop);
        // The second input holds the customer's phone number.
        Assert.Equal("0912345678", page.FindAll("input")[1].GetAttribute("value"));

        page.Click(".address-btn");
        Assert.Contains("Số 12 ngõ 5 Hồ Đắc Di", Assert.Single(page.FindAll(".address-select-item")).TextContent);
        page.Click(".address-select-item");

        // Choosing an address closes the picker.
        Assert.Empty(page.FindAll(".address-select-box"));
        var selects = page.FindAll("select");
        // The three selects take the province, district and ward of the chosen address, in that
        // order.
        Assert.Equal(new[] { "Hà Nội", "Quận Đống Đa", "Phường Nam Đồng" }, selects.Select(s => s.GetAttribute("value")));
        // Other wards of the same district are loaded as options too, not only the stored one.
        Assert.Contains(selects[2].QuerySelectorAll("option"), o => o.TextContent == "Phường Láng Hạ");
        Assert.Equal("Số 12 ngõ 5 Hồ Đắc Di", page.FindAll("input")[2].GetAttribute("value"));
    }

    [Fact]
    public void A_customer_without_addresses_is_told_so()
    {
        using var shop = new Shop();
        shop.Kho.Them("KhachHang", new JsonObject { ["ho"] = "Lê", ["ten"] = "Chi", ["sdt"] = "0900000000" });
        // The new row sits at index 1, which relies on exactly one KhachHang row existing before
        // it; its id is read back from what Kho stored.
        var khachHangId = (string)shop.Table("KhachHang")[1]["id"]!;
        shop.Browser.Storage["KhachHangId"] = khachHangId;
        // checkoutItems is written directly, skipping the cart page.
        shop.Browser.Storage["checkoutItems"] = JsonSerializer.Serialize(new[] { new ChiTietMonAnDTO { Id = "31", Ten = "Trà đào", Gia = 25000, SoLuongDat = 1 } });
        var page = shop.Render<ThongTinThanhToan>();
        page.WaitForAssertion(() => Assert.Equal("Lê Chi", page.Find("input").GetAttribute("value")));

        page.Click(".address-btn");
        Assert.Contains("Khách hàng chưa có địa chỉ", page.Find(".address-select-list").TextContent);
    }

    [Fact]
    public void Checkout_refuses_a_missing_address_or_payment_method()
    {
        using var shop = new Shop("kh1");
        var page = Checkout(shop);

        // Validation runs in order: address first, then payment method, with each message going
        // through a recorded JS call.
        page.Submit("form");
        page.WaitForAssertion(() => Assert.Contains(shop.Browser.Calls, c => c.Contains("Chưa chọn đầy đủ tỉnh/thành phố")));
        ChooseAddress(page);
        page.Submit("form");
        page.WaitForAssertion(() => Assert.Contains(shop.Browser.Calls, c => c.Contains("Chưa chọn phương thức thanh toán.")));
        Assert.Empty(shop.Table("HoaDon"));
    }

    [Fact]
    public void Cash_on_delivery_records_the_order_and_empties_the_cart()
    {
        using var shop = new Shop("kh1");
        var page = Checkout(shop);
        ChooseAddress(page);
        // Option 0 is expected to record hinhThucThanhToanId "1"; option 1 is expected to record
        // "2".
        page.Click(".payment-option", 0);
        page.Submit("form");

        page.WaitForAssertion(() => Assert.Equal("/", new Uri(shop.Nav.Uri).AbsolutePath));
        var hoaDon = Assert.Single(shop.Table("HoaDon"));
        Assert.Equal(("kh1", "1", 185000m), ((string?)hoaDon["khachHangId"], (string?)hoaDon["hinhThucThanhToanId"], (decimal)hoaDon["tongTien"]!));
        // The address is stored as street, ward, district, province joined with ", ".
        Assert.Equal("Số 12 ngõ 5 Hồ Đắc Di, Phường Nam Đồng, Quận Đống Đa, Hà Nội", (string?)hoaDon["diaChi"]);
        // One status history row is linked to the new order's id.
        Assert.Equal((string?)hoaDon["id"], (string?)Assert.Single(shop.Table("LichSuTrangThai"))["hoaDonId"]);
        Assert.Equal(new[] { 120000m, 65000m }, shop.Table("HoaDonChiTiet").Select(c => (decimal)c["thanhTien"]!));
        Assert.Empty(shop.Table("GioHang"));
        Assert.Contains(shop.Browser.Calls, c => c.Contains("Đơn hàng đã được ghi nhận."));
        // After success the cart rows are deleted and checkoutItems is removed, so a later visit
        // to checkout starts empty.
        Assert.False(shop.Browser.Storage.ContainsKey("checkoutItems"));
    }

    [Fact]
    public void VNPay_keeps_the_pending_order_and_goes_to_a_signed_gateway_address()
    {
        using var shop = new Shop("kh1");
        var page = Checkout(shop);
        ChooseAddress(page);
        page.Click(".payment-option", 1);
        page.Submit("form");

        page.WaitForAssertion(() => Assert.StartsWith("http://127.0.0.1:5080/vnpay?", shop.Nav.Uri));
        Assert.Equal("2", JsonSerializer.Deserialize<HoaDonDTO>(shop.Browser.Storage["pendingOrder"])!.HinhThucThanhToanId);
        var query = new Uri(shop.Nav.Uri).Query.TrimStart('?');
        // The signed part is everything before "&vnp_SecureHash=", which assumes the hash is not
        // the first parameter.
        var signed = query[..query.IndexOf("&vnp_SecureHash=")];
        var fields = HttpUtility.ParseQueryString(query);
        // Convert.ToHexString gives uppercase hex, so the comparison ignores case.
        Assert.Equal(Sign(shop, signed), fields["vnp_SecureHash"], ignoreCase: true);
        var names = signed.Split('&').Select(p => p.Split('=')[0]).ToList();
        // The signed parameters must appear in ordinal name order.
        Assert.Equal(names.Order(StringComparer.Ordinal), names);
        // The amount is sent as the total times 100: 185000 × 100 = 18500000.
        Assert.Equal("18500000", fields["vnp_Amount"]);
        Assert.Equal("http://127.0.0.1:5000/payment-result", fields["vnp_ReturnUrl"]);
        // No order exists until the gateway returns.
        Assert.Empty(shop.Table("HoaDon"));
    }

    [Fact]
    public void A_failed_or_unsigned_payment_shows_the_failure_card_and_goes_home_without_an_order()
    {
        using var shop = new Shop("kh1");
        // A pendingOrder is present, so an order created in error would show up in HoaDon.
        shop.Browser.Storage["pendingOrder"] = "{}";
        // The first query carries a failure code; the second carries success codes but no
        // vnp_SecureHash. Both must give the failure card for reference 77.
        foreach (var query in new[] { "vnp_ResponseCode=24&vnp_TransactionStatus=02&vnp_TxnRef=77", "vnp_ResponseCode=00&vnp_TransactionStatus=00&vnp_TxnRef=77" })
        {
            // The URI is set before rendering because Payment reads its query from Nav.
            shop.Nav.NavigateTo("/payment-result?" + query);
            var page = shop.Render<Payment>();

            Assert.Contains("#77", page.Find(".payment-status-card.fail").TextContent);
            page.WaitForAssertion(() => Assert.Equal("/", new Uri(shop.Nav.Uri).AbsolutePath));
        }
        Assert.Empty(shop.Table("HoaDon"));
    }

    [Fact]
    public void A_paid_return_creates_the_pending_order_once_and_goes_home()
    {
        using var shop = new Shop("kh1");
        PutInCart(shop, "12", 2, 120000);
        shop.Browser.Storage["checkoutItems"] = JsonSerializer.Serialize(new[] { new ChiTietMonAnDTO { Id = "12", Gia = 60000, SoLuongDat = 2 } });
        shop.Browser.Storage["pendingOrder"] = JsonSerializer.Serialize(new HoaDonDTO { DiaChi = "Số 1, Hà Nội", HinhThucThanhToanId = "2" });
        // The signature covers this query without the hash, and 12000000 is 120000 × 100.
        const string paid = "vnp_Amount=12000000&vnp_ResponseCode=00&vnp_TransactionStatus=00&vnp_TxnRef=78";
        var paidReturn = $"/payment-result?{paid}&vnp_SecureHash={Sign(shop, paid)}";
        shop.Nav.NavigateTo(paidReturn);
        var page = shop.Render<Payment>();

        Assert.NotNull(page.Find(".payment-status-card.success"));
        page.WaitForAssertion(() => Assert.Equal("/", new Uri(shop.Nav.Uri).AbsolutePath));
        // pendingOrder is removed after the order is created.
        Assert.False(shop.Browser.Storage.ContainsKey("pendingOrder"));
        // Replaying the same signed URL must not create a second order, because pendingOrder is
        // gone by then.
        shop.Nav.NavigateTo(paidReturn);
        page = shop.Render<Payment>();
        page.WaitForAssertion(() => Assert.Equal("/", new Uri(shop.Nav.Uri).AbsolutePath));
        var hoaDon = Assert.Single(shop.Table("HoaDon"));
        Assert.Equal(("2", "Số 1, Hà Nội", 120000m), ((string?)hoaDon["hinhThucThanhToanId"], (string?)hoaDon["diaChi"], (decimal)hoaDon["tongTien"]!));
        Assert.Single(shop.Table("HoaDonChiTiet"));
        Assert.Single(shop.Table("LichSuTrangThai"));
        Assert.Empty(shop.Table("GioHang"));
    }
}
