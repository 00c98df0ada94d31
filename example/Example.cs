/*
 * Runs one client session against the stubs: it sets the module version and lobby, starts the
 * mission, delivers a server packet, ticks, calls each BattlEye callback, then ends the session.
 */
#:project ../src/Platform.PC.csproj
// Does the engine's part: starts the module in a multiplayer mission, then plays BattlEye's part.
using NetworkMessages.FromServer;
using TaleWorlds.BattlEye.Client;
using TaleWorlds.Library;
using TaleWorlds.ModuleManager;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.Diamond;
using TaleWorlds.MountAndBlade.Platform.PC;

ModuleHelper.Modules["Multiplayer"] = new(new ApplicationVersion("v1.2.3"));
NetworkMain.GameClient = new LobbyClient { IsAntiCheatEnabled = true, LastBattleServerIsAntiCheatEnabled = true, LastBattleServerAddressForClient = "127.0.0.1", LastBattleServerPortForClient = 7210 };
GameNetwork.IsClient = GameNetwork.IsSessionActive = true;
new PlatformPCSubModule().OnMissionBehaviorInitialize(new Mission());
GameNetwork.HandleServerMessage(new AntiCheatServer([1, 2, 3]));
GameNetwork.Tick(0.1f);
// Callback is set only by BattlEyeClient.Initialize, so these calls rely on the mission start
// above having run it.
BattlEyeClient.Callback.SendPacket([4, 5, 6]);
BattlEyeClient.Callback.PrintMessage("hello");
BattlEyeClient.Callback.RequestRestart(2);
GameNetwork.EndSession();
