/*
 * Renders a registration form by building its render tree in code: an EditForm bound to
 * registerModel, with data-annotation validation and four text inputs. On a valid submit, the
 * model is first saved to local storage and then passed to the account service's CheckTk call with
 * the username and phone. A non-empty message from that call is shown as a toast and ends the
 * flow. Otherwise the parent is told through OnTabChanged to switch to a phone-auth tab that
 * carries the phone number. On start, the saved model is read back so entered values persist, and
 * a user list is fetched from the API.
 */
using API.Models;
using API.Models.DTO;
using Blazored.LocalStorage;
using JollyWeb.Service.IService;
using JollyWeb.ViewModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace JollyWeb.Components.Pages.Account
{
    public class RegisterForm : ComponentBase
    {
        [Inject]
        private IJSRuntime JS { get; set; }
        [Inject]
        private IApiService apiService { get; set; }
        [Inject]
        private ITaiKhoanService taiKhoanService { get; set; }
        [Inject]
        private IKhachHangService khachHangService { get; set; }
        [Inject]
		private ILocalStorageService LocalStorage { get; set; }

        private List<KhachHangDTO> khachHangs = new();
        private KhachHangDTO khachhang = new();
        [Parameter]
        public RegisterModel registerModel { get; set; } = new();
        List<NguoiDungDTO> nguoiDungDTO = new();
        TaiKhoanDTO taiKhoanDTO = new TaiKhoanDTO();


        public RegisterForm()
        {
        }

        /// <summary>
        /// Sequence numbers are fixed literals so Blazor's diffing can match frames between
        /// renders. The child fragment has its own builder, so numbering continues there from 4.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<EditForm>(0);
            builder.AddAttribute(1, "Model", registerModel);
            builder.AddAttribute(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleRegister));
            builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                form.OpenComponent<DataAnnotationsValidator>(4);
                form.CloseComponent();
                // Each field gets the same property three ways: an expression for validation and
                // ValueExpression, the current value, and a setter run on change. All three must
                // name the same property, or validation messages attach to the wrong input.
                AddInput(form, 5, () => registerModel.Username, registerModel.Username, value => registerModel.Username = value, "Tên đăng nhập", null);
                AddInput(form, 6, () => registerModel.SDT, registerModel.SDT, value => registerModel.SDT = value, "Số điện thoại", null);
                AddInput(form, 7, () => registerModel.Password, registerModel.Password, value => registerModel.Password = value, "Mật khẩu", "password");
                AddInput(form, 8, () => registerModel.RePassword, registerModel.RePassword, value => registerModel.RePassword = value, "Nhập lại Mật khẩu", "password");
                form.AddMarkupContent(9, "<button class=\"form-submit\" type=\"submit\">Đăng ký</button>");
            }));
            builder.CloseComponent();
        }

        private void AddInput(RenderTreeBuilder builder, int sequence, Expression<Func<string>> field, string value, Action<string> setter, string placeholder, string type)
        {
            // A region gives each input its own sequence space. The inner numbers 0 to 9 can then
            // repeat on every call without clashing, while the outer numbers 5 to 8 tell the
            // regions apart.
            builder.OpenRegion(sequence);
            builder.OpenComponent<ValidationMessage<string>>(0);
            builder.AddAttribute(1, "For", field);
            builder.AddAttribute(2, "class", "text-danger");
            builder.CloseComponent();
            builder.OpenComponent<InputText>(3);
            builder.AddAttribute(4, "class", "form-input");
            builder.AddAttribute(5, "placeholder", placeholder);
            // Username and SDT pass null, so the attribute is skipped and InputText keeps its
            // default type. Only the two password fields get "password".
            if (type != null)
            {
                builder.AddAttribute(6, "type", type);
            }
            builder.AddAttribute(7, "Value", value);
            // Setting Value, ValueChanged and ValueExpression together does by hand what
            // @bind-Value does in markup.
            builder.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<string>(this, setter));
            builder.AddAttribute(9, "ValueExpression", field);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private async Task HandleRegister()
        {
            // The model is stored before the check, so the entered values persist even when the
            // check rejects them.
            await LocalStorage.SetItemAsync("DangKyIndex", registerModel);
            string mssgLogin;
            mssgLogin = await taiKhoanService.CheckTk(registerModel.Username, registerModel.SDT);
            // A null or empty message means the check passed.
            if (!string.IsNullOrEmpty(mssgLogin))
            {
                await JS.InvokeVoidAsync("Swal.fire", new
                {
                    Toast = true,
                    Position = "top",
                    Icon = "info",
                    Title = mssgLogin,
                    ShowConfirmButton = false,
                    Timer = 2000,
                });
                return;
            }
            // With no parent handler, a successful check leads to nothing further.
            if (OnTabChanged.HasDelegate)
            {
                // The phone number is appended to a prefix, so SDT "0912345678" sends
                // "phoneauth:0912345678".
                await OnTabChanged.InvokeAsync("phoneauth:" + registerModel.SDT);
            }
        }

        [Parameter] public EventCallback<string> OnTabChanged { get; set; }

        private async Task VerifyOtpSuccess()
        {
            await OnTabChanged.InvokeAsync($"registerthongtin");
        }

        protected override async Task OnInitializedAsync()
        {
            // This replaces any registerModel passed in as a parameter. When nothing is stored,
            // the read returns null and an empty model is used instead.
            registerModel = await LocalStorage.GetItemAsync<RegisterModel>("DangKyIndex") ?? new RegisterModel();
            // A null API result becomes an empty list.
            nguoiDungDTO = await apiService.GetAsync<List<NguoiDungDTO>>("NguoiDung") ?? new();
        }
    }
}
