/*
 * bUnit tests of the home page, the product page and the add-to-cart modal. They cover listing and
 * quick add, product details and price before and after a full choice, options that narrow each
 * other, an unknown dish, the login demanded of a guest, and the quantity cap. Carts are read from
 * the GioHang table, and some tests add rows directly through shop.Kho.
 */
using System.Text.Json.Nodes;
using Bunit;
using JollyWeb.Components.Pages;
using JollyWeb.Components.Pages.SanPham;

namespace JollyWeb.Tests;

public class SanPhamTests
{
    // The page loads its dish twice (initialised, then parameters set): wait for the second load.
    private static IRenderedComponent<ChiTietSanPham> Open(Shop shop, string monAnId)
    {
        var page = shop.Render<ChiTietSanPham>(p => p.Add(x => x.MonAnId, monAnId));
        page.WaitForAssertion(() => Assert.DoesNotContain("loading-container", page.Markup));
        // Without this pause, the second wait could pass on the first load's markup before the
        // second load starts.
        Thread.Sleep(100);
        page.WaitForAssertion(() => Assert.DoesNotContain("loading-container", page.Markup));
        return page;
    }

    /// <summary>
    /// Picks flavour, size and ingredient in that order, each as a change event on its select.
    /// </summary>
    private static void Choose<T>(IRenderedComponent<T> page, string loaiVi, string kichCo, string nguyenLieu) where T : Microsoft.AspNetCore.Components.IComponent
    {
        page.Change(".flavor-select", loaiVi);
        page.Change(".size-select", kichCo);
        page.Change(".material-select", nguyenLieu);
    }

    /// <summary>
    /// The texts of a select's options, leaving out the first option.
    /// </summary>
    private static string[] Options(IRenderedComponent<ChiTietSanPham> page, string select) =>
        page.FindAll(select + " option").Skip(1).Select(o => o.TextContent).ToArray();

    [Fact]
    public void Home_lists_the_dishes_and_quick_adds_one_to_the_cart()
    {
        using var shop = new Shop("kh1");
        var home = shop.Render<Home>();
        home.WaitForAssertion(() => Assert.Equal(3, home.FindAll(".mon-an").Count));
        Assert.Equal("/ChiTietSanPham/2", home.FindAll(".mon-an a")[1].GetAttribute("href"));

        home.Click(".quick-add", 1);
        home.WaitForAssertion(() => Assert.Equal("Mì Ý sốt bò", home.Find(".modal.show .detail-title").TextContent));
        // Each listed dish has its own ThemVaoGio, and index 1 belongs to the second dish, Mì Ý
        // sốt bò.
        var modal = home.FindComponents<ThemVaoGio>()[1];
        Choose(modal, "Bò bằm", "Lớn", "Mì Ý");
        modal.Click(".add-to-cart");

        home.WaitForAssertion(() => Assert.Empty(home.FindAll(".modal.show")));
        var line = Assert.Single(shop.Table("GioHang"));
        Assert.Equal("22", (string?)line["chiTietMonAnId"]);
        // Quick add posts one item of variant 22, the one matching the choice.
        Assert.Equal(1, (int)line["soluong"]!);
    }

    [Fact]
    public void Product_page_shows_the_dish_and_a_full_choice_shows_its_price_and_stock()
    {
        using var shop = new Shop();
        var page = Open(shop, "1");

        Assert.Equal("Gà rán giòn", page.Find(".detail-title").TextContent);
        Assert.Contains("Gà rán giòn rụm", page.Find(".detail-description").TextContent);
        Assert.Contains("Giá từ:", page.Find(".detail-price").TextContent);
        Assert.StartsWith("data:image/svg+xml", page.Find(".main-image").GetAttribute("src"));
        // The quantity controls appear only once all three options are chosen.
        Assert.Empty(page.FindAll(".quantity-controls"));

        // The full choice Cay, Vừa, Đùi gà shows its price of 35 and a stock of 5.
        Choose(page, "Cay", "Vừa", "Đùi gà");
        Assert.Contains("35", page.Find(".sale-price").TextContent);
        Assert.Contains("(5 có sẵn)", page.Find(".stock-info").TextContent);
        Assert.NotNull(page.Find(".quantity-controls input"));

        // Adds a visible variant for dish 3 with a null image list; opening dish 3 must then show
        // its name.
        shop.Kho.Them("ChiTietMonAn", new JsonObject { ["monAnId"] = "3", ["loaiVi"] = "Vải", ["kichCo"] = "Vừa", ["nguyenLieu"] = "Trà xanh", ["gia"] = 25000, ["trangThai"] = true, ["danhSachAnh"] = null });
        page = Open(shop, "3");
        Assert.Equal("Trà đào", page.Find(".detail-title").TextContent);
    }

