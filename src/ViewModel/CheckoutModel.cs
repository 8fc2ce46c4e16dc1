/*
 * Checkout form data: recipient name and phone, province, district, ward and street address, notes
 * and payment method, with no validation attributes.
 */
namespace JollyWeb.ViewModel
{
    public class CheckoutModel
    {
        public string FullName { get; set; }
        public string PhoneNumber { get; set; }
        public string Province { get; set; }
        public string District { get; set; }
        public string Ward { get; set; }
        public string SpecificAddress { get; set; }
        public string Notes { get; set; }
        public string PaymentMethod { get; set; }
    }
}
