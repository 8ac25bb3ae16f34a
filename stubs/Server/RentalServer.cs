// Stands in for the rental service's server: the calls the client makes, with the reply envelope
// {result, error_code, error_message, value} and MongoDB-style ids and dates its models read, plus the
// /landlord/ calls that play the landlord, who has no client in this project.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Server;

public static class RentalServer
{
    record Call(HttpContext Http, Store Store, User User, JsonObject Body)
    {
        public string Base => $"{Http.Request.Scheme}://{Http.Request.Host}";
        public string Route(string key) => (string)Http.Request.RouteValues[key]!;
        public string Str(string key) => Body[key]?.ToString() ?? "";
    }

    static readonly JsonSerializerOptions Options = new();

    /// <summary>
    /// Starts the server at url and returns it running; tokens live tokenLifetime (a day by default).
    /// </summary>
    public static WebApplication Start(string url, TimeSpan? tokenLifetime = null)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            ApplicationName = typeof(RentalServer).Assembly.GetName().Name,
            ContentRootPath = AppContext.BaseDirectory
        });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseUrls(url);
        var app = builder.Build();
        var store = new Store(tokenLifetime ?? TimeSpan.FromDays(1));

        Open(app, "POST", "/login", store, c =>
        {
            User? user;
            if (c.Body["guest"]?.GetValueKind() == JsonValueKind.True)
            {
                user = new User { Name = "Guest", Rol = "guest" };
                c.Store.Users[user.Id] = user;
            }
            else
            {
                user = c.Store.Users.Values.FirstOrDefault(u => u.Rol != "guest" && string.Equals(u.Email, c.Str("username").Trim(), StringComparison.OrdinalIgnoreCase));
                if (user == null || user.PasswordHash != Store.Hash(user, c.Str("password"))) return Fail("login_001", "Incorrect user and/or password");
            }
            return Ok(c.Store.Tokens(user, c.Base));
        });
        Open(app, "POST", "/register", store, c =>
        {
            string email = c.Str("email").Trim();
            if (email == "" || c.Str("name") == "" || c.Str("surname") == "" || c.Str("password").Length <= 8) return Fail("register_001", "Check entered data");
            if (c.Store.Users.Values.Any(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase))) return Fail("register_002", "Email already registered");
            var user = new User { Email = email, Name = c.Str("name"), Surname = c.Str("surname"), Type = c.Str("type") == "" ? "tenant" : c.Str("type") };
            user.PasswordHash = Store.Hash(user, c.Str("password"));
            c.Store.Users[user.Id] = user;
            return Ok(c.Store.Tokens(user, c.Base));
        });
        Open(app, "POST", "/newtoken", store, c =>
        {
            if (!c.Store.RefreshTokens.Remove(c.Str("refresh_token"), out var userId)) return Unauthorized();
            return Ok(c.Store.Tokens(c.Store.Users[userId], c.Base));
        });
        app.MapGet("/files/{name}", (string name) => store.Files.TryGetValue(name, out var bytes)
            ? Results.Bytes(bytes, name.EndsWith(".png") ? "image/png" : name.EndsWith(".pdf") ? "application/pdf" : "image/jpeg")
            : Results.NotFound());

        Auth(app, "GET", "/properties/listings", store, c => Ok(new { properties = c.Store.Properties.Values.Select(p => PropertyJson(c, p)) }));

        Auth(app, "GET", "/favorites", store, c => Ok(new
        {
            favorites = c.Store.Favorites.Where(f => f.UserId == c.User.Id).Select(f => new
            {
                _id = Oid(f.Id), property = PropertyJson(c, c.Store.Properties[f.PropertyId]), landlord = LandlordJson(c, c.Store.Properties[f.PropertyId])
            })
        }));
        Auth(app, "POST", "/favorites", store, c =>
        {
            string propertyId = c.Str("property_id");
            if (!c.Store.Properties.ContainsKey(propertyId)) return Fail("favorite_001", "Unknown listing");
            var favorite = c.Store.Favorites.FirstOrDefault(f => f.UserId == c.User.Id && f.PropertyId == propertyId);
            if (favorite.Id == null)
            {
                favorite = (Store.NewId(), c.User.Id, propertyId);
                c.Store.Favorites.Add(favorite);
            }
            return Ok(new { favorite = new { id = favorite.Id } });
        });
        Auth(app, "DELETE", "/favorites/{id}", store, c =>
            c.Store.Favorites.RemoveAll(f => f.Id == c.Route("id") && f.UserId == c.User.Id) > 0 ? Ok() : Fail("favorite_002", "Unknown favourite"));

        Auth(app, "GET", "/profile", store, c => Ok(new { profile = ProfileJson(c) }));
        Auth(app, "POST", "/profile/basic", store, c =>
        {
            var birthdate = Store.ParseDate(c.Str("birthdate"));
            if (birthdate == null || c.Str("university") == "" || c.Str("program") == "" || c.Str("nationality") == "") return Fail("profile_001", "Check entered data");
            c.User.Profile["birthdate"] = birthdate.Value.ToString("yyyy'/'MM'/'dd");
            c.User.Profile["budget"] = double.TryParse(c.Str("budget"), CultureInfo.InvariantCulture, out double budget) ? budget : 0;
            return Save(c, "university", "program", "nationality");
        });
        Auth(app, "POST", "/profile/bio", store, c => Save(c, "bio"));
        Auth(app, "POST", "/profile/desired_dates", store, c =>
        {
            DateTime? from = Store.ParseDate(c.Str("desired_date_from")), to = Store.ParseDate(c.Str("desired_date_to"));
            if (from == null || to == null || to <= from) return Fail("profile_001", "Check entered data");
            c.User.Profile["desired_date_from"] = from.Value.ToString("yyyy'/'MM'/'dd");
            c.User.Profile["desired_date_to"] = to.Value.ToString("yyyy'/'MM'/'dd");
            return Ok();
        });
        Auth(app, "POST", "/profile/phone", store, c => Save(c, "phone_ccode", "phone"));
        foreach (string key in new[] { "pic", "letter", "officialid" })
        {
            Auth(app, "POST", "/profile/" + key, store, c =>
            {
                string? name = Upload(c, c.Body);
                if (name == null) return Fail("profile_002", "The file could not be read");
                c.User.Profile[key] = name;
                return Ok(new { pic = new { id = name, url = Store.FileUrl(c.Base, name) } });
            });
        }
        Auth(app, "POST", "/profile/proof", store, c =>
        {
            var names = (c.Body["pics"] as JsonArray ?? []).Select(p => p is JsonObject o ? Upload(c, o) : null).ToList();
            if (names.Count == 0 || names.Contains(null)) return Fail("profile_002", "The files could not be read");
            c.User.Profile["proof"] = new JsonArray(names.Select(n => (JsonNode)n!).ToArray());
            return Ok(names.Select(n => new { pic = new { id = n, url = Store.FileUrl(c.Base, n) } }));
        });
        Auth(app, "POST", "/profile/references", store, c =>
        {
            if (c.Body["references"] is not JsonArray { Count: 2 } references) return Fail("profile_001", "Check entered data");
            c.User.Profile["references"] = references.DeepClone();
            return Ok();
        });
        Auth(app, "POST", "/profile/password", store, c =>
        {
            if (c.Str("password").Length <= 8) return Fail("profile_001", "Check entered data");
            c.User.PasswordHash = Store.Hash(c.User, c.Str("password"));
            return Ok();
        });

        Auth(app, "GET", "/profile/applications", store, c =>
        {
            var mine = c.Store.Applications.Values.Where(a => a.UserId == c.User.Id).ToList();
            return Ok(new
            {
                applications = mine.Select(a => new
                {
                    application_id = Oid(a.Id), status = a.Status, stay = a.Stay, requested_date_from = Date(a.From), requested_date_to = Date(a.To),
                    contract = new { sign = (string?)null, cosigner = a.Cosigner, service = QuoteJson(a.Service) },
                    property = PropertyJson(c, c.Store.Properties[a.PropertyId]), landlord = LandlordJson(c, c.Store.Properties[a.PropertyId])
                }),
                active_chats = mine.Where(a => a.ChatId != null).Select(a => new
                {
                    chat_id = Oid(a.ChatId!), application_id = Oid(a.Id), new_message = a.NewMessage, actived_at = Date(a.ActivedAt)
                })
            });
        });
        Auth(app, "POST", "/profile/applications/{id}/cancel", store, c =>
        {
            var application = c.Store.ApplicationOf(c.User, c.Route("id"));
            if (application == null || !new[] { "requested", "payment_pending", "checking_payment", "payment_verified" }.Contains(application.Status))
                return Fail("application_005", "This application can not be cancelled");
            application.Status = application.Status == "payment_verified" ? "rent_cancelled_by_tenant" : "cancelled_by_user";
            return Ok();
        });
        Auth(app, "POST", "/profile/applications/{id}/confirm", store, c =>
        {
            var application = c.Store.ApplicationOf(c.User, c.Route("id"));
            if (application?.Status != "payment_verified") return Fail("application_006", "Only an active rent can be confirmed");
            application.Stay = true;
            return Ok();
        });
        Auth(app, "POST", "/service_resume", store, c => c.Store.Properties.TryGetValue(c.Str("property_id"), out var property)
            ? Ok(new { service_cost = QuoteJson(Store.QuoteFor(property)) })
            : Fail("application_001", "Unknown listing"));
        Auth(app, "POST", "/properties/{id}/apply", store, c =>
        {
            if (!c.Store.Properties.TryGetValue(c.Route("id"), out var property)) return Fail("application_001", "Unknown listing");
            if (!c.Store.ProfileComplete(c.User)) return Fail("application_008", "Before applying you must complete your profile");
            DateTime? from = Store.ParseDate(c.Str("requested_date_from")), to = Store.ParseDate(c.Str("requested_date_to"));
            if (from == null || to == null || to <= from) return Fail("application_002", "Check the dates of your stay");
            var application = c.Store.Applications.Values.FirstOrDefault(a => a.UserId == c.User.Id && a.PropertyId == c.Route("id"));
            bool reapplyed = application != null;
            if (application?.Status is "checking_payment" or "payment_verified") return Fail("application_003", "You already rent this listing");
            application ??= new RentalApplication { UserId = c.User.Id, PropertyId = c.Route("id") };
            application.Status = "requested";
            application.Stay = false;
            application.From = from.Value;
            application.To = to.Value;
            application.Cosigner = c.Body["cosigner"]?.GetValueKind() == JsonValueKind.True;
            application.Service = Store.QuoteFor(property);
            c.Store.Applications[application.Id] = application;
            return Ok(new { reapplyed });
        });
        Auth(app, "POST", "/payments/done", store, c =>
        {
            var application = c.Store.ApplicationOf(c.User, c.Str("application_id"));
            if (application?.Status != "payment_pending") return Fail("payment_001", "This application is not waiting for a payment");
            if (c.Str("card_id") == "" || !double.TryParse(c.Str("amount"), CultureInfo.InvariantCulture, out double amount) || Math.Abs(amount - application.Service.Total) > 0.005)
                return Fail("payment_002", "The payment does not match the down payment");
            c.Store.Payments.Add(new Payment(application.Id, c.Str("card_id"), amount, DateTime.UtcNow));
            application.Status = "checking_payment";
            Store.OpenChat(application);
            return Ok();
        });
        Auth(app, "GET", "/chat/{id}", store, c =>
        {
            var application = c.Store.ApplicationOf(c.User, c.Route("id"));
            if (application == null) return Fail("chat_001", "Unknown application");
            Store.OpenChat(application);
            application.NewMessage = false;
            return Ok(new { chat = ChatJson(c, application) });
        });
        Auth(app, "POST", "/chat/message", store, c => Post(c, c.Store.ApplicationOf(c.User, c.Str("application_id")), c.User.Id));

        Open(app, "GET", "/landlord/applications", store, c => Ok(c.Store.Applications.Values.Select(a => new
        {
            application_id = a.Id, status = a.Status, tenant = c.Store.Users[a.UserId].Email, property_id = a.PropertyId
        })));
        Open(app, "POST", "/landlord/applications/{id}/status", store, c =>
        {
            if (!c.Store.Applications.TryGetValue(c.Route("id"), out var application) || !Store.Statuses.Contains(c.Str("status")))
                return Fail("landlord_001", "Unknown application or status");
            application.Status = c.Str("status");
            return Ok();
        });
        Open(app, "POST", "/landlord/chat/message", store, c =>
        {
            c.Store.Applications.TryGetValue(c.Str("application_id"), out var application);
            return Post(c, application, application == null ? "" : (string)c.Store.Properties[application.PropertyId]["landlord_id"]!);
        });

        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }

    /// <summary>
    /// Maps a call that needs no token; the body is read as JSON whatever its content type, an empty one as {}.
    /// </summary>
    static void Open(WebApplication app, string method, string pattern, Store store, Func<Call, IResult> handler) =>
        app.MapMethods(pattern, [method], async (HttpContext http) =>
        {
            string text = await new StreamReader(http.Request.Body).ReadToEndAsync();
            JsonObject body;
            try { body = JsonNode.Parse(text) as JsonObject ?? new(); }
            catch (JsonException) { body = new(); }
            lock (store)
            {
                var user = store.UserOf(http.Request.Headers.Authorization.ToString().Replace("Bearer ", ""));
                return handler(new Call(http, store, user!, body));
            }
        });

    /// <summary>
    /// Maps a call for the user of the Bearer token; 401 for a missing, unknown or expired token.
    /// </summary>
    static void Auth(WebApplication app, string method, string pattern, Store store, Func<Call, IResult> handler) =>
        Open(app, method, pattern, store, c => c.User == null ? Unauthorized() : handler(c));

    static IResult Reply(bool result, string? code, string? message, object? value, int status = 200) =>
        Results.Json(new { result, error_code = code, error_message = message, value }, Options, statusCode: status);

    static IResult Ok(object? value = null) => Reply(true, null, null, value);

    static IResult Fail(string code, string message) => Reply(false, code, message, null);

    static IResult Unauthorized() => Reply(false, "401", "Invalid or expired token", null, 401);

    /// <summary>
    /// Stores the body's keys in the profile, each required.
    /// </summary>
    static IResult Save(Call c, params string[] keys)
    {
        if (keys.Any(k => c.Str(k) == "")) return Fail("profile_001", "Check entered data");
        foreach (string key in keys) c.User.Profile[key] = c.Str(key);
        return Ok();
    }

    /// <summary>
    /// Keeps an uploaded {pic: base64, type: extension} and gives its file name, or null when it is no base64.
    /// </summary>
    static string? Upload(Call c, JsonObject file)
    {
        string extension = new string((file["type"]?.ToString() ?? "").ToLowerInvariant().Where(char.IsLetterOrDigit).ToArray());
        var bytes = new byte[(file["pic"]?.ToString() ?? "").Length];
        if (!Convert.TryFromBase64String(file["pic"]?.ToString() ?? "", bytes, out int length) || length == 0) return null;
        string name = Store.NewId() + "." + (extension == "" ? "jpg" : extension);
        c.Store.Files[name] = bytes[..length];
        return name;
    }

    static IResult Post(Call c, RentalApplication? application, string senderId)
    {
        if (application == null || c.Str("text").Trim() == "") return Fail("chat_001", "Unknown application or empty message");
        Store.OpenChat(application);
        application.Messages.Add(new Message(Store.NewId(), senderId, c.Str("text"), DateTime.UtcNow));
        if (senderId != application.UserId) application.NewMessage = true;
        return Ok();
    }

    static JsonObject Oid(string id) => new() { ["$oid"] = id };

    static JsonObject Date(DateTime utc) => new() { ["$date"] = new JsonObject { ["$numberLong"] = new DateTimeOffset(utc, TimeSpan.Zero).ToUnixTimeMilliseconds().ToString() } };

    static object QuoteJson(Quote q) => new { total = q.Total, property = q.Property, security_deposit = q.Deposit, service_fee = q.Fee };

    /// <summary>
    /// A listing as the client reads it: its landlord inside it and its photos at absolute urls.
    /// </summary>
    static JsonObject PropertyJson(Call c, JsonObject property)
    {
        var json = property.DeepClone().AsObject();
        json.Remove("landlord_id");
        json["landlord"] = LandlordJson(c, property);
        foreach (var photo in json["photos"]!.AsArray()) photo!["url"] = c.Base + photo["url"];
        return json;
    }

    static JsonObject LandlordJson(Call c, JsonObject property)
    {
        var landlord = c.Store.Landlords[(string)property["landlord_id"]!];
        return new JsonObject
        {
            ["name"] = (string?)landlord["name"], ["surname"] = (string?)landlord["surname"], ["pic"] = c.Base + landlord["pic"], ["bio"] = (string?)landlord["bio"],
            ["birthdate"] = Date(DateTime.ParseExact((string)landlord["birthdate"]!, "yyyy-MM-dd", CultureInfo.InvariantCulture))
        };
    }

    static JsonObject ProfileJson(Call c)
    {
        var profile = c.User.Profile;
        var json = new JsonObject { ["id"] = c.User.Id, ["name"] = c.User.Name, ["surname"] = c.User.Surname, ["email"] = c.User.Email, ["studies"] = "" };
        foreach (string key in new[] { "nationality", "birthdate", "bio", "phone_ccode", "phone", "university", "program", "desired_date_from", "desired_date_to" })
            json[key] = profile.GetValueOrDefault(key)?.DeepClone();
        foreach (string key in new[] { "pic", "officialid", "letter" }) json[key] = Store.FileUrl(c.Base, profile.GetValueOrDefault(key));
        json["proof"] = profile.GetValueOrDefault("proof") is JsonArray proof ? new JsonArray(proof.Select(n => (JsonNode)Store.FileUrl(c.Base, n)!).ToArray()) : null;
        json["budget"] = profile.GetValueOrDefault("budget")?.DeepClone() ?? JsonValue.Create(0.0);
        json["references"] = profile.GetValueOrDefault("references")?.DeepClone();
        return json;
    }

    static object ChatJson(Call c, RentalApplication application) => new
    {
        landlord = LandlordJson(c, c.Store.Properties[application.PropertyId]),
        messages = application.Messages.Select(m => new { _id = Oid(m.Id), sender_id = Oid(m.SenderId), text = m.Text, created_at = Date(m.CreatedAt) })
    };
}