    [Fact]
    public void Options_narrow_each_other_and_hidden_variants_are_left_out()
    {
        using var shop = new Shop();
        var page = Open(shop, "1");
        // Hidden variants add no values, so dish 1 offers two flavours.
        Assert.Equal(new[] { "Cay", "Truyền thống" }, Options(page, ".flavor-select"));

        page.Change(".flavor-select", "Cay");
        // As asserted, each select lists the values found together with the other current choices:
        // after Cay, both sizes and both ingredients remain.
        Assert.Equal(new[] { "Vừa", "Lớn" }, Options(page, ".size-select"));
        Assert.Equal(new[] { "Đùi gà", "Cánh gà" }, Options(page, ".material-select"));

        page.Change(".size-select", "Vừa");
        // Choosing Vừa keeps both flavours, since each exists in that size, but narrows the
        // ingredients for Cay and Vừa to Đùi gà.
        Assert.Equal(new[] { "Cay", "Truyền thống" }, Options(page, ".flavor-select"));
        Assert.Equal(new[] { "Đùi gà" }, Options(page, ".material-select"));

        page.Change(".material-select", "Đùi gà");
        // Re-rendering with another dish clears the choice: the price goes back to "Giá từ:", the
        // quantity controls go away and the flavour select has no value.
        page.Render(p => p.Add(x => x.MonAnId, "2"));
        page.WaitForAssertion(() => Assert.Equal("Mì Ý sốt bò", page.Find(".detail-title").TextContent));
        Assert.Contains("Giá từ:", page.Find(".detail-price").TextContent);
        Assert.Empty(page.FindAll(".quantity-controls"));
        Assert.Null(page.Find(".flavor-select").GetAttribute("value"));
    }

    [Fact]
    public void Unknown_dish_shows_not_found()
    {
        using var shop = new Shop();
        var page = Open(shop, "99");
        Assert.Contains("Không tìm thấy sản phẩm", page.Markup);
    }

    [Fact]
    public void Add_to_cart_asks_a_guest_to_log_in_and_posts_a_line_for_a_customer()
    {
        using var guest = new Shop();
        var page = Open(guest, "1");
        Choose(page, "Cay", "Lớn", "Cánh gà");
        page.Click(".add-to-cart");
        // A guest gets the login form instead of a cart post.
        Assert.NotNull(page.Find(".auth-modal .login-form"));
        Assert.Empty(guest.Table("GioHang"));

        using var shop = new Shop("kh1");
        page = Open(shop, "1");
        Choose(page, "Cay", "Lớn", "Cánh gà");
        // One click on plus raises the quantity from 1 to 2, giving 2 × 60000 = 120000 for variant
        // 12.
        page.Click(".quantity-controls button:last-child");
        page.Click(".add-to-cart");

        page.WaitForAssertion(() => Assert.Single(shop.Table("GioHang")));
        var line = shop.Table("GioHang")[0];
        Assert.Equal(("12", "kh1", 2, 120000m), ((string?)line["chiTietMonAnId"], (string?)line["khachHangid"], (int)line["soluong"]!, (decimal)line["tongGia"]!));
        Assert.Empty(page.FindAll(".auth-modal"));
    }

    [Fact]
    public void Quantity_is_capped_at_the_stock()
    {
        using var shop = new Shop("kh1");
        // kh1 already holds 4 of variant 11 in the cart.
        shop.Kho.Them("GioHang", new JsonObject { ["chiTietMonAnId"] = "11", ["khachHangid"] = "kh1", ["soluong"] = 4, ["tongGia"] = 160000 });
        var page = Open(shop, "1");

        // Truyền thống, Vừa, Cánh gà is out of stock, so its button is disabled and reads Hết
        // hàng.
        Choose(page, "Truyền thống", "Vừa", "Cánh gà");
        Assert.True(page.Find(".add-to-cart").HasAttribute("disabled"));
        Assert.Contains("Hết hàng", page.Find(".add-to-cart").TextContent);

        Choose(page, "Cay", "Vừa", "Đùi gà");
        // Six clicks from 1 stop at the stock of 5, and the plus button is then disabled.
        for (var i = 0; i < 6; i++)
        {
            page.Click(".quantity-controls button:last-child");
        }
        Assert.Equal("5", page.Find(".quantity-controls input").GetAttribute("value"));
        Assert.True(page.Find(".quantity-controls button:last-child").HasAttribute("disabled"));

        // Adding 3 to the 4 already held would make 7, but the line stays at 5, priced 5 × 35000 =
        // 175000, and no second line is made.
        page.Change(".quantity-controls input", "3");
        page.Click(".add-to-cart");
        page.WaitForAssertion(() => Assert.Equal(5, (int)shop.Table("GioHang")[0]["soluong"]!));
        Assert.Equal(175000m, (decimal)shop.Table("GioHang")[0]["tongGia"]!);
        Assert.Single(shop.Table("GioHang"));

        Choose(page, "Cay", "Lớn", "Cánh gà");
        // A quantity of 0 is posted as 1, making a new line for Cay, Lớn, Cánh gà at 60000.
        page.Change(".quantity-controls input", "0");
        page.Click(".add-to-cart");
        page.WaitForAssertion(() => Assert.Equal(2, shop.Table("GioHang").Count));
        Assert.Equal((1, 60000m), ((int)shop.Table("GioHang")[1]["soluong"]!, (decimal)shop.Table("GioHang")[1]["tongGia"]!));
    }
}
