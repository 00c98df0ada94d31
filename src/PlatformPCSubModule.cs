/*
 * Connects the BattlEye anti-cheat client to a multiplayer session on the client side. When a
 * mission's behaviors are set up during an active session, the submodule adds the component only
 * if the lobby client exists and both it and the last battle server report anti-cheat enabled. The
 * component starts BattlEye against that server's address and port and runs it on each network
 * tick. It relays packets both ways: AntiCheatServer messages go into BattlEye, and packets
 * BattlEye asks to send leave as unreliable AntiCheatClient messages. Closing the handler exits
 * BattlEye and unregisters the message handler.
 */
using TaleWorlds.BattlEye.Client;
using TaleWorlds.Library;
using TaleWorlds.ModuleManager;
using TaleWorlds.MountAndBlade.Diamond;
using TaleWorlds.MountAndBlade.Network.Messages;
using NetworkMessages.FromClient;
using NetworkMessages.FromServer;

namespace TaleWorlds.MountAndBlade.Platform.PC
{
    internal sealed class AntiCheatClientNetworkComponent : UdpNetworkComponent, IBattlEyeClientCallbackManager
    {
        public override void OnUdpNetworkHandlerTick(float dt)
        {
            if (GameNetwork.IsClient)
            {
                BattlEyeClient.Run();
            }
        }

        public AntiCheatClientNetworkComponent()
        {
            if (GameNetwork.IsClient)
            {
                // This registration is paired with the removal in OnUdpNetworkHandlerClose. Both
                // happen only on a client, so the add and the remove stay matched.
                AddRemoveMessageHandlers(GameNetwork.NetworkMessageHandlerRegisterer.RegisterMode.Add);
                ModuleInfo moduleInfo = ModuleHelper.GetModuleInfo("Multiplayer");
                // If no Multiplayer module is found, the empty version is kept, so the name passed
                // to BattlEye is still built.
                ApplicationVersion version = ApplicationVersion.Empty;
                if (moduleInfo != null)
                {
                    version = moduleInfo.Version;
                }

                string versionStr = version.ToString();
                LobbyClient gameClient = NetworkMain.GameClient;
                // The address and port come from the lobby client's record of the last battle
                // server, the same server whose anti-cheat flag the submodule checked before
                // adding this component.
                uint gameServerAddress = global::TaleWorlds.Library.Common.ParseIpAddress(gameClient.LastBattleServerAddressForClient);
                ushort lastBattleServerPortForClient = gameClient.LastBattleServerPortForClient;
                BattlEyeClient.Initialize("Bannerlord " + versionStr, gameServerAddress, lastBattleServerPortForClient, this);
            }
        }

        public override void OnUdpNetworkHandlerClose()
        {
            base.OnUdpNetworkHandlerClose();
            if (GameNetwork.IsClient)
            {
                BattlEyeClient.Exit();
                AddRemoveMessageHandlers(GameNetwork.NetworkMessageHandlerRegisterer.RegisterMode.Remove);
            }
        }

        private static void HandleServerMessageAntiCheatServer(AntiCheatServer message)
        {
            if (GameNetwork.IsClient)
            {
                BattlEyeClient.OnReceivePacket(message.Data);
            }
        }

        private static void AddRemoveMessageHandlers(GameNetwork.NetworkMessageHandlerRegisterer.RegisterMode mode)
        {
            new GameNetwork.NetworkMessageHandlerRegisterer(mode).Register<AntiCheatServer>(HandleServerMessageAntiCheatServer);
        }

        void IBattlEyeClientCallbackManager.PrintMessage(string message)
        {
            TaleWorlds.Library.Debug.Print("[BattlEye] " + message, 0, TaleWorlds.Library.Debug.DebugColor.White, 17592186044416uL);
        }

        void IBattlEyeClientCallbackManager.RequestRestart(int reason)
        {
            // A restart request is only logged with its reason code; nothing is restarted here.
            TaleWorlds.Library.Debug.Print("[BattlEye] " + reason, 0, TaleWorlds.Library.Debug.DebugColor.White, 17592186044416uL);
        }

        void IBattlEyeClientCallbackManager.SendPacket(byte[] packet)
        {
            if (GameNetwork.IsClient)
            {
                GameNetwork.BeginModuleEventAsClientUnreliable();
                GameNetwork.WriteMessage(new AntiCheatClient(packet));
                GameNetwork.EndModuleEventAsClientUnreliable();
            }
        }
    }

    public class PlatformPCSubModule : MBSubModuleBase
    {
        public override void OnMissionBehaviorInitialize(Mission mission)
        {
            base.OnMissionBehaviorInitialize(mission);
            if (GameNetwork.IsSessionActive)
            {
                if (NetworkMain.GameClient != null && NetworkMain.GameClient.IsAntiCheatEnabled && NetworkMain.GameClient.LastBattleServerIsAntiCheatEnabled)
                {
                    GameNetwork.AddNetworkComponent<AntiCheatClientNetworkComponent>();
                }
            }
        }
    }
}
