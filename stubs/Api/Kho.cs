// Part of the backend stand-in (see Program.cs): the in-memory store.
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace Stubs.Api
{
    public class Kho
    {
        private readonly Dictionary<string, List<JsonObject>> _bang = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _maXacThuc = new();

        // Where the SMS stand-in "sends" its codes.
        public TextWriter Sms { get; set; } = Console.Out;

        public Kho(string seedPath)
        {
            foreach (var (ten, ds) in JsonNode.Parse(File.ReadAllText(seedPath))!.AsObject())
            {
                _bang[ten] = ds!.AsArray().Select(x => x!.DeepClone().AsObject()).ToList();
            }
        }

        public static string? Lay(JsonObject item, string ten) =>
            item.FirstOrDefault(p => string.Equals(p.Key, ten, StringComparison.OrdinalIgnoreCase)).Value?.ToString();

        private static void Bo(JsonObject item, string ten)
        {
            foreach (var key in item.Select(p => p.Key).Where(k => k.Equals(ten, StringComparison.OrdinalIgnoreCase)).ToList())
            {
                item.Remove(key);
            }
        }

        // Passwords stay here: what goes out is a copy without them.
        private static JsonObject BanSao(JsonObject item)
        {
            var copy = item.DeepClone().AsObject();
            Bo(copy, "matKhau");
            return copy;
        }

        public List<JsonObject>? DanhSach(string bang)
        {
            lock (_bang)
            {
                return _bang.TryGetValue(bang, out var ds) ? ds.Select(BanSao).ToList() : null;
            }
        }

        public JsonObject? Them(string bang, JsonObject item)
        {
            lock (_bang)
            {
                if (!_bang.TryGetValue(bang, out var ds))
                {
                    return null;
                }
                Bo(item, "id");
                item["id"] = Guid.NewGuid().ToString("N")[..12];
                ds.Add(item);
                return BanSao(item);
            }
        }

        public bool Sua(string bang, string? id, JsonObject item)
        {
            lock (_bang)
            {
                var i = _bang.TryGetValue(bang, out var ds) ? ds.FindIndex(x => Lay(x, "id") == id) : -1;
                if (i < 0)
                {
                    return false;
                }
                ds![i] = item;
                return true;
            }
        }

        public bool Xoa(string bang, string id)
        {
            lock (_bang)
            {
                return _bang.TryGetValue(bang, out var ds) && ds.RemoveAll(x => Lay(x, "id") == id) > 0;
            }
        }

        public JsonObject? DangNhap(string? tenDangNhap, string? matKhau)
        {
            lock (_bang)
            {
                var taiKhoan = _bang["TaiKhoan"].FirstOrDefault(t =>
                    Lay(t, "tenDangNhap") == tenDangNhap && !string.IsNullOrEmpty(matKhau) && Lay(t, "matKhau") == matKhau);
                return taiKhoan == null ? null : BanSao(taiKhoan);
            }
        }

        // SMS stand-in: a random six-digit code for the phone, good for one check.
        public void TaoMa(string sdt)
        {
            lock (_maXacThuc)
            {
                _maXacThuc[sdt] = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
                Sms.WriteLine($"[SMS stand-in] Mã xác thực cho {sdt}: {_maXacThuc[sdt]}");
                Sms.Flush();
            }
        }

        public bool KiemTraMa(string sdt, string ma)
        {
            lock (_maXacThuc)
            {
                return _maXacThuc.TryGetValue(sdt, out var dung) && dung == ma && _maXacThuc.Remove(sdt);
            }
        }
    }
}
