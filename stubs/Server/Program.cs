// Stand-in for the content library, accounts and update servers the Library talks to (the real services are not here).
// Routes by path only (requests arrive through the proxy setting in absolute form, https ones through Tunnel.cs);
// catalogue.json beside it is its data.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;

public static class LibraryServer
{
    // Settings: --urls (default http://127.0.0.1:5080), LIBRARY_SERVER_DATA (made files, uploaded pictures; default a temp folder),
    // LIBRARY_SERVER_CATALOGUE (default catalogue.json beside the program; re-read when the file changes).
    public static void Main(string[] args)
    {
        string url = "http://127.0.0.1:5080";
        for (int i = 0; i < args.Length; i++)
            if (args[i] == "--urls" && i + 1 < args.Length) url = args[i + 1];
            else if (args[i].StartsWith("--urls=")) url = args[i].Substring(7);
        string data = Environment.GetEnvironmentVariable("LIBRARY_SERVER_DATA");
        if (string.IsNullOrEmpty(data)) data = Directory.CreateTempSubdirectory("library-server-").FullName;
        WebApplication app = Start(url, data);
        Console.WriteLine("Library server stand-in listening on " + url + " (data: " + data + ")");
        app.WaitForShutdown();
    }

    // Returns a started server; call StopAsync to end it.
    public static WebApplication Start(string url, string dataDir, string cataloguePath = null)
    {
        if (string.IsNullOrEmpty(cataloguePath)) cataloguePath = Environment.GetEnvironmentVariable("LIBRARY_SERVER_CATALOGUE");
        if (string.IsNullOrEmpty(cataloguePath)) cataloguePath = Path.Combine(AppContext.BaseDirectory, "catalogue.json");
        Directory.CreateDirectory(dataDir);
        WebApplicationBuilder builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        X509Certificate2 certificate = Tunnel.MakeCertificate(dataDir);
        Uri uri = new Uri(url);
        builder.WebHost.UseKestrelCore().ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Parse(uri.Host), uri.Port,
            listen => listen.Use(next => connection => Tunnel.Run(connection, next, certificate))));
        builder.Services.AddRoutingCore();
        WebApplication app = builder.Build();
        app.Use(async (ctx, next) => {
            await next();
            HttpRequest r = ctx.Request;
            Console.WriteLine(r.Method + " " + r.Host + r.Path + r.QueryString + " -> " + ctx.Response.StatusCode);
        });
        new Site(cataloguePath, dataDir).Map(app);
        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }
}

class Catalogue
{
    public string library, updates;
    public string[] featured, proOptimized;
    public LibraryVersion version;
    public List<CatalogueItem> items;
}
class LibraryVersion { public string version, date; public Dictionary<string, string> files; }
class CatalogueItem
{
    public string id, displayName, contentType, tagline, description, featuredDescription, author, version, date, arguments, window_name, min_support;
    public int leap_required;
    public string[] tags, tool_types, files;
    public string Name { get { return new string(displayName.Where(char.IsLetterOrDigit).ToArray()); } }
}
class Account { public string username, password, email, display_name, bio = "", picPath, picName; public List<string> collections = new List<string>(); }

