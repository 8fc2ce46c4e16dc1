/*
 * Builds the VNPay payment address for an order and checks the signature on the gateway's return
 * query. Settings come from the VnPay section: TmnCode, ReturnUrl, BaseUrl and HashSecret.
 * VnPayLibrary collects the fields and is given the secret in both directions.
 */
using System.Collections.Specialized;
using JollyWeb.Service.IService;
using VNPAY_CS_ASPX;

namespace JollyWeb.Service
{
    public class VnPayService : IVnPayService
    {
        private readonly IConfiguration _config;
        private readonly IHttpContextAccessor _httpContext;

        public VnPayService(IConfiguration config, IHttpContextAccessor httpContext)
        {
            _config = config;
            _httpContext = httpContext;
        }

        public string CreatePaymentUrl(decimal amount, string orderId, string orderInfo, string? bankCode, string locale)
        {
            var vnPay = _config.GetSection("VnPay");
            var pay = new VnPayLibrary();
            pay.AddRequestData("vnp_Version", "2.1.0");
            pay.AddRequestData("vnp_Command", "pay");
            pay.AddRequestData("vnp_TmnCode", vnPay["TmnCode"]);
            // The amount is sent times 100, so 175000 goes out as "17500000"; the cast truncates,
            // so 0.005 becomes 0.
            pay.AddRequestData("vnp_Amount", ((long)(amount * 100)).ToString());
            pay.AddRequestData("vnp_CurrCode", "VND");
            pay.AddRequestData("vnp_TxnRef", orderId);
            pay.AddRequestData("vnp_OrderInfo", orderInfo);
            pay.AddRequestData("vnp_Locale", locale);
            pay.AddRequestData("vnp_ReturnUrl", vnPay["ReturnUrl"]);
            // Local server time, so 14:05:09 ends the value in 140509.
            pay.AddRequestData("vnp_CreateDate", DateTime.Now.ToString("yyyyMMddHHmmss"));
            pay.AddRequestData("vnp_IpAddr", _httpContext.HttpContext?.Connection.RemoteIpAddress?.ToString() ?? "127.0.0.1");
            // The field is left out entirely when the code is null or empty.
            if (!string.IsNullOrEmpty(bankCode))
            {
                pay.AddRequestData("vnp_BankCode", bankCode);
            }
            return pay.CreateRequestUrl(vnPay["BaseUrl"], vnPay["HashSecret"]);
        }

        // The gateway signs its answer like the request: every vnp_ field but the hash, with the same secret.
        public bool ValidateSignature(NameValueCollection query)
        {
            var pay = new VnPayLibrary();
            foreach (string? key in query)
            {
                // Null keys, which NameValueCollection allows, and keys without the vnp_ prefix
                // are skipped.
                if (key != null && key.StartsWith("vnp_") && key != "vnp_SecureHash" && key != "vnp_SecureHashType")
                {
                    pay.AddResponseData(key, query[key]);
                }
            }
            return pay.ValidateSignature(query["vnp_SecureHash"], _config["VnPay:HashSecret"]);
        }
    }
}
