// Backend stand-in: the web shop's REST API is not part of this project, so this small server
// takes its place on 127.0.0.1. It keeps every collection in memory, loaded from a seed JSON file
// (setting "Seed", e.g. --Seed other.json; default seed.json beside the program), checks logins
// itself, and stands in for two outside services: the SMS one-time code (written to this console)
// and the VNPay payment gateway (which always answers unpaid).
using System.Text.Json.Nodes;
using Stubs.Api;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSingleton(new Kho(builder.Configuration["Seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json")));
var app = builder.Build();
var kho = app.Services.GetRequiredService<Kho>();

app.MapPost("/api/TaiKhoan/DangNhap", (JsonObject dangNhap) =>
    kho.DangNhap(Kho.Lay(dangNhap, "tenDangNhap"), Kho.Lay(dangNhap, "matKhau")) is { } taiKhoan
        ? Results.Ok(taiKhoan) : Results.Unauthorized());

app.MapPost("/api/XacThuc/{sdt}", (string sdt) =>
{
    kho.TaoMa(sdt);
    return Results.Ok();
});
app.MapPost("/api/XacThuc/{sdt}/{ma}", (string sdt, string ma) =>
    kho.KiemTraMa(sdt, ma) ? Results.Ok() : Results.BadRequest());

app.MapGet("/api/{bang}", (string bang) => kho.DanhSach(bang) is { } ds ? Results.Ok(ds) : Results.NotFound());
app.MapPost("/api/{bang}", (string bang, JsonObject item) => kho.Them(bang, item) is { } moi ? Results.Ok(moi) : Results.NotFound());
app.MapPut("/api/{bang}/{id?}", (string bang, string? id, JsonObject item) =>
    kho.Sua(bang, id ?? Kho.Lay(item, "id"), item) ? Results.Ok(item) : Results.NotFound());
app.MapDelete("/api/{bang}/{id}", (string bang, string id) => kho.Xoa(bang, id) ? Results.Ok() : Results.NotFound());

// Payment gateway stand-in: no payment is taken; the browser goes back unpaid (24: cancelled by the customer).
app.MapGet("/vnpay", (string vnp_ReturnUrl, string vnp_TxnRef) =>
    Results.Redirect($"{vnp_ReturnUrl}?vnp_ResponseCode=24&vnp_TransactionStatus=02&vnp_TxnRef={Uri.EscapeDataString(vnp_TxnRef)}"));

app.Run();
