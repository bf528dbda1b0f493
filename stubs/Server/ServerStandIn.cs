// Stand-in for the app's remote services: hosts them on one web app. Legacy business service at
// /legacy/dbfunctionsv2.asmx/, token service at /vnext/, company sign-in (STS) at /sts, chat
// presence service at /chat/ServicesV1.asmx/; all answer from the one in-memory ServerState.
using System.Net;
using System.Reflection;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace MobileTime_vNext.StandIn
{
    public static class ServerStandIn
    {
        public static WebApplication Start(string url) => Start(url, Array.Empty<string>());

        /// <summary>Builds the services bound to url (port 0 picks a free one), starts them and answers the running app.</summary>
        public static WebApplication Start(string url, string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls(url);
            builder.Services.AddSingleton(ServerState.Seed(builder.Configuration["ChatAuth"] ?? "YOUR_WHENTOCHAT_AUTH"));

            var app = builder.Build();
            app.Map("/legacy/{**rest}", (HttpContext context, ServerState state) => LegacyCall.Handle(context, state));
            app.Map("/vnext/{**rest}", (HttpContext context, ServerState state) => TokenService(context, state));
            app.MapGet("/sts/adfs/oauth2/authorize", (HttpContext context) => SignInPage(context));
            app.MapPost("/sts/adfs/oauth2/authorize", (HttpContext context, ServerState state) => SignIn(context, state));
            app.Map("/chat/{**rest}", (HttpContext context, ServerState state) => Chat(context, state));
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        /// <summary>The actual bound base URL, e.g. http://127.0.0.1:41234.</summary>
        public static string Url(WebApplication app)
        {
            return app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First().TrimEnd('/');
        }

        static string[] Segments(HttpContext context) => context.Request.Path.Value.Split('/', StringSplitOptions.RemoveEmptyEntries);

        static IResult TokenService(HttpContext context, ServerState state)
        {
            var path = string.Join("/", Segments(context).Skip(1)).ToLowerInvariant();
            var query = context.Request.Query;
            lock (state)
            {
                if (path == "api/token/header")
                {
                    if (!state.Tokens.TryGetValue(query["PWDToken"].ToString(), out var owner) || !string.Equals(owner, query["UserName"].ToString(), StringComparison.OrdinalIgnoreCase))
                        return Results.Text("Unauthorized", "text/plain", statusCode: 401);
                    var header = "Bearer " + Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
                    state.AuthHeaders[header] = owner;
                    return Results.Text(header, "text/plain");
                }
                if (path == "api/token/claims")
                {
                    if (!state.AuthHeaders.TryGetValue(context.Request.Headers.Authorization.ToString(), out var owner))
                        return Results.Text("Unauthorized", "text/plain", statusCode: 401);
                    return Results.Json(state.Users[owner].Claims.Select(c => new
                    {
                        issuer = ClaimsIdentity.DefaultIssuer, originalIssuer = ClaimsIdentity.DefaultIssuer, properties = (object)null,
                        subject = owner, type = c.Key, value = c.Value, valueType = ClaimValueTypes.String
                    }).ToList());
                }
                return Results.NotFound();
            }
        }

        static readonly string[] SignInFields = { "client_id", "redirect_uri", "response_type", "scope", "state", "wauth" };

        static IResult SignInPage(HttpContext context)
        {
            var query = context.Request.Query;
            if (query["response_type"].ToString() != "token" || string.IsNullOrEmpty(query["redirect_uri"]))
                return Results.Text("response_type must be token and redirect_uri is required", "text/plain", statusCode: 400);
            var page = new StringBuilder("<!DOCTYPE html><html><head><title>Sign in</title></head><body><form method=\"post\" action=\"/sts/adfs/oauth2/authorize\">");
            foreach (var field in SignInFields)
                page.Append($"<input type=\"hidden\" name=\"{field}\" value=\"{WebUtility.HtmlEncode(query[field].ToString())}\" />");
            page.Append("<label>User name <input type=\"text\" name=\"username\" /></label>");
            page.Append("<label>Password <input type=\"password\" name=\"password\" /></label>");
            page.Append("<button type=\"submit\">Sign in</button></form></body></html>");
            return Results.Content(page.ToString(), "text/html; charset=utf-8");
        }

        static async Task<IResult> SignIn(HttpContext context, ServerState state)
        {
            var form = context.Request.HasFormContentType ? await context.Request.ReadFormAsync() : FormCollection.Empty;
            var redirect = form["redirect_uri"].ToString();
            if (form["response_type"].ToString() != "token" || redirect == "")
                return Results.Text("response_type must be token and redirect_uri is required", "text/plain", statusCode: 400);
            var requestState = "&state=" + Uri.EscapeDataString(form["state"].ToString());
            UserAccount user;
            lock (state)
                state.Users.TryGetValue(form["username"].ToString(), out user);
            if (user == null || user.Password != form["password"].ToString())
                return Results.Redirect(redirect + "?error=access_denied&error_description=" + Uri.EscapeDataString("The user name or password is incorrect.") + requestState);

            byte[] pfx;
            using (var resource = Assembly.GetExecutingAssembly().GetManifestResourceStream("evrafen.com.pfx"))
            using (var buffer = new MemoryStream())
            {
                resource.CopyTo(buffer);
                pfx = buffer.ToArray();
            }
            using var certificate = X509CertificateLoader.LoadPkcs12(pfx, null);
            using var rsa = certificate.GetRSAPublicKey();
            var token = rsa.Encrypt(Encoding.UTF8.GetBytes($"'{user.UserName}','{user.Password}','{user.IxLocation}'"), RSAEncryptionPadding.OaepSHA1);
            return Results.Redirect(redirect + "?access_token=" + Uri.EscapeDataString(Convert.ToBase64String(token)) + requestState);
        }

        static IResult Chat(HttpContext context, ServerState state)
        {
            var query = context.Request.Query;
            var phone = query["PhoneNumber"].ToString();
            lock (state)
            {
                if (query["Auth"].ToString() != state.ChatAuth)
                    return Envelope(0, "Invalid Auth key", Enumerable.Empty<ChatSubscriber>());
                switch (Segments(context).Last())
                {
                    case "GetSubscriber":
                        return Envelope(1, "", state.Subscribers.Where(c => c.PhoneNumber == phone));
                    case "UpdateSubscriber":
                        var subscriber = state.Subscribers.FirstOrDefault(c => c.PhoneNumber == phone);
                        var status = query["Status"].ToString();
                        if (subscriber == null)
                            return Envelope(0, "No subscriber with phone number " + phone, Enumerable.Empty<ChatSubscriber>());
                        if (status != "Available" && status != "Unavailable")
                            return Envelope(0, "Status must be Available or Unavailable", Enumerable.Empty<ChatSubscriber>());
                        subscriber.Status = status;
                        return Envelope(1, "", new[] { subscriber });
                    case "GetPhoneBook":
                        return Envelope(1, "", state.Subscribers.Where(c => c.PhoneNumber != phone).OrderBy(c => c.Name));
                    default:
                        return Results.NotFound();
                }
            }
        }

        static IResult Envelope(int success, string message, IEnumerable<ChatSubscriber> contacts)
        {
            var results = contacts.Select(c => new { name = c.Name, phoneNumber = c.PhoneNumber, email = c.Email, status = c.Status }).ToList();
            return Results.Json(new { success, message, results });
        }
    }
}
