// Stand-in for the business-intelligence server that the app talks to over HTTP (WebServiceBase in 002,
// WebService in 001, serializers in 002/DataService/Serialization). It computes no reports from databases:
// every answer is built from the sample in sample.json and from the request, and it keeps per-session
// state (selected application and report, views, running indicator computations, database logins).
//
// Command line:
//   dotnet run --project stubs/Server -- --port 5099 [--idle-seconds 1200] [--compute-ms 1000]
//       [--basic] [--sso] [--token-seconds 300] [--cookieless] [--data path/to/sample.json]
//   --idle-seconds  a session unused this long has ended; later requests on it answer error 103
//   --compute-ms    how long an indicator computation runs; polls before that answer has-result="false"
//   --basic         require HTTP Basic authentication (a user of the sample) on every request;
//                   without it a Basic header is still checked when one is sent, and no header is fine
//   --sso           require a Bearer access token (see below) instead
//   --token-seconds lifetime of an access token issued in --sso mode
//   --cookieless    keep the session in the URL instead of a cookie (see Sessions below)
//
// Endpoints (paths relative to http://127.0.0.1:PORT/; "//" in a path is read as "/"):
//   Services/MobileService.asmx/<Method>  GetApiVersion, Ping, OpenSession, GetApplications, GetPortalText,
//     SelectApplication, GetApplicationDetails, SelectReport, GetCurrentReportView,
//     GetCurrentView, GetInitialView, SetSelectionForReport, GetFolderView, SetSelectionForFolder,
//     StartReportIndicatorsUpdate, GetReportIndicatorsUpdate, GetReportIndicators, GetHierarchy,
//     GetChildElements, FindElements, StartGetApplicationIndicator, FinishGetApplicationIndicator,
//     GetConnectRequirements, ConnectApplication, Disconnect
//   Session.aspx?application&report&mode      report page (HTML with the pelmerel.* meta tags and
//                                             window.Pelmerel.MobileAppConnector)
//   Handlers/ExportForMobile.ashx             document (exportType Pdf|PDF|Excel|XLSX|Word|DOCX|PowerPoint|PPTX),
//                                             file name as base64(UTF-8) in Content-Location
//   Services/DeltaMaster.asmx/<Method>        in-report script service (POST JSON); GetReportData
//                                             answers the report's rows, any other method echoes its arguments
//   MVC/<Controller>/<Action>                 in-report MVC call; Report/Rows answers the rows below
//                                             parentElementID, any other action echoes its arguments
// Sessions: cookie ASP.NET_SessionId, begun on the first request without one. After Disconnect, idle
// time or a server restart, every request on that cookie answers HTTP 500 <error error-no="103"/>, except
// GetApiVersion, Ping, OpenSession and the export, which begin a new session. With --cookieless no cookie
// is set: the session is the "(S(id))" segment in front of the path, and a request that would begin a
// session answers 302 with the relative Location "/(S(id))/path?query", as ASP.NET's cookieless sessions
// do. force-exc=<n> in any
// query answers error n. Database login: the wrapped calls (GetApplicationDetails, SelectReport,
// Session.aspx, StartReportIndicatorsUpdate, export) of an application with a "database" in the sample
// answer 200 with a databaseLoginError header until ConnectApplication or the username/password query
// arguments match; ConnectApplication answers a wrong login with its message as the body.
//
// Single sign-on authority (only with --sso), for AuthService to be written against:
//   A request without a valid Bearer token answers 401 with X-DM-Authority: http://HOST:PORT/sso
//   GET  /sso/.well-known/openid-configuration -> {"issuer","authorization_endpoint","token_endpoint"}
//   GET  /sso/authorize?redirect_uri=U[&state=S][&username=&password=]
//        -> 302 to U?code=C[&state=S]; the user is the first sample user unless username/password are given
//   POST /sso/token (form or query) with grant_type=authorization_code&code=C
//        | grant_type=refresh_token&refresh_token=R | grant_type=password&username=&password=
//        -> 200 {"access_token","refresh_token","token_type":"Bearer","expires_in"} or 400 {"error":"invalid_grant"}
//   Tokens are random strings; a refresh token is used up by its refresh; an access token is refused
//   (401 with X-DM-Authority again) once --token-seconds have passed, so the client refreshes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Server
{
    public static class Program
    {
        static readonly XNamespace NS = "http://www.vendor.example/2014/deltamaster/mobile-service";
        const string SessionCookie = "ASP.NET_SessionId";
        const string CookielessId = "CookielessId";
        static readonly string[] SessionFreePaths =
        {
            "/Services/MobileService.asmx/GetApiVersion", "/Services/MobileService.asmx/Ping",
            "/Services/MobileService.asmx/OpenSession", "/Handlers/ExportForMobile.ashx"
        };

        static readonly object Gate = new object();
        static readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
        static readonly Dictionary<string, DateTime> AccessTokens = new Dictionary<string, DateTime>();
        static readonly Dictionary<string, string> RefreshTokens = new Dictionary<string, string>();
        static readonly Dictionary<string, string> Codes = new Dictionary<string, string>();
        static Options Opt;
        static Sample Data;

        public static void Main(string[] args)
        {
            Opt = Options.Parse(args);
            Data = Sample.Load(Opt.DataFile);

            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls($"http://127.0.0.1:{Opt.Port}");
            var app = builder.Build();

            app.Use(Pipeline);
            app.UseRouting();
            // The discovery document lists only the issuer and the two endpoints, while OpenID
            // Connect discovery also requires jwks_uri, response_types_supported,
            // subject_types_supported and id_token_signing_alg_values_supported.
            app.MapGet("/sso/.well-known/openid-configuration", (HttpContext ctx) =>
                Results.Json(new { issuer = Authority(ctx), authorization_endpoint = Authority(ctx) + "/authorize", token_endpoint = Authority(ctx) + "/token" }));
            app.MapGet("/sso/authorize", Authorize);
            app.MapPost("/sso/token", (Delegate)Token);
            app.Map("/Services/MobileService.asmx/{method}", MobileService);
            app.MapGet("/Session.aspx", ReportPage);
            app.Map("/Handlers/ExportForMobile.ashx", Export);
            app.MapPost("/Services/DeltaMaster.asmx/{method}", ScriptService);
            app.Map("/MVC/{controller}/{action}", Mvc);

            Console.WriteLine($"Server stand-in listening on http://127.0.0.1:{Opt.Port} (sso={Opt.Sso}, basic={Opt.Basic}, idle={Opt.IdleSeconds}s)");
            app.Run();
        }

        static async Task Pipeline(HttpContext ctx, Func<Task> next)
        {
            // The app's MVC calls arrive as "//MVC/...".
            ctx.Request.Path = Regex.Replace(ctx.Request.Path.Value ?? "", "/{2,}", "/");
            var cookieless = Regex.Match(ctx.Request.Path.Value, @"^/\(S\(([^)]+)\)\)(/.*)$");
            if (Opt.Cookieless && cookieless.Success)
            {
                ctx.Items[CookielessId] = cookieless.Groups[1].Value;
                ctx.Request.Path = cookieless.Groups[2].Value;
            }
            try
            {
                if (!ctx.Request.Path.StartsWithSegments("/sso"))
                {
                    if (!Authenticate(ctx))
                    {
                        return;
                    }
                    if (!BindSession(ctx))
                    {
                        await ctx.Response.WriteAsync($"<html><head><title>Object moved</title></head><body><h2>Object moved to <a href=\"{ctx.Response.Headers.Location}\">here</a>.</h2></body></html>");
                        return;
                    }
                    string forced = ctx.Request.Query["force-exc"];
                    if (!string.IsNullOrEmpty(forced))
                    {
                        throw new Fault(ToInt(forced), "Test exception", $"Error {forced} requested by force-exc.");
                    }
                }
                await next();
            }
            catch (Exception e) when (!ctx.Response.HasStarted)
            {
                var fault = e as Fault ?? new Fault(1, "Server error", e.Message);
                ctx.Response.Clear();
                ctx.Response.StatusCode = 500;
                await WriteXml(ctx, new XElement(NS + "error", A("error-no", fault.No), A("header", fault.Header), A("message", fault.Message)));
            }
            finally
            {
                Console.WriteLine($"{ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString} -> {ctx.Response.StatusCode}");
            }
        }

        static bool Authenticate(HttpContext ctx)
        {
            string auth = ctx.Request.Headers.Authorization;

            if (Opt.Sso)
            {
                lock (Gate)
                {
                    if (auth != null && auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                        && AccessTokens.TryGetValue(auth.Substring(7).Trim(), out var expiry) && expiry > DateTime.UtcNow)
                    {
                        return true;
                    }
                }

                ctx.Response.StatusCode = 401;
                ctx.Response.Headers["X-DM-Authority"] = Authority(ctx);
                // A sent token that is unknown or expired gets the same bare "Bearer" challenge as
                // a request with no token, while OAuth 2.0 bearer token usage adds
                // error="invalid_token" when a token was sent and refused.
                ctx.Response.Headers.WWWAuthenticate = "Bearer";
                return false;
            }

            if (auth != null && auth.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                var pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6).Trim())).Split(':', 2);
                if (pair.Length == 2 && Data.Users.Any(u => u.Name == pair[0] && u.Password == pair[1]))
                {
                    return true;
                }
            }
            else if (!Opt.Basic)
            {
                return true;
            }

            ctx.Response.StatusCode = 401;
            ctx.Response.Headers.WWWAuthenticate = "Basic realm=\"Sample\"";
            return false;
        }

        static string Authority(HttpContext ctx) => $"{ctx.Request.Scheme}://{ctx.Request.Host}/sso";

        /// <summary>
        /// False when the request is answered with the redirect to a new cookieless session.
        /// </summary>
        static bool BindSession(HttpContext ctx)
        {
            string id = Opt.Cookieless ? (string)ctx.Items[CookielessId] : ctx.Request.Cookies[SessionCookie];

            lock (Gate)
            {
                Session session = null;
                if (id != null && Sessions.TryGetValue(id, out session) && DateTime.UtcNow - session.LastUse > TimeSpan.FromSeconds(Opt.IdleSeconds))
                {
                    session.Ended = true;
                }

                if (id != null && (session == null || session.Ended))
                {
                    if (!SessionFreePaths.Any(p => string.Equals(p, ctx.Request.Path.Value, StringComparison.OrdinalIgnoreCase)))
                    {
                        throw new Fault(103, "Session expired", "The session has ended. Please connect again.");
                    }

                    session = null;
                }

                if (session == null)
                {
                    session = new Session { Id = NewId(24) };
                    Sessions[session.Id] = session;
                    if (Opt.Cookieless)
                    {
                        session.LastUse = DateTime.UtcNow;
                        ctx.Response.StatusCode = 302;
                        ctx.Response.Headers.Location = $"/(S({session.Id})){ctx.Request.Path}{ctx.Request.QueryString}";
                        return false;
                    }
                    ctx.Response.Cookies.Append(SessionCookie, session.Id, new CookieOptions { Path = "/", HttpOnly = true });
                }

                session.LastUse = DateTime.UtcNow;
                ctx.Items[SessionCookie] = session;
            }
            return true;
        }

        static Session S(HttpContext ctx) => (Session)ctx.Items[SessionCookie];

        static string NewId(int length)
        {
            const string chars = "abcdefghijklmnopqrstuvwxyz012345";
            return new string(RandomNumberGenerator.GetBytes(length).Select(b => chars[b % chars.Length]).ToArray());
        }

        /// <summary>
        /// No login page is shown, and response_type and client_id are not read, though an OAuth
        /// 2.0 authorization request requires both; without a username the code is issued at once
        /// for the first sample user.
        /// </summary>
        static IResult Authorize(HttpContext ctx)
        {
            var q = ctx.Request.Query;
            string redirect = q["redirect_uri"], user = q["username"], state = q["state"];
            if (string.IsNullOrEmpty(redirect) || (user != null && !Data.Users.Any(u => u.Name == user && u.Password == q["password"])))
            {
                return string.IsNullOrEmpty(redirect) ? Results.BadRequest("redirect_uri is missing") : Results.Unauthorized();
            }

            // A code stays valid until it is redeemed or the process ends, while OAuth 2.0
            // recommends that authorization codes live at most ten minutes.
            var code = NewId(32);
            lock (Gate)
            {
                Codes[code] = user ?? Data.Users[0].Name;
            }
            return Results.Redirect(redirect + (redirect.Contains('?') ? "&" : "?") + "code=" + code + (state != null ? "&state=" + Uri.EscapeDataString(state) : ""));
        }

        /// <summary>
        /// client_id is not read and redirect_uri is not compared with the one given to authorize,
        /// both of which OAuth 2.0 checks for an authorization_code grant; a parameter missing from
        /// the form body is also read from the query, while OAuth 2.0 has token parameters only in
        /// the form-encoded body.
        /// </summary>
        static async Task<IResult> Token(HttpContext ctx)
        {
            var form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : null;
            string P(string name) => form != null && form.ContainsKey(name) ? form[name].ToString() : ctx.Request.Query[name].ToString();
            string user = null;

            lock (Gate)
            {
                // An unknown or missing grant_type falls through to the invalid_grant answer
                // below, while OAuth 2.0 answers unsupported_grant_type for it.
                switch (P("grant_type"))
                {
                    case "authorization_code":
                        Codes.Remove(P("code"), out user);
                        break;
                    case "refresh_token":
                        RefreshTokens.Remove(P("refresh_token"), out user);
                        break;
                    case "password":
                        user = Data.Users.FirstOrDefault(u => u.Name == P("username") && u.Password == P("password"))?.Name;
                        break;
                }

                if (user == null)
                {
                    return Results.Json(new { error = "invalid_grant" }, statusCode: 400);
                }

                string access = NewId(32), refresh = NewId(32);
                AccessTokens[access] = DateTime.UtcNow.AddSeconds(Opt.TokenSeconds);
                RefreshTokens[refresh] = user;
                // The answer carries no id_token and no scope, unlike an OpenID Connect token
                // response to an authorization code request, which includes an id_token.
                return Results.Json(new { access_token = access, refresh_token = refresh, token_type = "Bearer", expires_in = Opt.TokenSeconds });
            }
        }

        static async Task MobileService(HttpContext ctx, string method)
        {
            var body = await ReadBody(ctx);
            object result;

            lock (Gate)
            {
                result = Mobile(ctx, S(ctx), method.ToLowerInvariant(), body);
            }

            if (result is XElement x)
            {
                await WriteXml(ctx, x);
            }
            else if (result is string text && text.Length > 0)
            {
                ctx.Response.ContentType = "text/plain; charset=utf-8";
                await ctx.Response.WriteAsync(text);
            }
        }

        static object Mobile(HttpContext ctx, Session s, string method, string body)
        {
            App Application(string name = "applicationID") => AppOf(Q(ctx, name));
            Item Report(App a, string name = "reportID") => ItemOf(a, Q(ctx, name), false);
            Item Folder(App a) => ItemOf(a, Q(ctx, "folderID"), true);

            switch (method)
            {
                case "getapiversion":
                    return new XElement(NS + "api-version", A("version", Data.ApiVersion));
                case "ping":
                case "opensession":
                    return "";
                case "getapplications":
                    return new XElement(NS + "application-tree", Data.Groups.Select(g => new XElement(NS + "application-group", A("id", g.Id), A("title", g.Title),
                        g.Applications.Select(a => ApplicationXml(s, a)))));
                case "getportaltext":
                    return new XElement(NS + "portal-text", Data.PortalText);
                case "selectapplication":
                    s.SelectedApp = Application().Id;
                    return "";
                case "getapplicationdetails":
                {
                    var a = Application("appID");
                    return DbReady(ctx, s, a) ? DetailsXml(s, a) : "";
                }
                case "selectreport":
                {
                    var a = Application("appID");
                    var r = Report(a);
                    if (DbReady(ctx, s, a))
                    {
                        (s.SelectedApp, s.SelectedReport) = (a.Id, r.Id);
                    }
                    return "";
                }
                case "getcurrentreportview":
                case "getcurrentview":
                case "getinitialview":
                {
                    var a = Application();
                    var r = Report(a);
                    return ViewXml(a.Id, r.Id, Effective(method == "getinitialview" ? null : s, RKey(a.Id, r.Id)));
                }
                case "setselectionforreport":
                {
                    var a = Application();
                    var r = Report(a);
                    SetSelection(s, RKey(a.Id, r.Id), ParseSelections(body));
                    return ViewXml(a.Id, r.Id, Effective(s, RKey(a.Id, r.Id)));
                }
                case "getfolderview":
                {
                    var a = Application();
                    var f = Folder(a);
                    return ViewXml(a.Id, f.Id, Effective(s, FKey(a.Id, f.Id)));
                }
                case "setselectionforfolder":
                {
                    var a = Application();
                    var f = Folder(a);
                    var selection = ParseSelections(body);
                    // A folder's view applies to everything below it.
                    foreach (var i in f.SelfAndDescendants())
                    {
                        SetSelection(s, i.IsFolder ? FKey(a.Id, i.Id) : RKey(a.Id, i.Id), selection);
                    }
                    return new XElement(NS + "folder-updates", ViewXml(a.Id, f.Id, Effective(s, FKey(a.Id, f.Id))),
                        new XElement(NS + "reports", f.Descendants().Where(i => !i.IsFolder).Select(i => UpdateXml(i, Effective(s, RKey(a.Id, i.Id))))),
                        new XElement(NS + "folders", f.SelfAndDescendants().Where(i => i.IsFolder && i != a.Root).Select(i => UpdateXml(i, Effective(s, FKey(a.Id, i.Id))))));
                }
                case "startreportindicatorsupdate":
                {
                    var a = Application();
                    if (DbReady(ctx, s, a))
                    {
                        s.Jobs["ri"] = DateTime.UtcNow.AddMilliseconds(Opt.ComputeMs);
                        s.IndicatorApp = a.Id;
                    }
                    return "";
                }
                case "getreportindicatorsupdate":
                    // Without a started update there is nothing to wait for.
                    return !s.Jobs.ContainsKey("ri") ? IndicatorsXml(true, s, null, new Item[0])
                        : !Computed(s, "ri") ? IndicatorsXml(false, s, null, new Item[0])
                        : IndicatorsXml(true, s, AppOf(s.IndicatorApp.ToString()), AppOf(s.IndicatorApp.ToString()).Root.Descendants());
                case "getreportindicators":
                {
                    var a = Application();
                    var f = Folder(a);
                    return Computed(s, $"ri:{a.Id}:{f.Id}") ? IndicatorsXml(true, s, a, f.Descendants()) : IndicatorsXml(false, s, a, new Item[0]);
                }
                case "gethierarchy":
                {
                    var (a, d, h) = HierarchyArgs(ctx);
                    var selection = Effective(s, RKey(a.Id, ToInt(Q(ctx, "reportID"))))[d.Id];
                    return HierarchyXml(h, selection.Hier == h.Id ? selection : null, true);
                }
                case "getchildelements":
                {
                    var (_, _, h) = HierarchyArgs(ctx);
                    return new XElement(NS + "elements", ElementOf(h, Q(ctx, "parentElementID")).Children.Select(c => ElementXml(c, 0, new HashSet<El>())));
                }
                case "findelements":
                {
                    var (_, _, h) = HierarchyArgs(ctx);
                    var term = Q(ctx, "searchTerm");
                    var hits = h.All.Where(e => e.Caption.Contains(term, StringComparison.CurrentCultureIgnoreCase)).ToList();
                    var open = Ancestors(hits);
                    return new XElement(NS + "search-result", hits.Select(e => new XElement(NS + "element", A("id", e.Id))),
                        new XElement(NS + "context-tree-root", h.Elements.Where(e => open.Contains(e) || hits.Contains(e)).Select(e => ElementXml(e, 0, open))));
                }
                case "startgetapplicationindicator":
                    s.Jobs["ai:" + Application().Id] = DateTime.UtcNow.AddMilliseconds(Opt.ComputeMs);
                    return "";
                case "finishgetapplicationindicator":
                {
                    var a = Application();
                    if (!Computed(s, "ai:" + a.Id))
                    {
                        return new XElement(NS + "application-kpi", A("has-result", false));
                    }
                    if (a.KpiReport == 0)
                    {
                        return new XElement(NS + "application-kpi", A("has-result", true), A("title", a.Title));
                    }
                    var r = ItemOf(a, a.KpiReport.ToString(), false);
                    var selection = Effective(s, RKey(a.Id, r.Id));
                    return new XElement(NS + "application-kpi", A("has-result", true), A("title", r.Kpi), A("view-description", Description(selection)),
                        A("color-class", ColorClass(r, selection)), A("formatted-value", Format(r, Value(r, selection))));
                }
                case "getconnectrequirements":
                {
                    var a = Application("appId");
                    s.LoginApp = a.Id;
                    return new XElement(NS + "requirements", A("connect-dialog", a.Database != null), A("connect-password", a.Database?.PasswordRequired == true));
                }
                case "connectapplication":
                {
                    // The login is for the application that last asked for one, else the selected one.
                    int appId = s.LoginApp != 0 ? s.LoginApp : s.SelectedApp;
                    if (appId == 0)
                    {
                        return "No application is waiting for a database login.";
                    }
                    var a = AppOf(appId.ToString());
                    string user = ctx.Request.Query["username"];
                    if (a.Database != null && !a.Database.Accepts(user, ctx.Request.Query["password"]))
                    {
                        return $"Login failed for user '{user}'.";
                    }
                    s.DbConnected.Add(a.Id);
                    return "";
                }
                case "disconnect":
                    s.Ended = true;
                    return "";
                default:
                    throw new Fault(2, "Unknown method", $"The mobile service has no method {method}.");
            }
        }

        /// <summary>
        /// Starts the computation named by key if none runs; true (and forgotten) once it has finished.
        /// </summary>
        static bool Computed(Session s, string key)
        {
            var now = DateTime.UtcNow;
            if (!s.Jobs.TryGetValue(key, out var ready))
            {
                s.Jobs[key] = ready = now.AddMilliseconds(Opt.ComputeMs);
            }
            return ready <= now && s.Jobs.Remove(key);
        }

        /// <summary>
        /// An application with a database answers its wrapped calls with the databaseLoginError header
        /// until the session is connected or the request carries the right login.
        /// </summary>
        static bool DbReady(HttpContext ctx, Session s, App a)
        {
            if (a.Database == null || s.DbConnected.Contains(a.Id))
            {
                return true;
            }

            string user = ctx.Request.Query["username"];
            if (user != null && a.Database.Accepts(user, ctx.Request.Query["password"]))
            {
                s.DbConnected.Add(a.Id);
                return true;
            }

            s.LoginApp = a.Id;
            ctx.Response.Headers["databaseLoginError"] = "true";
            return false;
        }

        static XElement ApplicationXml(Session s, App a)
        {
            var x = new XElement(NS + "application", A("id", a.Id), A("title", a.Title), A("has-dynamic-kpi", a.KpiReport != 0));
            if (a.KpiReport != 0)
            {
                var r = ItemOf(a, a.KpiReport.ToString(), false);
                var selection = Effective(s, RKey(a.Id, r.Id));
                x.Add(A("kpi-title", r.Kpi), A("kpi-view-description", Description(selection)), A("kpi-color-class", ColorClass(r, selection)),
                    A("kpi-formatted-value", Format(r, Value(r, selection))));
            }
            return x;
        }

        static XElement DetailsXml(Session s, App a) =>
            new XElement(NS + "application-details", A("id", a.Id), A("start-report-id", a.StartReport), A("start-folder-id", a.StartFolder),
                A("confidentiality-level", a.Confidentiality), a.Root.Items.Select(i => ItemXml(s, a, i)));

        static XElement ItemXml(Session s, App a, Item i)
        {
            if (i.IsFolder)
            {
                var folderView = Effective(s, FKey(a.Id, i.Id));
                return new XElement(NS + "report-folder", A("id", i.Id), A("title", Title(i.Title, folderView)),
                    A("initial-view-description", Description(folderView)), i.Items.Select(c => ItemXml(s, a, c)));
            }

            var selection = Effective(s, RKey(a.Id, i.Id));
            return new XElement(NS + "report", A("id", i.Id), A("title", Title(i.Title, selection)), A("index", i.Index), A("is-pre-calculated", false),
                A("has-weather", i.Kpi != null), A("show-in-folder", i.ShowInFolder),
                A("show-in-folders", i.ShowInFolders == null ? null : string.Join(",", i.ShowInFolders)),
                A("kpi-name", i.Kpi), A("kpi-value", Format(i, Value(i, selection))), A("kpi-filter", Description(selection)),
                A("kpi-color-class", ColorClass(i, selection)));
        }

        static XElement UpdateXml(Item i, Dictionary<int, Sel> selection) => new XElement(NS + "update-data", A("id", i.Id), A("title", Title(i.Title, selection)));

        static XElement IndicatorsXml(bool hasResult, Session s, App a, IEnumerable<Item> items) =>
            new XElement(NS + "report-indicators", A("has-result", hasResult), items.Where(i => !i.IsFolder).Select(r =>
            {
                var selection = Effective(s, RKey(a.Id, r.Id));
                return new XElement(NS + "report-kpi", A("application-id", a.Id), A("report-id", r.Id), A("indicator-value-class", ColorClass(r, selection)),
                    A("kpi-name", r.Kpi), A("kpi-value", Format(r, Value(r, selection))), A("kpi-filter", Description(selection)));
            }));

        static string RKey(int app, int report) => $"r:{app}:{report}";

        static string FKey(int app, int folder) => $"f:{app}:{folder}";

        /// <summary>
        /// The defaults of every dimension, overlaid with what the session has set for the report or folder.
        /// </summary>
        static Dictionary<int, Sel> Effective(Session s, string key)
        {
            var result = Data.Dimensions.ToDictionary(d => d.Id, d => new Sel { Hier = d.Hierarchies[0].Id, Ids = d.Hierarchies[0].Default });
            return s != null && key != null && s.Views.TryGetValue(key, out var set) ? Merge(result, set) : result;
        }

        static Dictionary<int, Sel> Merge(Dictionary<int, Sel> target, Dictionary<int, Sel> changes)
        {
            foreach (var pair in changes ?? new Dictionary<int, Sel>())
            {
                target[pair.Key] = pair.Value;
            }
            return target;
        }

        /// <summary>
        /// Null (an empty body) restores the defaults; otherwise the sent dimensions replace the stored ones.
        /// </summary>
        static void SetSelection(Session s, string key, Dictionary<int, Sel> selection)
        {
            if (selection == null)
            {
                s.Views.Remove(key);
            }
            else
            {
                s.Views[key] = Merge(s.Views.TryGetValue(key, out var set) ? set : new Dictionary<int, Sel>(), selection);
            }
        }

        /// <summary>
        /// Reads [{"DimensionID":10,"HierarchyID":100,"Elements":[{"ID":"2024","Level":0}]}] (names in any case).
        /// </summary>
        static Dictionary<int, Sel> ParseSelections(string body)
        {
            if (string.IsNullOrWhiteSpace(body))
            {
                return null;
            }

            var result = new Dictionary<int, Sel>();
            try
            {
                using var doc = JsonDocument.Parse(body);
                foreach (var item in doc.RootElement.EnumerateArray())
                {
                    var d = DimensionOf(Prop(item, "DimensionID").GetInt32());
                    var h = d.Hierarchy(Prop(item, "HierarchyID").GetInt32());
                    var ids = Prop(item, "Elements").EnumerateArray().Select(e => ElementOf(h, Prop(e, "ID").GetString()).Id).ToList();
                    if (ids.Count > 0)
                    {
                        result[d.Id] = new Sel { Hier = h.Id, Ids = ids };
                    }
                }
            }
            catch (Exception e) when (e is not Fault)
            {
                throw new Fault(1, "Invalid selection", e.Message);
            }
            return result;
        }

        static JsonElement Prop(JsonElement e, string name) =>
            e.EnumerateObject().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)).Value is var v && v.ValueKind != JsonValueKind.Undefined
                ? v : throw new Fault(1, "Invalid selection", $"Property {name} is missing.");

        static XElement ViewXml(int appId, int objectId, Dictionary<int, Sel> selection) =>
            new XElement(NS + "view", A("id", objectId), A("application-id", appId), A("report-id", objectId),
                Data.Dimensions.Select(d => new XElement(NS + "dimension", A("id", d.Id), A("caption", d.Caption),
                    d.Hierarchies.Select(h => HierarchyXml(h, selection[d.Id].Hier == h.Id ? selection[d.Id] : null, selection[d.Id].Hier == h.Id)))),
                Data.Dimensions.Select(d => SelectionXml(d, selection[d.Id])));

        static XElement HierarchyXml(Hier h, Sel selection, bool withElements)
        {
            var x = new XElement(NS + "hierarchy", A("id", h.Id), A("caption", h.Caption), A("element-count", h.All.Count), A("enabled", true),
                A("fixed", false), A("selection-mode", h.Mode), A("elements-available", withElements),
                h.Levels.Select((level, i) => new XElement(NS + "level", A("caption", level), A("element-count", h.ByLevel[i].Count), A("enabled", true))));
            if (withElements)
            {
                var open = Ancestors(selection == null ? Enumerable.Empty<El>() : SelectionTargets(h, selection));
                x.Add(h.Elements.Select(e => ElementXml(e, h.Preload, open)));
            }
            return x;
        }

        /// <summary>
        /// Children are sent down to the preloaded levels, and below them only on the way to an open element.
        /// </summary>
        static XElement ElementXml(El e, int preload, HashSet<El> open)
        {
            bool expand = e.Children.Count > 0 && (e.Level + 1 < preload || open.Contains(e));
            return new XElement(NS + "element", A("id", e.Id), A("caption", e.Caption), A("has-children", e.Children.Count > 0),
                A("children-available", e.Children.Count == 0 || expand), A("level", e.Level), A("type", 0),
                expand ? e.Children.Select(c => ElementXml(c, preload, open)) : null);
        }

        static XElement SelectionXml(Dim d, Sel selection)
        {
            var h = d.Hierarchy(selection.Hier);
            var elements = selection.Ids.Select(id => h.ById[id]).ToList();
            var next = elements.Count == 1 ? Step(h, elements[0], 1) : null;
            var previous = elements.Count == 1 ? Step(h, elements[0], -1) : null;
            var defaults = d.Hierarchies[0];

            return new XElement(NS + "element-selection", A("dimension-id", d.Id), A("hierarchy-id", h.Id), A("enabled", true),
                A("filtered", !(h == defaults && selection.Ids.SequenceEqual(defaults.Default))), A("header", d.Caption), A("element-display", Display(d, selection)),
                A("next-element-id", next?.Id), A("next-element-caption", next?.Caption),
                A("previous-element-id", previous?.Id), A("previous-element-caption", previous?.Caption), A("visible-in-reduced-list", true),
                elements.Select(e => new XElement(NS + "element", A("id", e.Id))));
        }

        static IEnumerable<El> SelectionTargets(Hier h, Sel selection)
        {
            var elements = selection.Ids.Select(id => h.ById[id]).ToList();
            return elements.Count == 1 ? elements.Concat(new[] { Step(h, elements[0], 1), Step(h, elements[0], -1) }).Where(e => e != null) : elements;
        }

        static HashSet<El> Ancestors(IEnumerable<El> elements)
        {
            var result = new HashSet<El>();
            foreach (var e in elements)
            {
                for (var p = e.Parent; p != null; p = p.Parent)
                {
                    result.Add(p);
                }
            }
            return result;
        }

        /// <summary>
        /// The next or previous element on the same level, across parents (Q4 2023 comes before Q1 2024).
        /// </summary>
        static El Step(Hier h, El e, int direction)
        {
            var level = h.ByLevel[e.Level];
            int i = level.IndexOf(e) + direction;
            return i >= 0 && i < level.Count ? level[i] : null;
        }

        static (App, Dim, Hier) HierarchyArgs(HttpContext ctx)
        {
            var a = AppOf(Q(ctx, "applicationID"));
            var d = DimensionOf(ToInt(Q(ctx, "dimensionID")));
            return (a, d, d.Hierarchy(ToInt(Q(ctx, "hierarchyID"))));
        }

        static string Display(Dim d, Sel selection)
        {
            var h = d.Hierarchy(selection.Hier);
            return string.Join(", ", selection.Ids.Select(id => h.ById[id].Caption));
        }

        static string Description(Dictionary<int, Sel> selection) =>
            string.Join(", ", Data.Dimensions.Select(d => d.Caption + " " + Display(d, selection[d.Id])));

        /// <summary>
        /// A title "Revenue {Time}" shows the current elements of the dimension named in braces.
        /// </summary>
        static string Title(string template, Dictionary<int, Sel> selection) =>
            Regex.Replace(template ?? "", @"\{([^}]+)\}", m =>
            {
                var d = Data.Dimensions.FirstOrDefault(x => x.Caption == m.Groups[1].Value);
                return d == null ? m.Value : Display(d, selection[d.Id]);
            });

        /// <summary>
        /// The report's base figure times the share of the selected elements in each dimension.
        /// </summary>
        static double Value(Item r, Dictionary<int, Sel> selection)
        {
            double value = r.Base;
            foreach (var d in Data.Dimensions)
            {
                var h = d.Hierarchy(selection[d.Id].Hier);
                value *= selection[d.Id].Ids.Sum(id => h.ById[id].Weight) / h.Elements.Sum(e => e.Weight);
            }
            return value;
        }

        /// <summary>
        /// 1 when the figure grew against the previous element of the first dimension, -1 when it fell
        /// (reversed where lower is better), 0 when there is nothing to compare with.
        /// </summary>
        static int ColorClass(Item r, Dictionary<int, Sel> selection)
        {
            var d = Data.Dimensions[0];
            var current = selection[d.Id];
            var h = d.Hierarchy(current.Hier);
            var previous = current.Ids.Count == 1 ? Step(h, h.ById[current.Ids[0]], -1) : null;
            if (previous == null)
            {
                return 0;
            }

            int sign = Math.Sign(Value(r, selection) - Value(r, With(selection, d.Id, h.Id, previous.Id)));
            return r.LowerIsBetter ? -sign : sign;
        }

        static Dictionary<int, Sel> With(Dictionary<int, Sel> selection, int dimension, int hierarchy, string element) =>
            new Dictionary<int, Sel>(selection) { [dimension] = new Sel { Hier = hierarchy, Ids = new List<string> { element } } };

        static string Format(Item r, double value) =>
            value.ToString("N0", CultureInfo.InvariantCulture) + (string.IsNullOrEmpty(r.Unit) ? "" : " " + r.Unit);

        /// <summary>
        /// Rows of a report: the first dimension's selected elements, <paramref name="depth"/> levels down,
        /// or the children of <paramref name="parentId"/>.
        /// </summary>
        static List<(El Element, double Value)> Rows(Item r, Dictionary<int, Sel> selection, int depth, string parentId)
        {
            var d = Data.Dimensions[0];
            var h = d.Hierarchy(selection[d.Id].Hier);
            var elements = parentId != null
                ? ElementOf(h, parentId).Children
                : selection[d.Id].Ids.SelectMany(id => Descend(h.ById[id], depth));
            return elements.Select(e => (e, Value(r, With(selection, d.Id, h.Id, e.Id)))).ToList();
        }

        static IEnumerable<El> Descend(El e, int depth) =>
            depth <= 0 || e.Children.Count == 0 ? new[] { e } : e.Children.SelectMany(c => Descend(c, depth - 1));

        static object ReportData(Session s, App a, Item r, int depth, string parentId)
        {
            var selection = Effective(s, RKey(a.Id, r.Id));
            return new
            {
                applicationID = a.Id, reportID = r.Id, title = Title(r.Title, selection), description = Description(selection),
                kpi = r.Kpi, value = Format(r, Value(r, selection)), colorClass = ColorClass(r, selection), depth,
                rows = Rows(r, selection, depth, parentId).Select(x => new { id = x.Element.Id, caption = x.Element.Caption, value = Format(r, x.Value), hasChildren = x.Element.Children.Count > 0 }).ToList()
            };
        }

        static async Task ReportPage(HttpContext ctx)
        {
            string html = "";
            lock (Gate)
            {
                var s = S(ctx);
                var a = AppOf(Q(ctx, "application"));
                var r = ItemOf(a, Q(ctx, "report"), false);
                if (DbReady(ctx, s, a))
                {
                    html = PageHtml(ctx, s, a, r);
                }
            }

            ctx.Response.ContentType = "text/html; charset=utf-8";
            await ctx.Response.WriteAsync(html);
        }

        static string PageHtml(HttpContext ctx, Session s, App a, Item r)
        {
            var selection = Effective(s, RKey(a.Id, r.Id));
            string E(string v) => WebUtility.HtmlEncode(v ?? "");
            var data = JsonSerializer.Serialize(ReportData(s, a, r, 1, null));
            var service = JsonSerializer.Serialize($"{ctx.Request.Scheme}://{ctx.Request.Host}/");
            var mode = JsonSerializer.Serialize(ctx.Request.Query["mode"].ToString());

            return $$"""
                <!DOCTYPE html>
                <html>
                <head>
                <meta charset="utf-8">
                <meta name="viewport" content="width=device-width, initial-scale=1">
                <meta name="pelmerel.initial-view-description" content="{{E(Description(selection))}}">
                <meta name="pelmerel.report-indicator.color-class" content="{{ColorClass(r, selection)}}">
                <meta name="pelmerel.report-indicator.kpi-name" content="{{E(r.Kpi)}}">
                <meta name="pelmerel.report-indicator.kpi-value" content="{{E(Format(r, Value(r, selection)))}}">
                <meta name="pelmerel.report-indicator.kpi-filter" content="{{E(Description(selection))}}">
                <title>{{E(Title(r.Title, selection))}}</title>
                <style>
                body { font-family: sans-serif; margin: 12px; } body.full table { width: 100%; font-size: 80%; }
                td { padding: 4px 10px; border-bottom: 1px solid #ddd; } td.v { text-align: right; }
                .c1 { color: #2a7d2a; } .c-1 { color: #b22222; }
                </style>
                <script>var REPORT = {{data}}, SERVICE = {{service}}, MODE = {{mode}};</script>
                <script>{{PageScript}}</script>
                </head>
                <body>
                <h2 id="title"></h2><div id="description"></div><p id="kpi"></p>
                <table><tbody id="rows"></tbody></table>
                </body>
                </html>
                """;
        }

        /// <summary>
        /// The connector functions the app calls in the page (ExtendedWebView), and the page's own
        /// requests through the app's AppConnector (or fetch when opened in a browser).
        /// </summary>
        const string PageScript = """
            (function () {
              var d = REPORT, depth = d.depth, stack = [], pending = {}, seq = 0;
              var ready = false, scaled = false, zoom = false, pivot = false, interactive = true;
              function esc(t) { return String(t).replace(/[&<>"]/g, function (c) { return '&#' + c.charCodeAt(0) + ';'; }); }
              function render() {
                document.getElementById('title').textContent = d.title;
                document.getElementById('description').textContent = d.description;
                var kpi = document.getElementById('kpi');
                kpi.textContent = d.kpi + ': ' + d.value; kpi.className = 'c' + d.colorClass;
                document.getElementById('rows').innerHTML = d.rows.map(function (r) {
                  return '<tr><td>' + esc(r.caption) + '</td><td class="v">' + esc(r.value) + '</td></tr>'; }).join('');
              }
              function show(data) {
                d = data; render();
                if (window.AppConnector) AppConnector.ReportIndicatorChanged(String(d.colorClass));
              }
              function send(kind, method, args, done) {
                var id = 'req' + (++seq), json = JSON.stringify(args);
                pending[id] = done;
                if (window.AppConnector) {
                  if (kind === 'mvc') AppConnector.InvokeMvcRequest(id, 'Report', method, json, false, 'GET');
                  else AppConnector.InvokeScriptService(id, 'Services/DeltaMaster.asmx', method, json);
                  return;
                }
                var request = kind === 'mvc'
                  ? fetch(SERVICE + 'MVC/Report/' + method + '?' + new URLSearchParams(args), { credentials: 'include' })
                  : fetch(SERVICE + 'Services/DeltaMaster.asmx/' + method, { method: 'POST', credentials: 'include', headers: { 'Content-Type': 'application/json' }, body: json });
                request.then(function (r) { return r.text().then(function (t) { connector.setProxiedWebRequestResponse(id, r.ok, t); }); })
                  .catch(function () { connector.setProxiedWebRequestResponse(id, false, null); });
              }
              function load() {
                if (MODE === 'offline') return;
                send('script', 'GetReportData', { applicationID: d.applicationID, reportID: d.reportID, depth: depth }, function (r) { show(r.d); });
              }
              function hasChildren() { return d.rows.some(function (r) { return r.hasChildren; }); }
              var connector = {
                isReportInitialized: function () { return ready; },
                get_fullReportSupported: function () { return true; },
                canZoomSemantically: function () { return hasChildren() || depth > 0; },
                canNavigate: function () { return hasChildren() || stack.length > 0; },
                isReportScaled: function () { return scaled; },
                showFullReport: function () { scaled = true; document.body.className = 'full'; },
                showScrolledReport: function () { scaled = false; document.body.className = ''; },
                setSemanticZoomActive: function (active) { zoom = active; },
                semanticallyZoomIn: function () { if (hasChildren()) { depth++; load(); } },
                semanticallyZoomOut: function () { if (depth > 0) { depth--; load(); } },
                setPivotNavigationActive: function (active) { pivot = active; },
                navigateIn: function (auto) {
                  var row = d.rows.filter(function (r) { return r.hasChildren; })[0];
                  if (!row) return;
                  stack.push(d);
                  send('mvc', 'Rows', { applicationID: d.applicationID, reportID: d.reportID, parentElementID: row.id }, show);
                },
                navigateOut: function (auto) { if (stack.length) show(stack.pop()); },
                enableInteractions: function () { interactive = true; },
                disableInteractions: function () { interactive = false; },
                viewChanged: function () { stack = []; load(); },
                setProxiedWebRequestResponse: function (id, success, text) {
                  var done = pending[id];
                  delete pending[id];
                  if (done && success) done(JSON.parse(text));
                  else if (window.AppConnector) AppConnector.Log('Warning', 'Request ' + id + ' failed: ' + text);
                }
              };
              window.Pelmerel = window.Pelmerel || {};
              window.Pelmerel.MobileAppConnector = connector;
              document.addEventListener('DOMContentLoaded', function () { render(); ready = true; });
            })();
            """;

        static async Task ScriptService(HttpContext ctx, string method)
        {
            var body = await ReadBody(ctx);
            using var args = JsonDocument.Parse(string.IsNullOrWhiteSpace(body) ? "{}" : body);
            object result;

            lock (Gate)
            {
                if (string.Equals(method, "GetReportData", StringComparison.OrdinalIgnoreCase))
                {
                    var a = AppOf(Prop(args.RootElement, "applicationID").ToString());
                    var r = ItemOf(a, Prop(args.RootElement, "reportID").ToString(), false);
                    var depth = args.RootElement.TryGetProperty("depth", out var v) ? v.GetInt32() : 1;
                    result = ReportData(S(ctx), a, r, depth, null);
                }
                else
                {
                    result = new { method, args = args.RootElement };
                }
            }

            await ctx.Response.WriteAsJsonAsync(new { d = result });
        }

        static async Task Mvc(HttpContext ctx, string controller, string action)
        {
            var body = await ReadBody(ctx);
            var common = new[] { "deviceID", "clienttype", "apptype", "ct", "_t" };
            var args = ctx.Request.Query.Where(p => !common.Contains(p.Key, StringComparer.OrdinalIgnoreCase)).ToDictionary(p => p.Key, p => p.Value.ToString());
            if (!string.IsNullOrWhiteSpace(body))
            {
                using var doc = JsonDocument.Parse(body);
                foreach (var p in doc.RootElement.EnumerateObject())
                {
                    args[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText();
                }
            }

            object result;
            lock (Gate)
            {
                if (string.Equals(controller, "Report", StringComparison.OrdinalIgnoreCase) && string.Equals(action, "Rows", StringComparison.OrdinalIgnoreCase))
                {
                    string Arg(string name) => args.TryGetValue(name, out var v) ? v : throw new Fault(1, "Invalid request", $"Argument {name} is missing.");
                    var a = AppOf(Arg("applicationID"));
                    result = ReportData(S(ctx), a, ItemOf(a, Arg("reportID"), false), 1, Arg("parentElementID"));
                }
                else
                {
                    result = new { controller, action, method = ctx.Request.Method, args };
                }
            }

            await ctx.Response.WriteAsJsonAsync(result);
        }

        static async Task Export(HttpContext ctx)
        {
            var body = await ReadBody(ctx);
            Documents.Document document = null;
            string name = null;

            lock (Gate)
            {
                var a = AppOf(Q(ctx, "applicationID"));
                if (!DbReady(ctx, S(ctx), a))
                {
                    return;
                }

                var format = Q(ctx, "exportType");
                string reportId = ctx.Request.Query["reportID"], folderId = ctx.Request.Query["folderID"];
                var item = reportId != null ? ItemOf(a, reportId, false) : folderId != null ? ItemOf(a, folderId, true) : a.Root;
                var selection = Merge(Effective(null, null), ParseSelections(body));

                var title = item == a.Root ? a.Title : Title(item.Title, selection);
                var sections = (item.IsFolder ? item.Descendants().Where(i => !i.IsFolder) : new[] { item })
                    .Select(r => new Documents.Section
                    {
                        Title = Title(r.Title, selection),
                        Figure = $"{r.Kpi}: {Format(r, Value(r, selection))}",
                        Rows = Rows(r, selection, 1, null).Select(x => (x.Element.Caption, Format(r, x.Value), Math.Round(x.Value, 2))).ToList()
                    }).ToList();
                document = Documents.Build(format, title, Description(selection), sections)
                    ?? throw new Fault(1, "Invalid export type", $"Export type {format} is not known.");
                name = string.Concat($"{title} ({Description(selection)})".Select(c => Path.GetInvalidFileNameChars().Contains(c) || c == ':' ? '_' : c)) + document.Extension;
            }

            ctx.Response.ContentType = document.MimeType;
            ctx.Response.Headers.ContentLocation = Convert.ToBase64String(Encoding.UTF8.GetBytes(name));
            ctx.Response.ContentLength = document.Bytes.Length;
            await ctx.Response.Body.WriteAsync(document.Bytes);
        }

        static async Task<string> ReadBody(HttpContext ctx)
        {
            using var reader = new StreamReader(ctx.Request.Body, Encoding.UTF8);
            return await reader.ReadToEndAsync();
        }

        static Task WriteXml(HttpContext ctx, XElement x)
        {
            ctx.Response.ContentType = "text/xml; charset=utf-8";
            return ctx.Response.WriteAsync(x.ToString(SaveOptions.DisableFormatting));
        }

        /// <summary>
        /// An attribute, or nothing for a null value; booleans are written "true"/"false".
        /// </summary>
        static XAttribute A(string name, object value) =>
            value == null ? null : new XAttribute(name, value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture));

        static string Q(HttpContext ctx, string name)
        {
            string value = ctx.Request.Query[name];
            return !string.IsNullOrEmpty(value) ? value : throw new Fault(1, "Invalid request", $"Argument {name} is missing.");
        }

        static int ToInt(string value) =>
            int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : throw new Fault(1, "Invalid request", $"'{value}' is not a number.");

        static App AppOf(string id) =>
            Data.Apps.TryGetValue(ToInt(id), out var a) ? a : throw new Fault(80, "Object not found", $"Application {id} does not exist.");

        /// <summary>
        /// A report, or a folder (0 is the application's root folder).
        /// </summary>
        static Item ItemOf(App a, string id, bool folder)
        {
            int i = ToInt(id);
            return a.Root.SelfAndDescendants().FirstOrDefault(x => x.IsFolder == folder && x.Id == i)
                ?? throw new Fault(80, "Object not found", $"{(folder ? "Folder" : "Report")} {id} does not exist in application {a.Id}.");
        }

        static Dim DimensionOf(int id) =>
            Data.Dimensions.FirstOrDefault(d => d.Id == id) ?? throw new Fault(85, "Object not found", $"Dimension {id} does not exist.");

        static El ElementOf(Hier h, string id) =>
            id != null && h.ById.TryGetValue(id, out var e) ? e : throw new Fault(85, "Object not found", $"Element {id} does not exist in hierarchy {h.Id}.");
    }

    class Fault : Exception
    {
        public int No { get; }
        public string Header { get; }

        public Fault(int no, string header, string message) : base(message)
        {
            No = no;
            Header = header;
        }
    }

    class Options
    {
        public int Port, IdleSeconds = 1200, TokenSeconds = 300, ComputeMs = 1000;
        public bool Sso, Basic, Cookieless;
        public string DataFile = Path.Combine(AppContext.BaseDirectory, "sample.json");

        public static Options Parse(string[] args)
        {
            var o = new Options();
            for (int i = 0; i < args.Length; i++)
            {
                string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException($"{args[i]} needs a value");
                switch (args[i])
                {
                    case "--port": o.Port = int.Parse(Next()); break;
                    case "--idle-seconds": o.IdleSeconds = int.Parse(Next()); break;
                    case "--token-seconds": o.TokenSeconds = int.Parse(Next()); break;
                    case "--compute-ms": o.ComputeMs = int.Parse(Next()); break;
                    case "--data": o.DataFile = Next(); break;
                    case "--sso": o.Sso = true; break;
                    case "--basic": o.Basic = true; break;
                    case "--cookieless": o.Cookieless = true; break;
                    default: throw new ArgumentException($"Unknown argument {args[i]}");
                }
            }
            return o.Port > 0 ? o : throw new ArgumentException("--port N is required");
        }
    }

    class Session
    {
        public string Id;
        public DateTime LastUse;
        public bool Ended;
        public int SelectedApp, SelectedReport, IndicatorApp, LoginApp;
        public readonly HashSet<int> DbConnected = new HashSet<int>();
        /// <summary>Selections per report ("r:app:id") or folder ("f:app:id"), by dimension.</summary>
        public readonly Dictionary<string, Dictionary<int, Sel>> Views = new Dictionary<string, Dictionary<int, Sel>>();
        /// <summary>Running indicator computations and when they are ready.</summary>
        public readonly Dictionary<string, DateTime> Jobs = new Dictionary<string, DateTime>();
    }

    class Sel
    {
        public int Hier;
        public List<string> Ids;
    }
}
