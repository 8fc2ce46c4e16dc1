/*
 * Sets up a bUnit test context wired to two in-memory ASP.NET hosts: Api runs the backend, and Web
 * runs the app, whose service registrations fill in whatever bUnit itself lacks. Web's HttpClient
 * is replaced so that its requests go through Api's TestServer handler instead of the network.
 * Browser implements IJSRuntime, so Blazored.LocalStorage reads and writes its dictionary and
 * every other JS call is recorded for assertions. Ui runs each element lookup and event inside the
 * renderer's dispatcher. Disposing a Shop tears down the bUnit context first, then Web, then Api.
 */
using System.Text.Json.Nodes;
using Blazored.LocalStorage;
using Bunit;
using Bunit.TestDoubles;
using JollyWeb.Components;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Stubs.Api;

namespace JollyWeb.Tests;

// One shopper: the app's services as Program.cs registers them, talking to a fresh backend
// stand-in loaded from the sample seed, and a browser whose localStorage and dialogs the test reads.
public sealed class Shop : BunitContext
{
    /// <summary>
    /// WebApplicationFactory starts its host on first access to Server or Services, so Api starts
    /// when the HttpClient lambda or the Kho property first touches it.
    /// </summary>
    public WebApplicationFactory<Kho> Api { get; } = new();
    public WebApplicationFactory<App> Web { get; }
    public Browser Browser { get; } = new();
    /// <summary>
    /// Resolved from Api's container on each access, so tests read and write the same data the Web
    /// app's HTTP calls reach.
    /// </summary>
    public Kho Kho => Api.Services.GetRequiredService<Kho>();
    public BunitNavigationManager Nav => Services.GetRequiredService<BunitNavigationManager>();

    /// <summary>
    /// When khachHangId is given, it is preloaded under "KhachHangId" before any render, so
    /// components find it when they read storage; null leaves storage empty.
    /// </summary>
    public Shop(string? khachHangId = null)
    {
        // WaitForAssertion retries for up to this long, which covers renders that wait on HTTP
        // round trips between the two hosts.
        DefaultWaitTimeout = TimeSpan.FromSeconds(10);
        // The scoped registration overrides Web's own HttpClient, and the trailing slash in the
        // base address keeps relative request paths under "/api/"; the host name is never
        // resolved, because the handler hands requests straight to Api's TestServer.
        Web = new WebApplicationFactory<App>().WithWebHostBuilder(web => web.ConfigureTestServices(services =>
            services.AddScoped(_ => new HttpClient(Api.Server.CreateHandler()) { BaseAddress = new Uri("http://127.0.0.1/api/") })));
        // These registrations go into bUnit's own container, which is consulted before the
        // fallback provider, so they win over anything Web registers under the same types.
        Services.AddSingleton<IJSRuntime>(Browser);
        Services.AddBlazoredLocalStorage();
        // A single scope from Web supplies every service bUnit cannot resolve, so scoped services
        // such as the overridden HttpClient are one instance for the whole Shop.
        Services.AddFallbackServiceProvider(Web.Services.CreateScope().ServiceProvider);
        if (khachHangId != null)
        {
            Browser.Storage["KhachHangId"] = khachHangId;
        }
    }

    /// <summary>
    /// Tests count and index the result directly, for example Table("HoaDon") right after a
    /// checkout.
    /// </summary>
    public List<JsonObject> Table(string name) => Kho.DanhSach(name)!;

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        Web.Dispose();
        Api.Dispose();
    }
}

// localStorage kept in a dictionary; every other call (alert, Swal.fire) is written down.
public sealed class Browser : IJSRuntime
{
    public Dictionary<string, string> Storage { get; } = new();
    public List<string> Calls { get; } = new();

    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args) =>
        InvokeAsync<TValue>(identifier, CancellationToken.None, args);

    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args)
    {
        object? result = null;
        // The first argument, if it is a string, serves as the storage key; otherwise the key is
        // "", which only the default branch can get and it ignores the key.
        var key = args?.FirstOrDefault() as string ?? "";
        switch (identifier)
        {
            case "localStorage.getItem":
                // A missing key gives null.
                result = Storage.GetValueOrDefault(key);
                break;
            case "localStorage.setItem":
                // The second argument must be a string; any other type makes this cast throw
                // InvalidCastException.
                Storage[key] = (string)args![1]!;
                break;
            case "localStorage.removeItem":
                Storage.Remove(key);
                break;
            default:
                // The lock keeps concurrent Add calls from async continuations from corrupting the
                // list.
                lock (Calls)
                {
                    // For example, identifier "alert" with one message argument is stored as
                    // "alert " followed by the message, so tests match on the message text with
                    // Contains.
                    Calls.Add(identifier + " " + string.Join(" ", args ?? []));
                }
                break;
        }
        // Everything except a getItem hit returns null; InvokeVoidAsync asks for an interface
        // type, so the null cast succeeds.
        return ValueTask.FromResult((TValue)result!);
    }
}

// Events go through the renderer's dispatcher, so that a render in between can't leave a stale element.
public static class Ui
{
    /// <summary>
    /// The element is looked up inside the dispatched action, and GetResult blocks the test thread
    /// until that action has run; an index past the last match throws.
    /// </summary>
    private static void On<T>(IRenderedComponent<T> cut, string selector, int index, Action<AngleSharp.Dom.IElement> act)
        where T : Microsoft.AspNetCore.Components.IComponent =>
        cut.InvokeAsync(() => act(cut.FindAll(selector)[index])).GetAwaiter().GetResult();

    public static void Change<T>(this IRenderedComponent<T> cut, string selector, string value, int index = 0)
        where T : Microsoft.AspNetCore.Components.IComponent => On(cut, selector, index, e => e.Change(value));

    public static void Input<T>(this IRenderedComponent<T> cut, string selector, string value, int index = 0)
        where T : Microsoft.AspNetCore.Components.IComponent => On(cut, selector, index, e => e.Input(value));

    public static void Click<T>(this IRenderedComponent<T> cut, string selector, int index = 0)
        where T : Microsoft.AspNetCore.Components.IComponent => On(cut, selector, index, e => e.Click());

    /// <summary>
    /// Submit always targets the first match, since forms are not indexed.
    /// </summary>
    public static void Submit<T>(this IRenderedComponent<T> cut, string selector)
        where T : Microsoft.AspNetCore.Components.IComponent => On(cut, selector, 0, e => e.Submit());
}
