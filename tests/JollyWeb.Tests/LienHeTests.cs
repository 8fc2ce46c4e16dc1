/*
 * Checks the contact form. An empty submit shows the name message, and a bad email shows its
 * message on change. A filled form shows the thanks and no validation message.
 */
using Bunit;
using JollyWeb.Components.Pages;

namespace JollyWeb.Tests;

public class LienHeTests
{
    [Fact]
    public void Contact_form_shows_its_validation_then_thanks_for_a_valid_message()
    {
        using var shop = new Shop();
        var page = shop.Render<LienHe>();

        page.Submit("form");
        Assert.Contains("Vui lòng nhập họ và tên", page.Markup);
        page.Change("input[placeholder='Email của bạn']", "not-an-email");
        Assert.Contains("Email không hợp lệ", page.Markup);

        page.Change("input[placeholder='Họ và tên']", "Nguyễn An");
        page.Change("input[placeholder='Email của bạn']", "an@example.com");
        page.Change("textarea", "Cho tôi hỏi giờ mở cửa.");
        page.Submit("form");

        page.WaitForAssertion(() => Assert.Contains("Cảm ơn bạn đã liên hệ!", page.Markup));
        Assert.DoesNotContain("Vui lòng nhập", page.Markup);
    }
}
