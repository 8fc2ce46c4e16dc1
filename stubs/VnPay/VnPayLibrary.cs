// Stand-in for the VNPay merchant library (outside code, not available here): only the members
// that JollyWeb.Service.VnPayService calls. It builds a real signed request address and checks the
// signature of the gateway's answer the same way.
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace VNPAY_CS_ASPX
{
    public class VnPayLibrary
    {
        private readonly SortedList<string, string> _requestData = new(StringComparer.Ordinal);

        public void AddRequestData(string key, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                _requestData[key] = value;
            }
        }

        public void AddResponseData(string key, string value) => AddRequestData(key, value);

        // Fields sorted by name, URL-encoded, signed with HMAC-SHA512 of the merchant secret.
        public string CreateRequestUrl(string baseUrl, string hashSecret) =>
            $"{baseUrl}?{Query()}&vnp_SecureHash={Sign(hashSecret)}";

        public bool ValidateSignature(string inputHash, string secretKey) =>
            string.Equals(inputHash, Sign(secretKey), StringComparison.OrdinalIgnoreCase);

        private string Query() =>
            string.Join("&", _requestData.Select(kv => WebUtility.UrlEncode(kv.Key) + "=" + WebUtility.UrlEncode(kv.Value)));

        private string Sign(string hashSecret) =>
            Convert.ToHexString(HMACSHA512.HashData(Encoding.UTF8.GetBytes(hashSecret), Encoding.UTF8.GetBytes(Query()))).ToLowerInvariant();
    }
}
