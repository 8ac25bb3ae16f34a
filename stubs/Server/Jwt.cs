// Stands in for the rental service's server: signs its tokens as HS256 JWTs and checks them.
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Server;

public class Jwt
{
    static readonly string Header = Base64Url.EncodeToString(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"));
    readonly byte[] key = RandomNumberGenerator.GetBytes(32);

    public string Sign(JsonObject payload)
    {
        string body = Header + "." + Base64Url.EncodeToString(Encoding.UTF8.GetBytes(payload.ToJsonString()));
        return body + "." + Base64Url.EncodeToString(HMACSHA256.HashData(key, Encoding.ASCII.GetBytes(body)));
    }

    /// <summary>
    /// The payload of a token this server signed and whose exp (seconds since 1970) is still ahead; else null.
    /// </summary>
    public JsonObject? Read(string? token)
    {
        string[] parts = token?.Split('.') ?? [];
        if (parts.Length != 3) return null;
        try
        {
            byte[] signature = HMACSHA256.HashData(key, Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]));
            if (!CryptographicOperations.FixedTimeEquals(signature, Base64Url.DecodeFromChars(parts[2]))) return null;
            var payload = JsonNode.Parse(Base64Url.DecodeFromChars(parts[1]))!.AsObject();
            return payload["exp"]!.GetValue<long>() > DateTimeOffset.UtcNow.ToUnixTimeSeconds() ? payload : null;
        }
        catch (FormatException)
        {
            return null;
        }
    }
}
