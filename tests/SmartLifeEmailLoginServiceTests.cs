/*
 * Runs SmartLifeEmailLoginService over real HTTP against the local cloud that
 * SmartLifeCloud.Program builds. The tests cover login with the device listing, a switch command
 * seen in the next listing, a wrong password, and a command to an offline device. InitializeAsync
 * points SMARTLIFE_API_URL at this test's own cloud, and LoginAsync reads that variable at each
 * login, so every login here reaches that cloud.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using JALNEVEX;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace JALNEVEX.Tests;

/// <summary>
/// Each test gets its own stand-in cloud on 127.0.0.1, so device states start as accounts.json has them.
/// </summary>
public class SmartLifeEmailLoginServiceTests : IAsyncLifetime
{
    private const string Email = "demo@example.com";
    private const string Password = "smartlife123";
    private const string LuzDaSala = "bf0a1c2d3e4f5a6b7c8d01";
    private const string TomadaDaCozinha = "bf0a1c2d3e4f5a6b7c8d02";
    private const string LuzDoQuarto = "bf0a1c2d3e4f5a6b7c8d03";

    /// <summary>
    /// Port 0 lets the system pick a free port, so the real address is known only after StartAsync.
    /// </summary>
    private readonly WebApplication _cloud = SmartLifeCloud.Program.Criar(new[] { "--urls", "http://127.0.0.1:0" });

    public async Task InitializeAsync()
    {
        await _cloud.StartAsync();
        // Set only after StartAsync, because only then does Urls hold the port that was actually
        // bound.
        Environment.SetEnvironmentVariable("SMARTLIFE_API_URL", _cloud.Urls.First());
    }

    public async Task DisposeAsync() => await _cloud.DisposeAsync();

    [Fact]
    public async Task LoginListsTheAccountDevicesWithTheirStates()
    {
        await SmartLifeEmailLoginService.LoginAsync(Email, Password);
        Assert.True(SmartLifeEmailLoginService.HasActiveSession);

        var devices = await SmartLifeEmailLoginService.ActiveSession!.GetDevicesAsync();

        Assert.Equal(new[] { "Luz da Sala", "Tomada da Cozinha", "Luz do Quarto" }, devices.Select(d => d.DisplayName));
        Assert.Equal(new[] { true, true, false }, devices.Select(d => d.Online));
        // switch_1 comes back as a bool because the service turns JSON true/false into bool; a
        // text value would not equal these.
        Assert.Equal(new object?[] { true, false, false }, devices.Select(d => d.Status["switch_1"]));
    }

    [Fact]
    public async Task SetSwitchChangesTheStateInTheNextList()
    {
        await SmartLifeEmailLoginService.LoginAsync(Email, Password);
        var session = SmartLifeEmailLoginService.ActiveSession!;

        await session.SetSwitchAsync(TomadaDaCozinha, true);
        await session.SetSwitchAsync(LuzDaSala, false);

        var devices = await session.GetDevicesAsync();
        Assert.Equal(true, devices.Find(d => d.Id == TomadaDaCozinha)!.Status["switch_1"]);
        Assert.Equal(false, devices.Find(d => d.Id == LuzDaSala)!.Status["switch_1"]);
    }

    [Fact]
    public async Task WrongPasswordThrowsTheCloudMessageAndLeavesNoSession()
    {
        // A successful login comes first, so the final check shows that the failed login also
        // removed the earlier session.
        await SmartLifeEmailLoginService.LoginAsync(Email, Password);

        var erro = await Assert.ThrowsAsync<InvalidOperationException>(() => SmartLifeEmailLoginService.LoginAsync(Email, "errada"));

        Assert.Equal("incorrect email or password", erro.Message);
        Assert.False(SmartLifeEmailLoginService.HasActiveSession);
    }

    [Fact]
    public async Task CommandToAnOfflineDeviceThrows()
    {
        await SmartLifeEmailLoginService.LoginAsync(Email, Password);

        // The cloud answers 200 with success false and msg "device is offline". EnviarAsync
        // therefore throws InvalidOperationException with that message, not HttpRequestException.
        var erro = await Assert.ThrowsAsync<InvalidOperationException>(() => SmartLifeEmailLoginService.ActiveSession!.SetSwitchAsync(LuzDoQuarto, true));

        Assert.Equal("device is offline", erro.Message);
    }
}
