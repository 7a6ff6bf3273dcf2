// Stand-in for the Evolution API gateway, which can't be had here: a small working replacement
// that keeps its instances in memory and answers in v1's or v2's shapes. The phone's part, which a
// person does by scanning the QR code, is its own route: POST pair/{name}?number=&profileName=.
// Start: dotnet run --project stubs/EvolutionApi -- --Version V1 --ApiKey KEY --urls http://127.0.0.1:8081
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using QRCoder;

namespace EvolutionApi.Stub;

public static class Program
{
    public static void Main(string[] args) => Gateway.Create(args).Run();
}

public static class Gateway
{
    private class Instance
    {
        public required string Name { get; init; }
        public string State { get; set; } = "close";
        public string? Owner { get; set; }
        public string? ProfileName { get; set; }
        public int Count { get; set; }
    }

    /// <summary>
    /// Builds the gateway from its start arguments: --Version (V1 or V2), --ApiKey and --urls.
    /// </summary>
    public static WebApplication Create(string[] args)
    {
        var app = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            ContentRootPath = AppContext.BaseDirectory
        }).Build();
        var version = app.Configuration["Version"]?.Trim();
        var v2 = string.Equals(version, "V2", StringComparison.OrdinalIgnoreCase) || version == "2";
        var apiKey = app.Configuration["ApiKey"];
        if (string.IsNullOrEmpty(apiKey))
        {
            throw new ArgumentException("The gateway needs --ApiKey");
        }

        var instances = new Dictionary<string, Instance>();

        IResult Refuse(int status, string message) => Results.Json(new { status, error = message }, statusCode: status);

        IResult WithInstance(string name, Func<Instance, IResult> action)
        {
            lock (instances)
            {
                return instances.TryGetValue(name, out var instance)
                    ? action(instance)
                    : Refuse(404, $"The \"{name}\" instance does not exist");
            }
        }

        object State(Instance instance) => new { instance = new { instanceName = instance.Name, state = instance.State } };

        app.Use(async (context, next) =>
        {
            if (context.Request.Headers["apiKey"].ToString() != apiKey)
            {
                await Refuse(401, "Unauthorized").ExecuteAsync(context);
                return;
            }

            await next(context);
        });

        app.MapPost("/instance/create", (JsonElement body) =>
        {
            var name = Text(body, "instanceName");
            if (name == null)
            {
                return Refuse(400, "instanceName is required");
            }

            lock (instances)
            {
                if (!instances.TryAdd(name, new Instance { Name = name }))
                {
                    return Refuse(403, $"The name \"{name}\" is already in use");
                }
            }

            return Results.Json(new { instance = new { instanceName = name, status = "created" } }, statusCode: 201);
        });

        app.MapGet("/instance/fetchInstances", () =>
        {
            lock (instances)
            {
                return Results.Ok(v2
                    ? instances.Values.Select(i => (object)new
                    {
                        name = i.Name,
                        connectionStatus = i.State,
                        ownerJid = i.Owner,
                        profileName = i.ProfileName
                    }).ToList()
                    : instances.Values.Select(i => (object)new
                    {
                        instance = new { instanceName = i.Name, owner = i.Owner, profileName = i.ProfileName }
                    }).ToList());
            }
        });

        app.MapGet("/instance/connectionState/{name}", (string name) =>
            WithInstance(name, instance => Results.Ok(State(instance))));

        app.MapGet("/instance/connect/{name}", (string name, string? number) => WithInstance(name, instance =>
        {
            if (instance.State == "open")
            {
                return Results.Ok(State(instance));
            }

            instance.State = "connecting";
            instance.Count++;
            // The QR code encodes random bytes, and the pairing code is random and tied to
            // nothing, so no phone can use either. The real gateway gets both from WhatsApp. Here
            // only the pair route opens the instance.
            var code = "2@" + Convert.ToBase64String(RandomNumberGenerator.GetBytes(24));
            var qrCode = PngByteQRCodeHelper.GetQRCode(code, QRCodeGenerator.ECCLevel.M, 8);
            return Results.Ok(new
            {
                pairingCode = string.IsNullOrEmpty(number)
                    ? null
                    : RandomNumberGenerator.GetString("ABCDEFGHJKLMNPQRSTVWXYZ123456789", 8),
                code,
                base64 = "data:image/png;base64," + Convert.ToBase64String(qrCode),
                count = instance.Count
            });
        }));

        app.MapDelete("/instance/logout/{name}", (string name) => WithInstance(name, instance =>
        {
            if (instance.State != "open")
            {
                return Refuse(400, $"The \"{name}\" instance is not connected");
            }

            instance.State = "close";
            instance.Owner = null;
            instance.ProfileName = null;
            return Results.Ok(new { status = "SUCCESS", error = false, response = new { message = "Instance logged out" } });
        }));

        app.MapPost("/message/sendText/{name}", (string name, JsonElement body) => WithInstance(name, instance =>
        {
            if (instance.State != "open")
            {
                return Refuse(400, $"The \"{name}\" instance is not connected");
            }

            // v1 nests the text in textMessage beside an options object; v2 has it at the top.
            var number = Text(body, "number");
            var text = v2
                ? Text(body, "text")
                : body.ValueKind == JsonValueKind.Object &&
                  body.TryGetProperty("textMessage", out var textMessage) &&
                  body.TryGetProperty("options", out var options) && options.ValueKind == JsonValueKind.Object
                    ? Text(textMessage, "text")
                    : null;
            if (number == null || text == null)
            {
                return Refuse(400, v2
                    ? "number and text are required"
                    : "number, textMessage.text and options are required");
            }

            // The message is only logged and answered as PENDING, and nothing is delivered. The
            // real gateway hands it to WhatsApp.
            var id = Convert.ToHexString(RandomNumberGenerator.GetBytes(10));
            app.Logger.LogInformation("Message {Id} from {Instance} to {Number}: {Text}", id, name, number, text);
            return Results.Json(new
            {
                key = new { remoteJid = $"{number}@s.whatsapp.net", fromMe = true, id },
                message = new { conversation = text },
                status = "PENDING"
            }, statusCode: 201);
        }));

        // The phone's part: scanning the QR code opens a connecting instance as that number.
        app.MapPost("/pair/{name}", (string name, string? number, string? profileName) => WithInstance(name, instance =>
        {
            if (instance.State != "connecting" || string.IsNullOrWhiteSpace(number))
            {
                return Refuse(400, $"The \"{name}\" instance is not waiting for a phone, or no number was given");
            }

            instance.State = "open";
            instance.Owner = $"{number}@s.whatsapp.net";
            instance.ProfileName = profileName;
            return Results.Ok(State(instance));
        }));

        return app;
    }

    private static string? Text(JsonElement element, string name)
    {
        return element.ValueKind == JsonValueKind.Object &&
               element.TryGetProperty(name, out var value) &&
               value.ValueKind == JsonValueKind.String &&
               !string.IsNullOrWhiteSpace(value.GetString())
            ? value.GetString()
            : null;
    }
}
