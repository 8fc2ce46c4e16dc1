// Stand-in for the VNPay merchant library (outside code, not available here): only the members
// that JollyWeb.Service.VnPayService calls. It builds a real signed request address.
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

        // Fields sorted by name, URL-encoded, signed with HMAC-SHA512 of the merchant secret.
        public string CreateRequestUrl(string baseUrl, string hashSecret)
        {
            var query = string.Join("&", _requestData.Select(kv => WebUtility.UrlEncode(kv.Key) + "=" + WebUtility.UrlEncode(kv.Value)));
            var hash = HMACSHA512.HashData(Encoding.UTF8.GetBytes(hashSecret), Encoding.UTF8.GetBytes(query));
            return $"{baseUrl}?{query}&vnp_SecureHash={Convert.ToHexString(hash).ToLowerInvariant()}";
        }
    }
}
