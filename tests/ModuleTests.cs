/*
 * Checks how PlatformPCSubModule behaves by reading the console output the stubs write. The tests
 * cover starting BattlEye when a mission begins, relaying packets both ways, logging callbacks,
 * exiting when the session closes, and staying off when any one of five conditions is false. All
 * of them share static state, so the constructor resets it before each test.
 */
using System;
using System.IO;
using NetworkMessages.FromServer;
using TaleWorlds.BattlEye.Client;
using TaleWorlds.Library;
using TaleWorlds.ModuleManager;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.Diamond;
using TaleWorlds.MountAndBlade.Platform.PC;
using Xunit;

public class ModuleTests
{
    private readonly StringWriter output = new();

    /// <summary>
    /// xUnit builds a new instance for each test. EndSession closes and drops the components an
    /// earlier test added, and it runs before SetOut so that their exit line goes to the earlier
    /// writer, not this one.
    /// </summary>
    public ModuleTests()
    {
        GameNetwork.IsClient = GameNetwork.IsSessionActive = true;
        GameNetwork.EndSession();
        ModuleHelper.Modules.Clear();
        NetworkMain.GameClient = new LobbyClient { IsAntiCheatEnabled = true, LastBattleServerIsAntiCheatEnabled = true, LastBattleServerAddressForClient = "127.0.0.2", LastBattleServerPortForClient = 9 };
        Console.SetOut(output);
    }

    private string Start()
    {
        new PlatformPCSubModule().OnMissionBehaviorInitialize(new Mission());
        return output.ToString();
    }

    [Fact]
    public void MissionStartsBattlEyeForLastBattleServer()
    {
        ModuleHelper.Modules["Multiplayer"] = new(new ApplicationVersion("v1.2.3"));
        Assert.Contains(" v1.2.3 7F000002:9\n", Start());
        ModuleHelper.Modules.Clear();
        // With no Multiplayer module registered, the version expected is ApplicationVersion.Empty.
        Assert.Contains($" {ApplicationVersion.Empty} 7F000002:9\n", Start());
    }

    [Fact]
    public void RunningMissionRelaysPacketsBothWays()
    {
        Start();
        GameNetwork.Tick(1);
        GameNetwork.HandleServerMessage(new AntiCheatServer([0xAB]));
        BattlEyeClient.Callback.SendPacket([0xCD]);
        Assert.EndsWith("BattlEye run\nBattlEye got AB\nTo server, unreliable: CD\n", output.ToString());
    }

    [Fact]
    public void BattlEyeMessagesAndRestartRequestsAreLogged()
    {
        Start();
        BattlEyeClient.Callback.PrintMessage("hi");
        BattlEyeClient.Callback.RequestRestart(3);
        Assert.EndsWith("[BattlEye] hi\n[BattlEye] 3\n", output.ToString());
    }

    [Fact]
    public void ClosingHandlerExitsBattlEyeAndStopsItsPackets()
    {
        Start();
        GameNetwork.EndSession();
        GameNetwork.HandleServerMessage(new AntiCheatServer([1]));
        // The packet handled after closing must print nothing, so the exit line stays last.
        Assert.EndsWith("BattlEye exit\n", output.ToString());
    }

    [Theory]
    [InlineData(false, true, true, true, true)]
    [InlineData(true, false, true, true, true)]
    [InlineData(true, true, false, true, true)]
    [InlineData(true, true, true, false, true)]
    [InlineData(true, true, true, true, false)]
    public void BattlEyeDoesNotStartWhenItMustNot(bool session, bool lobby, bool clientOn, bool serverOn, bool isClient)
    {
        GameNetwork.IsSessionActive = session;
        GameNetwork.IsClient = isClient;
        // When lobby is false, GameClient is null. Address and port are left unset because no
        // start is expected.
        NetworkMain.GameClient = lobby ? new LobbyClient { IsAntiCheatEnabled = clientOn, LastBattleServerIsAntiCheatEnabled = serverOn } : null;
        Assert.DoesNotContain("BattlEye started", Start());
    }
}
