/*
 * bUnit tests of the login and sign-up modal. They cover a login storing the customer id, a
 * refused login, the full sign-up through phone code and name, and the checks that stop it. Each
 * test opens the modal on a tab of a fresh Shop and reads the results from browser storage,
 * recorded browser calls, navigation and backend tables.
 */
using System.Text.RegularExpressions;
using Bunit;
using JollyWeb.Components.Pages.Account;

namespace JollyWeb.Tests;

public class AuthModalTests
{
    /// <summary>
    /// Opens the modal visible on the given tab; without a callback, OnClose gets a no-op.
    /// </summary>
    private static IRenderedComponent<AuthModal> Open(Shop shop, string tab, Action? onClose = null) =>
        shop.Render<AuthModal>(p => p.Add(x => x.Visible, true).Add(x => x.InitialTab, tab).Add(x => x.OnClose, onClose ?? (() => { })));

    /// <summary>
    /// Fills the four sign-up fields with the password always "matkhau1" and submits; rePassword
    /// lets a test break the match.
    /// </summary>
    private static void Register(IRenderedComponent<AuthModal> modal, string username, string sdt, string rePassword = "matkhau1")
    {
        modal.Change("input[placeholder='Tên đăng nhập']", username);
        modal.Change("input[placeholder='Số điện thoại']", sdt);
        modal.Change("input[placeholder='Mật khẩu']", "matkhau1");
        modal.Change("input[placeholder='Nhập lại Mật khẩu']", rePassword);
        modal.Submit("form");
    }

    private static void LogIn(IRenderedComponent<AuthModal> modal, string username, string password)
    {
        // The first input of the login form takes the user name, and the password field is picked
        // by its type.
        modal.Input(".login-form input", username);
        modal.Input(".login-form input[type=password]", password);
        modal.Submit(".login-form");
    }

    [Fact]
    public void Login_stores_the_customer_id_closes_and_reloads()
    {
        using var shop = new Shop();
        var closed = false;
        var modal = Open(shop, "login", () => closed = true);
        LogIn(modal, "khachhang", "123456");

        modal.WaitForAssertion(() => Assert.Equal("kh1", shop.Browser.Storage.GetValueOrDefault("KhachHangId")));
        Assert.True(closed);
        // Exactly one navigation, with a forced reload.
        Assert.True(Assert.Single(shop.Nav.History).Options.ForceLoad);
    }

    [Fact]
    public void Wrong_credentials_are_refused_with_a_message()
    {
        using var shop = new Shop();
        var modal = Open(shop, "login");
        LogIn(modal, "khachhang", "sai-mat-khau");

        modal.WaitForAssertion(() => Assert.Contains("không đúng", modal.Find(".alert").TextContent));
        Assert.False(shop.Browser.Storage.ContainsKey("KhachHangId"));
        Assert.Empty(shop.Nav.History);
    }

    [Fact]
    public void A_new_user_registers_step_by_step_and_then_logs_in()
    {
        using var shop = new Shop();
        var sms = new StringWriter();
        shop.Kho.Sms = sms;
        var modal = Open(shop, "register");
        Register(modal, "moi", "0987654321");

        modal.WaitForAssertion(() => Assert.Contains("0987654321", modal.Find(".otp-form").TextContent));
        // The sign-up draft under DangKyIndex must not hold the password, which RegisterModel's
        // JsonIgnore keeps out.
        Assert.DoesNotContain("matkhau1", shop.Browser.Storage["DangKyIndex"]);
        // Takes the six digits written after the phone number in the captured SMS text.
        modal.Input(".otp-form input", Regex.Match(sms.ToString(), @"0987654321: (\d{6})").Groups[1].Value);
        modal.Submit(".otp-form");

        modal.WaitForAssertion(() => Assert.NotNull(modal.Find(".info-form")));
        // The first info input takes the family name and the second the given name, as DangKy
        // posts them.
        modal.Input(".info-form input", "Trần", 0);
        modal.Input(".info-form input", "Bình", 1);
        modal.Submit(".info-form");

        modal.WaitForAssertion(() => Assert.NotNull(modal.Find(".login-form")));
        Assert.Contains(shop.Browser.Calls, c => c.Contains("Đăng ký thành công"));
        Assert.False(shop.Browser.Storage.ContainsKey("DangKyIndex"));
        var khachHang = Assert.Single(shop.Table("KhachHang"), k => (string?)k["sdt"] == "0987654321");
        Assert.Equal(("Trần", "Bình"), ((string?)khachHang["ho"], (string?)khachHang["ten"]));

        LogIn(modal, "moi", "matkhau1");
        // Logging in with the new account must yield the new customer's id, which shows that
        // DangKy linked the account to that customer.
        modal.WaitForAssertion(() => Assert.Equal((string?)khachHang["id"], shop.Browser.Storage.GetValueOrDefault("KhachHangId")));
    }

    [Fact]
    public void Registration_stops_at_a_bad_form_a_taken_user_name_or_a_taken_phone()
    {
        using var shop = new Shop();
        var modal = Open(shop, "register");

        Register(modal, "moi", "0987654321", rePassword: "khac");
        Assert.Contains("Mật khẩu nhập lại không khớp", modal.Markup);
        Register(modal, "moi", "12ab", rePassword: "matkhau1");
        Assert.Contains("Số điện thoại không hợp lệ", modal.Markup);
        // Form errors stop sign-up before anything shows up in the browser calls.
        Assert.Empty(shop.Browser.Calls);

        // "khachhang" is a user name already taken and 0912345678 a phone already taken, and
        // CheckTk catches each with its own message.
        Register(modal, "khachhang", "0987654321");
        modal.WaitForAssertion(() => Assert.Contains(shop.Browser.Calls, c => c.Contains("Tên đăng nhập đã tồn tại")));
        Register(modal, "moi", "0912345678");
        modal.WaitForAssertion(() => Assert.Contains(shop.Browser.Calls, c => c.Contains("Số điện thoại đã được đăng ký")));
        Assert.Empty(modal.FindAll(".otp-form"));
    }

    [Fact]
    public void A_wrong_code_shows_a_message_and_stays_on_the_phone_step()
    {
        using var shop = new Shop();
        shop.Kho.Sms = TextWriter.Null;
        var modal = Open(shop, "register");
        Register(modal, "moi", "0987654321");
        modal.WaitForAssertion(() => Assert.NotNull(modal.Find(".otp-form")));

        // Generated codes run from 100000 to 999999, so 000000 is always wrong.
        modal.Input(".otp-form input", "000000");
        modal.Submit(".otp-form");

        modal.WaitForAssertion(() => Assert.Contains("Mã xác thực không đúng", modal.Markup));
        Assert.NotNull(modal.Find(".otp-form"));
        // The customer table keeps only its one starting record, so nothing is created after a
        // failed check.
        Assert.Single(shop.Table("KhachHang"));
    }
}
