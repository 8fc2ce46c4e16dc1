/*
 * Sets up the Blazor Server front end: interactive components, browser local storage, AutoMapper
 * and scoped API services sharing one HttpClient per scope. The address parser is a singleton.
 */
using API.HeThong;
using API.HeThong.IHeThong;
using Blazored.LocalStorage;
using JollyWeb;
using JollyWeb.Components;
using JollyWeb.Service;
using JollyWeb.Service.IService;
using Microsoft.Extensions.FileProviders;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddBlazoredLocalStorage();
builder.Services.AddHttpContextAccessor();
builder.Services.AddAutoMapper(typeof(MappingConfig));
// If ApiUrl is missing, new Uri throws when the first service needing an HttpClient is resolved;
// the ! only silences the null warning.
builder.Services.AddScoped(sp => new HttpClient { BaseAddress = new Uri(builder.Configuration["ApiUrl"]!) });
builder.Services.AddScoped<IApiService, ApiService>();
builder.Services.AddScoped<IKhachHangService, KhachHangService>();
builder.Services.AddScoped<IChiTietMonAnService, ChiTietMonAnService>();
builder.Services.AddScoped<IHoaDonService, HoaDonService>();
builder.Services.AddScoped<ITaiKhoanService, TaiKhoanService>();
builder.Services.AddScoped<IVnPayService, VnPayService>();
builder.Services.AddSingleton<IXuLyDiaChi, XuLyDiaChi>();

var app = builder.Build();

// PhysicalFileProvider throws at startup when node_modules/sweetalert2/dist does not exist, so the
// npm packages must be installed first.
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(Path.Combine(app.Environment.ContentRootPath, "node_modules", "sweetalert2", "dist")),
    RequestPath = "/lib/sweetalert2"
});
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();
