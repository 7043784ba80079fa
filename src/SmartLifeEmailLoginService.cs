/*
 * Opens a Smart Life cloud session by email and password, then uses it to list the account's
 * devices and switch them. LoginAsync clears the static ActiveSession, posts the login, and sets a
 * new session only once the answer holds an access token; that session keeps the base URL, token
 * and uid for later calls. Every request goes through EnviarAsync, which adds the token header and
 * turns the cloud's success/msg answer into either its result or an exception.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace JALNEVEX
{
    /// <summary>
    /// A Smart Life (Tuya cloud) session opened by email and password. The base URL comes from
    /// SMARTLIFE_API_URL at each login, else the European cloud, and the session keeps it with the
    /// token and uid it logged in with.
    /// </summary>
    public class SmartLifeEmailLoginService
    {
        /// <summary>
        /// One client serves every session and request; the token goes on each HttpRequestMessage
        /// rather than on the client's default headers, so sessions don't share it.
        /// </summary>
        private static readonly HttpClient Http = new();

        /// <summary>
        /// Static, so the program holds at most one session; each LoginAsync replaces it.
        /// </summary>
        public static SmartLifeEmailLoginService? ActiveSession { get; private set; }

        public static bool HasActiveSession => ActiveSession != null;

        private readonly string _baseUrl;
        private readonly string _accessToken;
        private readonly string _uid;

        private SmartLifeEmailLoginService(string baseUrl, string accessToken, string uid)
        {
            _baseUrl = baseUrl;
            _accessToken = accessToken;
            _uid = uid;
        }

        /// <summary>
        /// Sends the MD5 of the password, never the password itself. A failed login throws with the
        /// cloud's message and leaves no session.
        /// </summary>
        public static async Task LoginAsync(string email, string password)
        {
            // Cleared first so that a login that throws leaves no session, even if one was open
            // before.
            ActiveSession = null;

            string? url = Environment.GetEnvironmentVariable("SMARTLIFE_API_URL");
            // Read at each login. Spaces and a trailing slash are dropped because every path
            // appended below starts with a slash.
            string baseUrl = (string.IsNullOrWhiteSpace(url) ? "https://openapi.tuyaeu.com" : url.Trim()).TrimEnd('/');

            var pedido = new JsonObject
            {
                ["country_code"] = "351",
                ["username"] = email,
                ["password"] = Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(password))),
                ["schema"] = "smartlife"
            };

            JsonNode? result = await EnviarAsync(HttpMethod.Post, baseUrl + "/v1.0/iot-01/associated-users/actions/authorized-login", null, pedido);

            // The token argument is evaluated before result["uid"], so a null result throws there
            // and never reaches that unguarded index; a missing uid becomes "", which leaves an
            // empty path segment in GetDevicesAsync.
            ActiveSession = new SmartLifeEmailLoginService(
                baseUrl,
                result?["access_token"]?.GetValue<string>() ?? throw new InvalidOperationException("Smart Life did not return an access token."),
                result["uid"]?.GetValue<string>() ?? "");
        }

        public async Task<List<SmartLifeDevice>> GetDevicesAsync()
        {
            JsonNode? result = await EnviarAsync(HttpMethod.Get, $"{_baseUrl}/v1.0/users/{Uri.EscapeDataString(_uid)}/devices", _accessToken, null);
            var dispositivos = new List<SmartLifeDevice>();

            // A null result gives an empty list instead of failing.
            foreach (JsonNode? item in result?.AsArray() ?? new JsonArray())
            {
                if (item == null)
                    continue;

                var dispositivo = new SmartLifeDevice
                {
                    Id = item["id"]?.ToString() ?? "",
                    DisplayName = item["name"]?.ToString() ?? "",
                    Online = item["online"]?.GetValueKind() == JsonValueKind.True
                };

                foreach (JsonNode? estado in item["status"]?.AsArray() ?? new JsonArray())
                {
                    string? codigo = estado?["code"]?.ToString();
                    if (codigo == null)
                        continue;

                    JsonNode? valor = estado!["value"];
                    // JSON booleans become bool and any other value becomes text, so the number 25
                    // becomes "25" and a JSON null becomes null; a code that appears twice keeps
                    // its last value.
                    dispositivo.Status[codigo] = valor?.GetValueKind() switch
                    {
                        JsonValueKind.True => true,
                        JsonValueKind.False => false,
                        _ => valor?.ToString()
                    };
                }

                dispositivos.Add(dispositivo);
            }

            return dispositivos;
        }

        public async Task SetSwitchAsync(string deviceId, bool ligado)
        {
            var pedido = new JsonObject
            {
                ["commands"] = new JsonArray(new JsonObject { ["code"] = "switch_1", ["value"] = ligado })
            };

            // The answer's result is discarded; a refused command shows only as the exception from
            // EnviarAsync.
            await EnviarAsync(HttpMethod.Post, $"{_baseUrl}/v1.0/devices/{Uri.EscapeDataString(deviceId)}/commands", _accessToken, pedido);
        }

        /// <summary>
        /// Returns the answer's "result"; a failed HTTP status or "success":false throws, the latter
        /// with the cloud's "msg" as the message.
        /// </summary>
        private static async Task<JsonNode?> EnviarAsync(HttpMethod metodo, string url, string? accessToken, JsonNode? corpo)
        {
            using var pedido = new HttpRequestMessage(metodo, url);

            if (accessToken != null)
                pedido.Headers.Add("access_token", accessToken);

            if (corpo != null)
                pedido.Content = new StringContent(corpo.ToJsonString(), Encoding.UTF8, "application/json");

            using HttpResponseMessage resposta = await Http.SendAsync(pedido);
            // A non-2xx status throws HttpRequestException here, while a 200 that carries
            // "success": false goes on to the check below.
            resposta.EnsureSuccessStatusCode();

            JsonNode? resultado = JsonNode.Parse(await resposta.Content.ReadAsStringAsync());

            // A missing or non-boolean success also counts as failure; a body that is not JSON
            // makes Parse throw before this.
            if (resultado?["success"]?.GetValueKind() != JsonValueKind.True)
                throw new InvalidOperationException(resultado?["msg"]?.ToString() ?? "Smart Life request failed.");

            // Null when the answer has no result.
            return resultado["result"];
        }
    }
}
