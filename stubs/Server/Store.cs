// Stands in for the rental service's server: the state it keeps in memory (users, tokens, profiles,
// favourites, applications with their payments and chats, uploaded files) and the listings of listings.json.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Server;

public class User
{
    public string Id = Store.NewId(), Email = "", Name = "", Surname = "", Type = "tenant", Rol = "user", Salt = Store.NewId(), PasswordHash = "";
    /// <summary>
    /// The profile keys as GET /profile gives them back; pic, letter and officialid hold file names, proof a list of them.
    /// </summary>
    public Dictionary<string, JsonNode?> Profile = new();
}

public record Quote(double Property, double Deposit, double Fee)
{
    public double Total => Property + Deposit + Fee;
}

public record Message(string Id, string SenderId, string Text, DateTime CreatedAt);

public record Payment(string ApplicationId, string CardId, double Amount, DateTime CreatedAt);

public class RentalApplication
{
    public string Id = Store.NewId(), UserId = "", PropertyId = "", Status = "requested";
    public DateTime From, To;
    public bool Stay, Cosigner;
    public Quote Service = new(0, 0, 0);
    /// <summary>
    /// The chat with the landlord, opened by the payment or the first message; null until then.
    /// </summary>
    public string? ChatId;
    public DateTime ActivedAt;
    public bool NewMessage;
    public List<Message> Messages = new();
}

public class Store
{
    /// <summary>
    /// The application statuses the client knows (ApplicationsViewModel.StatusMap).
    /// </summary>
    public static readonly string[] Statuses = ["requested", "payment_pending", "payment_verified", "checking_payment", "cancelled_by_user",
        "cancelled_by_aceptation", "cancelled_by_landlord", "refused", "rent_cancelled_by_landlord", "rent_cancelled_by_tenant"];
    /// <summary>
    /// What an application needs in the profile.
    /// </summary>
    static readonly string[] Needed = ["birthdate", "university", "program", "nationality", "bio", "desired_date_from", "desired_date_to",
        "phone_ccode", "phone", "pic", "letter", "officialid"];
    /// <summary>
    /// A grey 1x1 PNG served for the listings' photos and the landlords' pictures.
    /// </summary>
    static readonly byte[] Placeholder = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mN8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg==");

    public readonly TimeSpan TokenLifetime;
    public readonly Jwt Jwt = new();
    public readonly Dictionary<string, User> Users = new();
    public readonly Dictionary<string, string> RefreshTokens = new();
    public readonly Dictionary<string, byte[]> Files = new();
    public readonly Dictionary<string, JsonObject> Landlords = new(), Properties = new();
    public readonly List<(string Id, string UserId, string PropertyId)> Favorites = new();
    public readonly Dictionary<string, RentalApplication> Applications = new();
    public readonly List<Payment> Payments = new();

    public Store(TimeSpan tokenLifetime)
    {
        TokenLifetime = tokenLifetime;
        using var stream = typeof(Store).Assembly.GetManifestResourceStream("Server.listings.json")!;
        var data = JsonNode.Parse(stream)!;
        foreach (var landlord in data["landlords"]!.AsArray())
        {
            Landlords[(string)landlord!["id"]!] = landlord.AsObject();
            Files[((string)landlord["pic"]!)[7..]] = Placeholder;
        }
        foreach (var property in data["properties"]!.AsArray())
        {
            Properties[(string)property!["_id"]!["$oid"]!] = property.AsObject();
            foreach (var photo in property["photos"]!.AsArray()) Files[((string)photo!["url"]!)[7..]] = Placeholder;
        }
    }

    public static string NewId() => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(12));

    public static string Hash(User user, string password) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(user.Salt + password)));

    /// <summary>
    /// The wire date format (Constants.DateFormatWSReceive, yyyy/MM/dd) as a UTC date; null when it does not parse.
    /// </summary>
    public static DateTime? ParseDate(string text) =>
        DateTime.TryParseExact(text, ["yyyy/MM/dd", "yyyy-MM-dd", "yyyy/MM/dd HH:mm:ss"], CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var date) ? date.Date : null;

    public User? UserOf(string? accessToken)
    {
        var payload = Jwt.Read(accessToken);
        return payload != null && Users.TryGetValue((string)payload["id"]!, out var user) ? user : null;
    }

    /// <summary>
    /// A new token pair for the user: the signed access token with the claims of the client's JWT class and a refresh token.
    /// </summary>
    public JsonObject Tokens(User user, string baseUrl)
    {
        string refresh = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(32));
        RefreshTokens[refresh] = user.Id;
        var payload = new JsonObject
        {
            ["id"] = user.Id, ["name"] = user.Name, ["surname"] = user.Surname, ["email"] = user.Email, ["type"] = user.Type,
            ["rol"] = user.Rol, ["pic"] = FileUrl(baseUrl, user.Profile.GetValueOrDefault("pic")) ?? "",
            ["exp"] = DateTimeOffset.UtcNow.Add(TokenLifetime).ToUnixTimeSeconds()
        };
        return new JsonObject { ["access_token"] = Jwt.Sign(payload), ["refresh_token"] = refresh };
    }

    public static string? FileUrl(string baseUrl, JsonNode? name) => name == null ? null : baseUrl + "/files/" + name;

    public bool ProfileComplete(User user) =>
        Needed.All(k => !string.IsNullOrEmpty(user.Profile.GetValueOrDefault(k)?.ToString()))
        && user.Profile.GetValueOrDefault("proof") is JsonArray { Count: > 0 } && user.Profile.GetValueOrDefault("references") is JsonArray { Count: 2 };

    /// <summary>
    /// The monthly rent, a deposit of half a month and a fee of a tenth of it.
    /// </summary>
    public static Quote QuoteFor(JsonObject property)
    {
        double rent = (double)property["price"]!;
        return new Quote(rent, Math.Round(rent / 2, 2), Math.Round(rent / 10, 2));
    }

    public RentalApplication? ApplicationOf(User user, string id) =>
        Applications.TryGetValue(id, out var application) && application.UserId == user.Id ? application : null;

    public static void OpenChat(RentalApplication application)
    {
        if (application.ChatId != null) return;
        application.ChatId = NewId();
        application.ActivedAt = DateTime.UtcNow;
    }
}
