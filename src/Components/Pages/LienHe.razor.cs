/*
 * Renders the contact page: a fixed block of contact details and an embedded map, followed by a
 * message form bound to a ContactFormModel held in the component. The render tree is built by
 * hand, and the form's contents come from RenderFormFields, which calls AddField once per input so
 * each input and its validation message share one region. On a valid submit, SubmitContactForm
 * toggles isSubmitting, waits, then sets a success or error message and swaps in a fresh model.
 * Those fields decide what the next render shows above and inside the form.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;

namespace JollyWeb.Components.Pages
{
    [Route("/lienhe")]
    public class LienHe : ComponentBase
    {
        /// <summary>
        /// Static HTML added as raw markup, so it is inserted without encoding and is identical on
        /// every render.
        /// </summary>
        private const string ContactInfoMarkup =
            "<div class=\"contact-info animate-contact\"><h2>📞 Liên hệ với Jolly</h2>" +
            "<p>Chúng tôi luôn sẵn sàng lắng nghe và hỗ trợ bạn.</p>" +
            "<ul><li><strong>📱 Hotline:</strong> 1900 0000</li>" +
            "<li><strong>📧 Email:</strong> lienhe@shop.example</li>" +
            "<li><strong>📍 Địa chỉ:</strong> 123 Đường ABC, Hà Nội</li></ul>" +
            "<div class=\"map-container\"><iframe src=\"https://www.google.com/maps/embed?pb=!1m14!1m8!1m3!1d7449.3000259383725!2d105.818475!3d21.006662!3m2!1i1024!2i768!4f13.1!3m3!1m2!1s0x3135adce7939dd47%3A0x2ef1e98fa11f304c!2zSm9sbGliZWUgVsSpbmggSOG7kw!5e0!3m2!1svi!2sus!4v1753660716771!5m2!1svi!2sus\" " +
            "width=\"100%\" height=\"250\" style=\"border:0;\" allowfullscreen loading=\"lazy\"></iframe></div></div>";

        /// <summary>
        /// Passed to EditForm as its Model; a successful send replaces it with a new instance, and
        /// that replacement is what empties the inputs.
        /// </summary>
        private ContactFormModel contactForm = new();
        private string successMessage = string.Empty;
        private string errorMessage = string.Empty;
        /// <summary>
        /// True only while SubmitContactForm is running; it drives both the button's disabled state
        /// and its label.
        /// </summary>
        private bool isSubmitting = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // PageTitle gets its text through a ChildContent fragment, which is the hand-built
            // form of putting text between its tags.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Jolly - Liên hệ")));
            builder.CloseComponent();
            builder.AddMarkupContent(2, "<link href=\"css/LienHe.css\" rel=\"stylesheet\">");

            builder.OpenElement(3, "section");
            builder.AddAttribute(4, "class", "contact");
            builder.AddAttribute(5, "id", "contact");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "container contact-container");
            builder.AddMarkupContent(8, ContactInfoMarkup);

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "contact-form animate-contact delay");
            builder.AddMarkupContent(11, "<h3>📝 Gửi tin nhắn</h3>");

            // Each alert renders only when its message is non-empty; SubmitContactForm clears both
            // at the start of a send and sets at most one, so at most one shows afterwards.
            if (!string.IsNullOrEmpty(successMessage))
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "alert alert-success");
                builder.AddContent(14, successMessage);
                builder.CloseElement();
            }

            if (!string.IsNullOrEmpty(errorMessage))
            {
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "alert alert-error");
                builder.AddContent(17, errorMessage);
                builder.CloseElement();
            }

            builder.OpenComponent<EditForm>(18);
            builder.AddAttribute(19, "Model", contactForm);
            // OnValidSubmit fires only after the DataAnnotationsValidator inside the form reports
            // no errors, so SubmitContactForm never sees a model that breaks the rules in
            // ContactFormModel.
            builder.AddAttribute(20, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, SubmitContactForm));
            // The EditContext argument is not used; the fragment is the RenderFormFields method
            // group, which reads contactForm directly.
            builder.AddAttribute(21, "ChildContent", (RenderFragment<EditContext>)(context => RenderFormFields));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Sequence numbers 1 to 3 are the outer regions opened by AddField, so each field's inner
        /// numbers can repeat without clashing with the validator at 0 or the button at 4.
        /// </summary>
        private void RenderFormFields(RenderTreeBuilder form)
        {
            form.OpenComponent<DataAnnotationsValidator>(0);
            form.CloseComponent();

            AddField<InputText>(form, 1, "Họ và tên", null, null,
                contactForm.FullName, value => contactForm.FullName = value, () => contactForm.FullName);
            AddField<InputText>(form, 2, "Email của bạn", "type", "email",
                contactForm.Email, value => contactForm.Email = value, () => contactForm.Email);
            AddField<InputTextArea>(form, 3, "Nội dung tin nhắn", "rows", "5",
                contactForm.Message, value => contactForm.Message = value, () => contactForm.Message);

            form.OpenElement(4, "button");
            form.AddAttribute(5, "type", "submit");
            form.AddAttribute(6, "class", "submit-btn");
            // While a send is in progress the button is disabled and shows the waiting label,
            // which blocks a second click during the delay.
            form.AddAttribute(7, "disabled", isSubmitting);
            form.AddMarkupContent(8, isSubmitting ? "<span>Đang gửi... ⏳</span>" : "<span>Gửi ngay 🚀</span>");
            form.CloseElement();
        }

        /// <summary>
        /// Adds one bound input of type TInput plus its validation message. value, setValue and
        /// valueExpression must all point at the same model property: Value and ValueChanged give
        /// two-way binding, and ValueExpression identifies the field in the EditContext so
        /// validation results attach to it. extraName and extraValue add one optional attribute,
        /// such as type=email or rows=5.
        /// </summary>
        private void AddField<TInput>(RenderTreeBuilder form, int sequence, string placeholder,
            string? extraName, string? extraValue, string value, Action<string> setValue,
            Expression<Func<string>> valueExpression) where TInput : IComponent
        {
            form.OpenRegion(sequence);
            form.OpenComponent<TInput>(0);
            form.AddAttribute(1, "placeholder", placeholder);
            // The optional attribute keeps a fixed sequence number whether or not it is present,
            // so the diff can add or drop it between renders.
            if (extraName != null)
            {
                form.AddAttribute(2, extraName, extraValue);
            }
            form.AddAttribute(3, "class", "form-input");
            form.AddAttribute(4, "Value", value);
            form.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            form.AddAttribute(6, "ValueExpression", valueExpression);
            form.CloseComponent();

            // For takes the same expression as ValueExpression, so this message lists only that
            // field's errors, e.g. the Required message under the email input when it is left
            // blank.
            form.OpenComponent<ValidationMessage<string>>(7);
            form.AddAttribute(8, "For", valueExpression);
            form.CloseComponent();
            form.CloseRegion();
        }

        /// <summary>
        /// Runs from OnValidSubmit. Because it awaits, Blazor renders once after the first await
        /// with isSubmitting true, and again when the task completes.
        /// </summary>
        private async Task SubmitContactForm()
        {
            isSubmitting = true;
            successMessage = string.Empty;
            errorMessage = string.Empty;

            try
            {
                    await Task.Delay(2000); // Simulate network delay
                    
                    successMessage = "Cảm ơn bạn đã liên hệ! Chúng tôi sẽ phản hồi trong thời gian sớm nhất.";
                    contactForm = new ContactFormModel(); // Reset form
            }
            catch (Exception ex)
            {
                // Any exception shows a generic message to the user and writes the details only to
                // the console.
                errorMessage = "Có lỗi xảy ra khi gửi tin nhắn. Vui lòng thử lại sau.";
                Console.WriteLine($"Error submitting contact form: {ex.Message}");
            }
            finally
            {
                // Runs on both paths, so the button is re-enabled whether the send succeeds or
                // throws.
                isSubmitting = false;
            }
        }

        /// <summary>
        /// Rules read by DataAnnotationsValidator: every field is Required, so the empty default
        /// fails until the user types something. The name is capped at 100 characters, the message
        /// at 1000, and the email must pass EmailAddress's format check.
        /// </summary>
        public class ContactFormModel
        {
            [Required(ErrorMessage = "Vui lòng nhập họ và tên")]
            [StringLength(100, ErrorMessage = "Họ và tên không được vượt quá 100 ký tự")]
            public string FullName { get; set; } = string.Empty;

            [Required(ErrorMessage = "Vui lòng nhập email")]
            [EmailAddress(ErrorMessage = "Email không hợp lệ")]
            public string Email { get; set; } = string.Empty;

            [Required(ErrorMessage = "Vui lòng nhập nội dung tin nhắn")]
            [StringLength(1000, ErrorMessage = "Tin nhắn không được vượt quá 1000 ký tự")]
            public string Message { get; set; } = string.Empty;
        }
    }
}
