using System.Net;
using System.Net.Http;
using System.Text.Json;

namespace CommerceDeDetail.Services;

/// <summary>
/// A local HTTP service on 127.0.0.1 (port from COMMERCEDEDETAIL_API_PORT, else 5088) for the other
/// programs of the shop: GET /health, GET /products (the active catalogue with stock and variants).
/// </summary>
public sealed class BackendApiService
{
    public const string PortVariable = "COMMERCEDEDETAIL_API_PORT";
    private readonly StoreDataService store;
    private HttpListener? listener;

    public BackendApiService(StoreDataService store, int? port = null)
    {
        this.store = store;
        Port = port ?? (int.TryParse(Environment.GetEnvironmentVariable(PortVariable), out var configured) ? configured : 5088);
    }

    public int Port { get; }

    public string BaseUrl => $"http://127.0.0.1:{Port}/";

    public bool IsRunning => listener?.IsListening == true;

    public void Start()
    {
        if (IsRunning) return;
        listener = new HttpListener();
        listener.Prefixes.Add(BaseUrl);
        listener.Start();
        _ = ServeAsync(listener);
    }

    public void Stop()
    {
        listener?.Close();
        listener = null;
    }

    public async Task<bool> CheckHealthAsync()
    {
        using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
        try
        {
            return (await client.GetAsync(BaseUrl + "health")).IsSuccessStatusCode;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            return false;
        }
    }

    private async Task ServeAsync(HttpListener server)
    {
        while (server.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await server.GetContextAsync();
            }
            catch (Exception ex) when (ex is HttpListenerException or ObjectDisposedException)
            {
                return;
            }

            var path = context.Request.Url?.AbsolutePath.TrimEnd('/');
            var variants = path == "/products" ? store.LoadVariants().ToLookup(v => v.ProductSku) : null;
            object? body = path switch
            {
                "/health" => new { Status = "ok" },
                "/products" => store.LoadProducts(false).Where(p => !p.IsArchived).Select(p => new
                {
                    p.Sku, p.Name, p.Barcode, p.Category, p.Brand, p.UnitPrice, p.Stock,
                    Variants = variants![p.Sku].Select(v => new { v.Sku, v.Size, v.Color, v.Stock, Price = p.UnitPrice + v.PriceAdjustment })
                }).ToList(),
                _ => null
            };
            context.Response.StatusCode = body is null ? 404 : 200;
            context.Response.ContentType = "application/json; charset=utf-8";
            await context.Response.OutputStream.WriteAsync(JsonSerializer.SerializeToUtf8Bytes(body ?? new { Error = "introuvable" }));
            context.Response.Close();
        }
    }
}
