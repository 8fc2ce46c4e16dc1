/*
 * Sign-up form model whose rules are data annotations: required fields, a digits-only phone and a
 * second password that must match the first.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace JollyWeb.ViewModel
{
    public class RegisterModel
    {
        [Required(ErrorMessage = "Vui lòng nhập tên đăng nhập")]
        public string Username { get; set; }

        /// <summary>
        /// Nine to eleven digits and nothing else: "0987654321" passes and "12ab" fails.
        /// </summary>
        [Required(ErrorMessage = "Vui lòng nhập số điện thoại")]
        [RegularExpression(@"^\d{9,11}$", ErrorMessage = "Số điện thoại không hợp lệ (9–11 chữ số)")]
        public string SDT { get; set; }

        // The passwords stay with the form: the draft kept in the browser's storage leaves them out.
        [Required(ErrorMessage = "Vui lòng nhập mật khẩu")]
        [JsonIgnore]
        public string Password { get; set; }

        /// <summary>
        /// Compare requires this to equal Password: "matkhau1" against "khac" fails.
        /// </summary>
        [Required(ErrorMessage = "Vui lòng nhập lại mật khẩu")]
        [Compare(nameof(Password), ErrorMessage = "Mật khẩu nhập lại không khớp")]
        [JsonIgnore]
        public string RePassword { get; set; }
    }
}
