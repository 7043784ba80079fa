// Stand-in for the Smart Life (Tuya) cloud: signs in the accounts of accounts.json and commands
// their devices, holding the devices' state in memory. Start it with --urls http://127.0.0.1:5055.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace SmartLifeCloud;

public static class Program
{
    public static void Main(string[] args) => Criar(args).Run();

    /// <summary>Each application built here has its own copy of the accounts and their state.</summary>
    public static WebApplication Criar(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var contas = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "accounts.json")))!["accounts"]!.AsArray();
        var sessoes = new Dictionary<string, JsonNode>();

        app.MapPost("/v1.0/iot-01/associated-users/actions/authorized-login", async (HttpRequest request) =>
        {
            var pedido = await JsonNode.ParseAsync(request.Body);
            lock (contas)
            {
                var conta = contas.FirstOrDefault(c =>
                    string.Equals((string?)c!["email"], (string?)pedido?["username"], StringComparison.OrdinalIgnoreCase) &&
                    Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes((string?)c["password"] ?? ""))) == (string?)pedido?["password"]);
                if (conta == null)
                    return Falha(2401, "incorrect email or password");

                // Tokens here never expire, and the answer holds only access_token and uid, unlike
                // the Tuya cloud, whose tokens expire after a time it returns with them.
                string token = Guid.NewGuid().ToString("N");
                sessoes[token] = conta;
                return Sucesso(new JsonObject { ["access_token"] = token, ["uid"] = (string?)conta["uid"] });
            }
        });

        app.MapGet("/v1.0/users/{uid}/devices", (string uid, HttpRequest request) =>
        {
            lock (contas)
            {
                var conta = ContaDoToken(request, sessoes);
                if (conta == null)
                    return Falha(1010, "token invalid");
                if ((string?)conta["uid"] != uid)
                    return Falha(1106, "permission deny");

                return Sucesso(conta["devices"]!.DeepClone());
            }
        });

        app.MapPost("/v1.0/devices/{id}/commands", async (string id, HttpRequest request) =>
        {
            var pedido = await JsonNode.ParseAsync(request.Body);
            lock (contas)
            {
                var conta = ContaDoToken(request, sessoes);
                if (conta == null)
                    return Falha(1010, "token invalid");

                var dispositivo = conta["devices"]!.AsArray().FirstOrDefault(d => (string?)d!["id"] == id);
                if (dispositivo == null)
                    return Falha(1106, "permission deny");
                if (dispositivo["online"]?.GetValue<bool>() != true)
                    return Falha(2001, "device is offline");

                var estados = dispositivo["status"]!.AsArray();
                foreach (var comando in pedido?["commands"]?.AsArray() ?? new JsonArray())
                {
                    string? codigo = (string?)comando?["code"];
                    if (codigo == null)
                        continue;

                    var estado = estados.FirstOrDefault(s => (string?)s!["code"] == codigo);
                    if (estado == null)
                        estados.Add(estado = new JsonObject { ["code"] = codigo });
                    estado["value"] = comando!["value"]?.DeepClone();
                }

                return Sucesso(true);
            }
        });

        return app;
    }

    private static JsonNode? ContaDoToken(HttpRequest request, Dictionary<string, JsonNode> sessoes)
    {
        string token = request.Headers["access_token"].ToString();
        return sessoes.TryGetValue(token, out var conta) ? conta : null;
    }

    private static IResult Sucesso(JsonNode? resultado) =>
        Results.Content(new JsonObject { ["success"] = true, ["result"] = resultado }.ToJsonString(), "application/json");

    private static IResult Falha(int codigo, string mensagem) =>
        Results.Content(new JsonObject { ["success"] = false, ["code"] = codigo, ["msg"] = mensagem }.ToJsonString(), "application/json");
}
