// Replaces the shop's backend: the stand-in server (POST /Users/Market.aspx by X-MFUNC, media under /pics/, the pay page /Users/Pay.aspx, the post-tracking page /Users/post.aspx, the rules page /Rules.aspx, the product page /Searchshop.aspx and the app's download link).
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using TorriTec.Server;

public static class TorriTecServer
{
    /// <summary>
    /// Builds the server bound to 127.0.0.1:port (0 = a free port; read app.Urls after StartAsync), its data
    /// loaded from seedFile (default seed.json beside the assembly) and kept in memory for this instance.
    /// </summary>
    public static WebApplication Create(int port, string seedFile = null)
    {
        var shop = new Shop(Shop.LoadSeed(seedFile ?? Path.Combine(AppContext.BaseDirectory, "seed.json")));

        var builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.WebHost.UseKestrelCore();
        builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
        var app = builder.Build();
        app.Run(ctx => Handle(shop, ctx));
        return app;
    }

    static async Task Handle(Shop shop, HttpContext ctx)
    {
        var req = ctx.Request;
        var path = req.Path.Value ?? "";
        var baseUrl = req.Scheme + "://" + req.Host.Value + "/";

        if (HttpMethods.IsPost(req.Method) && path.Equals("/Users/Market.aspx", StringComparison.OrdinalIgnoreCase))
        {
            string func = req.Headers["X-MFUNC"].ToString();
            string token = req.Headers["X-Token"].ToString();
            string body = null;
            IFormFile file = null;
            if (req.HasFormContentType)
            {
                var form = await req.ReadFormAsync();
                file = form.Files["File"];
            }
            else
            {
                using var reader = new StreamReader(req.Body);
                body = await reader.ReadToEndAsync();
            }
            byte[] upload = null;
            if (file != null)
            {
                using var ms = new MemoryStream();
                await file.CopyToAsync(ms);
                upload = ms.ToArray();
            }
            string json = shop.Call(func, token, body, baseUrl, file?.FileName, upload);
            ctx.Response.StatusCode = 200;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            await ctx.Response.WriteAsync(json);
            return;
        }

        if (HttpMethods.IsGet(req.Method) && path.StartsWith("/pics/", StringComparison.OrdinalIgnoreCase))
        {
            var media = shop.GetMedia(Uri.UnescapeDataString(path.Substring("/pics/".Length)));
            if (media == null) { ctx.Response.StatusCode = 404; return; }
            ctx.Response.ContentType = media.Value.ContentType;
            ctx.Response.ContentLength = media.Value.Bytes.Length;
            await ctx.Response.Body.WriteAsync(media.Value.Bytes);
            return;
        }

        if (HttpMethods.IsGet(req.Method) && path.Equals("/Users/Pay.aspx", StringComparison.OrdinalIgnoreCase))
        {
            string link = shop.Pay(req.Query["fid"].ToString(), req.Query["chargeid"].ToString(), req.Query["key"].ToString());
            if (link == null) { ctx.Response.StatusCode = 404; return; }
            ctx.Response.StatusCode = 200;
            ctx.Response.Headers.Location = link;
            ctx.Response.ContentType = "text/plain; charset=utf-8";
            await ctx.Response.WriteAsync(link);
            return;
        }

        if (HttpMethods.IsGet(req.Method) && path.Equals("/Users/post.aspx", StringComparison.OrdinalIgnoreCase))
        {
            ctx.Response.ContentType = "text/plain; charset=utf-8";
            await ctx.Response.WriteAsync(shop.PostTracking(req.Query["q"].ToString()));
            return;
        }

        if (HttpMethods.IsGet(req.Method) && path.Equals("/Rules.aspx", StringComparison.OrdinalIgnoreCase))
        {
            ctx.Response.StatusCode = 200;
            ctx.Response.ContentType = "text/html; charset=utf-8";
            await ctx.Response.WriteAsync("<html dir=\"rtl\"><body>" + shop.PageHtml("Rules") + "</body></html>");
            return;
        }

        if (HttpMethods.IsGet(req.Method) && path.Equals("/Searchshop.aspx", StringComparison.OrdinalIgnoreCase))
        {
            ctx.Response.ContentType = "text/html; charset=utf-8";
            await ctx.Response.WriteAsync("<html dir=\"rtl\"><body>" + shop.ProductsHtml(req.Query["SearchBox"].ToString(), baseUrl) + "</body></html>");
            return;
        }

        if (HttpMethods.IsGet(req.Method) && shop.IsDownload(path.TrimStart('/')))
        {
            ctx.Response.ContentType = "application/vnd.android.package-archive";
            ctx.Response.ContentLength = Media.Apk.Length;
            await ctx.Response.Body.WriteAsync(Media.Apk);
            return;
        }

        ctx.Response.StatusCode = 404;
    }
}
