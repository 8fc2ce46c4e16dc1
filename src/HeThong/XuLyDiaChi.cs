/*
 * Builds a province, district and ward tree from a text file under the content root. Each line is
 * split on '|' and trimmed, and lines without exactly three parts are skipped. Walking the parts
 * top-down, each level reuses a place of the same name or adds one, so lines sharing a province or
 * district hang under one node.
 */
using API.HeThong.IHeThong;
using API.Models.ViewModels.BanHang;

namespace API.HeThong.IHeThong
{
    public interface IXuLyDiaChi
    {
        Task<List<DiaChiNhap>> ParseDiaChiAsync(string path);
    }
}

namespace API.HeThong
{
    // Reads the address file: one ward a line, as "province|district|ward".
    public class XuLyDiaChi : IXuLyDiaChi
    {
        private readonly IWebHostEnvironment _env;

        public XuLyDiaChi(IWebHostEnvironment env)
        {
            _env = env;
        }

        public async Task<List<DiaChiNhap>> ParseDiaChiAsync(string path)
        {
            var tinhThanh = new List<DiaChiNhap>();
            foreach (var line in await File.ReadAllLinesAsync(Path.Combine(_env.ContentRootPath, path)))
            {
                var parts = line.Split('|', StringSplitOptions.TrimEntries);
                if (parts.Length != 3)
                {
                    continue;
                }
                var con = tinhThanh;
                foreach (var ten in parts)
                {
                    // The match is exact and case-sensitive: "Hà Nội" and "hà nội" make two
                    // provinces.
                    var noi = con.FirstOrDefault(x => x.Ten == ten);
                    if (noi == null)
                    {
                        noi = new DiaChiNhap { Ten = ten };
                        con.Add(noi);
                    }
                    con = noi.Con;
                }
            }
            return tinhThanh;
        }
    }
}