class Site
{
    static readonly JsonSerializerOptions Json = new JsonSerializerOptions { IncludeFields = true, PropertyNamingPolicy = null, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    const int PageSize = 20;
    readonly string cataloguePath, dataDir;
    readonly object gate = new object();
    Catalogue catalogue;
    DateTime catalogueTime;
    Dictionary<string, Func<byte[]>> makers;                      // "media/..." -> the file's bytes
    readonly Dictionary<string, Tuple<byte[], string>> made = new Dictionary<string, Tuple<byte[], string>>();
    /// <summary>
    /// Accounts and sessions live only in memory here, so a restart forgets every registration and
    /// sign-in, unlike a real accounts service.
    /// </summary>
    readonly Dictionary<string, Account> users = new Dictionary<string, Account>();
    readonly Dictionary<string, string> sessions = new Dictionary<string, string>();  // sessionid -> username

    public Site(string cataloguePath, string dataDir) { this.cataloguePath = cataloguePath; this.dataDir = dataDir; }

    Catalogue Cat {
        get {
            lock (gate) {
                DateTime t = File.GetLastWriteTimeUtc(cataloguePath);
                if (catalogue == null || t != catalogueTime) {
                    catalogue = JsonSerializer.Deserialize<Catalogue>(File.ReadAllText(cataloguePath), Json);
                    catalogueTime = t;
                    makers = new Dictionary<string, Func<byte[]>>();
                    foreach (CatalogueItem i in catalogue.items)
                        foreach (string pt in i.files) { string p = pt; makers["media/" + i.id + "/" + FileName(i, p)] = () => Make(i, p); }
                    foreach (KeyValuePair<string, string> f in catalogue.version.files) { string n = f.Value; makers["media/" + n] = () => Encoding.UTF8.GetBytes("placeholder installer " + n + "\n"); }
                }
                return catalogue;
            }
        }
    }

    public void Map(WebApplication app)
    {
        string[] getHead = { "GET", "HEAD" };
        app.MapMethods("/generate_204", getHead, () => Results.StatusCode(204));
        app.MapGet("/recent/", (HttpRequest r) => Page(r, Cat.items.OrderByDescending(i => i.date, StringComparer.Ordinal).ThenByDescending(i => int.TryParse(i.id, out int n) ? n : 0).ToList()));
        app.MapGet("/active-items/", (HttpRequest r) => Page(r, Cat.items));
        app.MapGet("/featured/", (HttpRequest r) => Page(r, Pick(Cat.featured)));
        app.MapGet("/pro-optimized/", (HttpRequest r) => Page(r, Pick(Cat.proOptimized)));
        app.MapGet("/search/", (HttpRequest r) => {
            string q = r.Query["q"].ToString();
            string field = r.Query["field"].ToString();
            string[] fields = (string.IsNullOrEmpty(field) ? "name,description,author,tag" : field).Split(',').Select(f => f.Trim()).ToArray();
            Func<string, bool> has = s => s != null && s.Contains(q, StringComparison.OrdinalIgnoreCase);
            return Page(r, Cat.items.Where(i => fields.Any(f => f == "name" ? has(i.displayName) : f == "description" ? has(i.description)
                : f == "author" ? has(i.author) : f == "tag" && i.tags.Any(has))).ToList());
        });
        app.MapGet("/browserItem/{id}", (string id) => {
            CatalogueItem item = Cat.items.FirstOrDefault(i => i.id == id);
            return item == null ? Results.Json(new { detail = "Not found." }, Json, null, 404) : Results.Json(BrowserItem(item), Json);
        });
        app.MapGet("/version/", () => {
            LibraryVersion v = Cat.version;
            return Results.Json(new { version = v.version, downloadableItems = v.files.Select(f => new {
                id = "lib-" + (f.Key.StartsWith("WIN") ? "win" : f.Key.StartsWith("OSX") ? "osx" : "linux"), browserItem = "",
                itemFile = Cat.updates + "/media/" + f.Value, platformType = f.Key, version = v.version, lastUpdated = v.date, createdAt = v.date }) }, Json);
        });
        app.MapMethods("/media/{**path}", getHead, async (HttpContext ctx, string path) => {
            Tuple<byte[], string> file = FileBytes("media/" + path);
            if (file == null) { ctx.Response.StatusCode = 404; return; }
            ctx.Response.ContentType = ContentType(path);
            ctx.Response.ContentLength = file.Item1.Length;
            ctx.Response.Headers["X-File-Integrity"] = file.Item2;
            if (!HttpMethods.IsHead(ctx.Request.Method)) await ctx.Response.Body.WriteAsync(file.Item1);
        });
        MapAccounts(app);
    }

    // ---------- content ----------

    List<CatalogueItem> Pick(string[] ids) { return ids.Select(id => Cat.items.FirstOrDefault(i => i.id == id)).Where(i => i != null).ToList(); }

    IResult Page(HttpRequest r, List<CatalogueItem> all)
    {
        int page = int.TryParse(r.Query["page"], out int p) && p > 0 ? p : 1;
        Func<int, string> link = n => r.Scheme + "://" + r.Host + r.Path + QueryString.Create(
            r.Query.Where(kv => kv.Key != "page").Select(kv => new KeyValuePair<string, string>(kv.Key, kv.Value.ToString()))
                .Append(new KeyValuePair<string, string>("page", n.ToString())));
        return Results.Json(new { next = page * PageSize < all.Count ? link(page + 1) : null,
            results = all.Skip((page - 1) * PageSize).Take(PageSize).Select(BrowserItem).ToList() }, Json);
    }

    object BrowserItem(CatalogueItem i)
    {
        return new {
            i.id, i.displayName, description = i.description ?? "", featuredDescription = i.featuredDescription ?? "", tagline = i.tagline ?? "",
            i.contentType, i.leap_required, shareableLink = Cat.library + "/share/" + i.id, version = i.version ?? "1.0", min_support = i.min_support ?? "",
            arguments = i.arguments ?? "", window_name = i.window_name ?? "", tool_types = i.tool_types ?? new string[0],
            downloadableItems = i.files.Select(pt => new { id = i.id + "-" + Short(pt), browserItem = i.id, itemFile = Cat.library + "/media/" + i.id + "/" + FileName(i, pt),
                platformType = pt, version = i.version ?? "1.0", lastUpdated = i.date, createdAt = i.date }).ToList()
        };
    }

    static string Short(string platformType)
    {
        switch (platformType) {
            case "LINUX Binary": return "linux";
            case "WIN Binary": return "win";
            case "OSX Binary": return "osx";
            case "2D Preview": return "2d";
            case "3D Preview": return "3d";
            default: return "banner";
        }
    }

    static string FileName(CatalogueItem i, string platformType)
    {
        string s = Short(platformType);
        if (platformType.Contains("Binary")) return i.Name + "-" + (i.version ?? "1.0") + "-" + s + ".zip";
        return i.Name + "-" + s + (s == "3d" && i.contentType == "video" ? ".mp4" : ".png");
    }

    /// <summary>
    /// Files are made on demand from the item rather than stored. Binaries become a one-file zip
    /// holding a placeholder program, images become a one-colour PNG coloured from the SHA-256 of
    /// the id, and 3D video becomes a line of text, unlike a real library, which serves the
    /// published files.
    /// </summary>
    static byte[] Make(CatalogueItem i, string platformType)
    {
        byte[] h = SHA256.HashData(Encoding.UTF8.GetBytes(i.id));
        switch (Short(platformType)) {
            case "linux": return Zip(i.Name + ".x86_64", "#!/bin/sh\necho \"" + i.Name + " ran\"\n", 0x1ED);   // 0755
            case "win": return Zip(i.Name + ".exe", "MZ placeholder for " + i.Name + "\n", 0x1A4);           // 0644
            case "osx": return Zip(i.Name + ".app", "placeholder for " + i.Name + "\n", 0x1ED);
            case "2d": return Png(320, 180, h);
            case "banner": return Png(640, 240, h);
            default: return i.contentType == "video" ? Encoding.UTF8.GetBytes("placeholder video " + i.Name + "\n") : Png(512, 512, h);
        }
    }

    Tuple<byte[], string> FileBytes(string path)
    {
        Func<byte[]> maker;
        lock (gate) {
            Catalogue c = Cat;
            if (made.TryGetValue(path, out Tuple<byte[], string> done)) return done;
            if (!makers.TryGetValue(path, out maker)) return null;
        }
        byte[] body = maker();
        string file = Path.Combine(dataDir, path);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllBytes(file, body);
        Tuple<byte[], string> result = Tuple.Create(body, Convert.ToHexString(SHA256.HashData(body)).ToLowerInvariant());
        lock (gate) made[path] = result;
        return result;
    }

    static string ContentType(string path)
    {
        switch (Path.GetExtension(path)) {
            case ".png": return "image/png";
            case ".jpg": case ".jpeg": return "image/jpeg";
            case ".zip": return "application/zip";
            case ".mp4": return "video/mp4";
            default: return "application/octet-stream";
        }
    }

    // A zip holding one file with the given unix mode, same bytes every time.
    static byte[] Zip(string name, string content, int mode)
    {
        MemoryStream ms = new MemoryStream();
        using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true)) {
            ZipArchiveEntry e = zip.CreateEntry(name, CompressionLevel.Optimal);
            e.LastWriteTime = new DateTimeOffset(2026, 1, 1, 0, 0, 0, TimeSpan.Zero);
            e.ExternalAttributes = (mode | 0x8000) << 16;   // regular file
            using (Stream s = e.Open()) s.Write(Encoding.UTF8.GetBytes(content));
        }
        return ms.ToArray();
    }

    // A blank (one colour) RGB PNG.
    static byte[] Png(int w, int h, byte[] rgb)
    {
        byte[] raw = new byte[(w * 3 + 1) * h];
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
                for (int k = 0; k < 3; k++) raw[y * (w * 3 + 1) + 1 + x * 3 + k] = (byte)(64 + rgb[k] / 2);
        MemoryStream z = new MemoryStream();
        using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw);
        MemoryStream png = new MemoryStream();
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        Chunk(png, "IHDR", BigEndian(w).Concat(BigEndian(h)).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray());
        Chunk(png, "IDAT", z.ToArray());
        Chunk(png, "IEND", new byte[0]);
        return png.ToArray();
    }
    static byte[] BigEndian(int v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }
    static void Chunk(Stream s, string type, byte[] data)
    {
        byte[] td = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
        uint crc = 0xFFFFFFFF;
        foreach (byte b in td) { crc ^= b; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1; }
        s.Write(BigEndian(data.Length));
        s.Write(td);
        s.Write(BigEndian((int)~crc));
    }

    // ---------- accounts ----------

    static IResult Status(string status) { return Results.Json(new { status }, Json); }
    static string NewToken() { return Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant(); }
    static async Task<IFormCollection> Form(HttpRequest r) { return r.HasFormContentType ? await r.ReadFormAsync() : FormCollection.Empty; }
    static object Profile(Account a) { return new { a.display_name, a.email, profile_pic = a.picName ?? "", a.bio }; }
    static IResult Collections(Account a) { return Results.Json(new { collections = a.collections.ToArray() }, Json); }

    Account SignedIn(HttpRequest r)
    {
        string sid = r.Cookies["sessionid"];
        lock (gate) return sid != null && sessions.TryGetValue(sid, out string name) && users.TryGetValue(name, out Account a) ? a : null;
    }

    void MapAccounts(WebApplication app)
    {
        app.MapGet("/accounts/token/", (HttpResponse res) => {
            res.Headers.Append("Set-Cookie", "csrftoken=" + NewToken() + "; Path=/");
            return Status("success");
        });
        app.MapPost("/accounts/register/", async (HttpRequest r) => {
            IFormCollection f = await Form(r);
            string username = f["username"], email = f["email"], name = f["display_name"];
            lock (gate) {
                if (string.IsNullOrEmpty(username)) return Status("username_not_provided");
                if (users.ContainsKey(username)) return Status("duplicate_username");
                if (string.IsNullOrEmpty(email) || !email.Contains('@')) return Status("invalid_email");
                if (users.Values.Any(a => string.Equals(a.email, email, StringComparison.OrdinalIgnoreCase))) return Status("duplicate_email");
                users[username] = new Account { username = username, password = f["password"], email = email, display_name = string.IsNullOrEmpty(name) ? username : name };
            }
            return Status("success");
        });
        app.MapPost("/accounts/login/", async (HttpRequest r, HttpResponse res) => {
            IFormCollection f = await Form(r);
            string username = f["username"], sid = NewToken();
            lock (gate) {
                if (!users.TryGetValue(username ?? "", out Account a) || a.password != f["password"]) return Status("invalid_credentials");
                sessions[sid] = username;
            }
            res.Headers.Append("Set-Cookie", "sessionid=" + sid + "; Path=/");
            return Status("success");
        });
        app.MapPost("/accounts/logout/", (HttpRequest r) => {
            string sid = r.Cookies["sessionid"];
            lock (gate) if (sid != null) sessions.Remove(sid);
            return Status("success");
        });
        app.MapGet("/accounts/profile/", (HttpRequest r) => {
            Account a = SignedIn(r);
            return a == null ? Results.StatusCode(403) : Results.Json(Profile(a), Json);
        });
        app.MapPost("/accounts/profile/", async (HttpRequest r) => {
            Account a = SignedIn(r);
            if (a == null) return Results.StatusCode(403);
            IFormCollection f = await Form(r);
            IFormFile pic = f.Files["profile_pic"];
            string picPath = null, picName = null;
            if (pic != null) {
                string ext = Path.GetExtension(pic.FileName);
                if (string.IsNullOrEmpty(ext)) ext = pic.ContentType == "image/jpeg" ? ".jpg" : ".png";
                picName = "profile_pics/" + a.username + "_profile_pic" + ext;
                picPath = Path.Combine(dataDir, picName);
                Directory.CreateDirectory(Path.GetDirectoryName(picPath));
                using (FileStream fs = File.Create(picPath)) await pic.CopyToAsync(fs);
            }
            lock (gate) {
                if (f.ContainsKey("display_name")) a.display_name = f["display_name"];
                if (f.ContainsKey("email")) a.email = f["email"];
                if (f.ContainsKey("bio")) a.bio = f["bio"];
                if (pic != null) { a.picPath = picPath; a.picName = picName; }
            }
            return Status("success");
        });
        app.MapGet("/accounts/profile_pic/", (HttpRequest r) => {
            Account a = SignedIn(r);
            if (a == null) return Results.StatusCode(403);
            return a.picPath == null || !File.Exists(a.picPath) ? Results.NotFound() : Results.Bytes(File.ReadAllBytes(a.picPath), ContentType(a.picPath));
        });
        // This stub answers success for any known email but sends no mail and leaves the password
        // unchanged, unlike a real accounts service, which starts the reset by mail.
        app.MapPost("/accounts/reset_passwd/", async (HttpRequest r) => {
            string email = (await Form(r))["email"];
            lock (gate) return Status(users.Values.Any(a => string.Equals(a.email, email, StringComparison.OrdinalIgnoreCase)) ? "success" : "invalid_email");
        });
        app.MapGet("/accounts/confirmed/", (HttpRequest r) => {
            string username = r.Query["username"];
            if (string.IsNullOrEmpty(username)) return Status("username_not_provided");
            lock (gate) return Status(users.ContainsKey(username) ? "success" : "username_not_found");   // registered users count as verified
        });
        // This stub only checks that the username exists and sends no email, unlike a real
        // accounts service, which sends the mail.
        app.MapPost("/accounts/resend_email/", async (HttpRequest r) => {
            string username = (await Form(r))["username"];
            lock (gate) return Status(username != null && users.ContainsKey(username) ? "success" : "username_not_found");
        });
        app.MapPost("/accounts/change_passwd/", async (HttpRequest r) => {
            Account a = SignedIn(r);
            if (a == null) return Results.StatusCode(403);
            IFormCollection f = await Form(r);
            string oldPassword = f["old_password"], newPassword = f["new_password"];
            lock (gate) {
                if (a.password != oldPassword) return Status("wrong_old_password");
                if (newPassword == null || newPassword.Length < 6) return Status("invalid_new_password");
                a.password = newPassword;
            }
            return Status("success");
        });
        app.MapDelete("/accounts/delete/", (HttpRequest r) => {
            Account a = SignedIn(r);
            if (a == null) return Results.StatusCode(403);
            lock (gate) {
                users.Remove(a.username);
                foreach (string sid in sessions.Where(s => s.Value == a.username).Select(s => s.Key).ToList()) sessions.Remove(sid);
            }
            if (a.picPath != null) File.Delete(a.picPath);
            return Status("success");
        });
        app.MapGet("/accounts/collections/", (HttpRequest r) => {
            Account a = SignedIn(r);
            if (a == null) return Results.StatusCode(403);
            lock (gate) return Collections(a);
        });
        app.MapPost("/accounts/collections/", async (HttpRequest r) => {
            Account a = SignedIn(r);
            if (a == null) return Results.StatusCode(403);
            string ids = (await Form(r))["project_ids"];
            lock (gate) {
                a.collections = (ids ?? "").Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).Distinct().ToList();
                return Collections(a);
            }
        });
    }
}
