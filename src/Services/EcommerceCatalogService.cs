using System.Diagnostics;
using System.Net;
using System.Text;
using CommerceDeDetail.Models;

namespace CommerceDeDetail.Services;

/// <summary>
/// Writes index.html, the web catalogue of the active products with prices, stock and photos.
/// </summary>
public sealed class EcommerceCatalogService
{
    public EcommerceCatalogService(string folder)
    {
        CatalogPath = Path.Combine(folder, "index.html");
    }

    public string CatalogPath { get; }

    public string Generate(IReadOnlyList<Product> products, string shopName)
    {
        var html = new StringBuilder($"<!DOCTYPE html><html lang=\"fr\"><head><meta charset=\"utf-8\"><title>{WebUtility.HtmlEncode(shopName)}</title></head><body><h1>{WebUtility.HtmlEncode(shopName)}</h1>\n");
        foreach (var product in products.Where(p => !p.IsArchived))
        {
            var photo = product.PhotoData is null ? "" : $"<img src=\"data:image;base64,{Convert.ToBase64String(product.PhotoData)}\" width=\"160\">";
            html.Append($"<div class=\"produit\">{photo}<h2>{WebUtility.HtmlEncode(product.Name)}</h2><p>{product.UnitPrice:0}</p><p>{(product.Stock > 0 ? $"En stock : {product.Stock}" : "Rupture")}</p></div>\n");
        }

        Directory.CreateDirectory(Path.GetDirectoryName(CatalogPath)!);
        File.WriteAllText(CatalogPath, html.Append("</body></html>\n").ToString());
        return CatalogPath;
    }

    public void Open() => Process.Start(new ProcessStartInfo(CatalogPath) { UseShellExecute = true });
}
