// Stand-in for the game engine and the BattlEye client, which can't be had here.
using System;
using System.Collections.Generic;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade.Diamond;
using TaleWorlds.MountAndBlade.Network.Messages;
using NetworkMessages.FromClient;

namespace TaleWorlds.BattlEye.Client
{
    public interface IBattlEyeClientCallbackManager
    {
        void PrintMessage(string message);
        void RequestRestart(int reason);
        void SendPacket(byte[] packet);
    }

    public static class BattlEyeClient
    {
        public static IBattlEyeClientCallbackManager Callback;

        public static void Initialize(string gameVersion, uint address, ushort port, IBattlEyeClientCallbackManager callback)
        {
            Callback = callback;
            Console.WriteLine($"BattlEye started: {gameVersion} {address:X8}:{port}");
        }

        public static void Run() => Console.WriteLine("BattlEye run");
        public static void OnReceivePacket(byte[] packet) => Console.WriteLine("BattlEye got " + Convert.ToHexString(packet));
        public static void Exit() => Console.WriteLine("BattlEye exit");
    }
}

namespace TaleWorlds.Library
{
    public record ApplicationVersion(string Text)
    {
        public static readonly ApplicationVersion Empty = new("v0.0.0");
        public override string ToString() => Text;
    }

    public static class Common
    {
        public static uint ParseIpAddress(string address) => System.Buffers.Binary.BinaryPrimitives.ReadUInt32BigEndian(System.Net.IPAddress.Parse(address).GetAddressBytes());
    }

    public static class Debug
    {
        public enum DebugColor { White }
        public static void Print(string message, int logLevel, DebugColor color, ulong debugFilter) => Console.WriteLine(message);
    }
}

namespace TaleWorlds.ModuleManager
{
    public record ModuleInfo(ApplicationVersion Version);

    public static class ModuleHelper
    {
        public static Dictionary<string, ModuleInfo> Modules = new();
        public static ModuleInfo GetModuleInfo(string moduleId) => Modules.GetValueOrDefault(moduleId);
    }
}

namespace TaleWorlds.MountAndBlade.Diamond
{
    public class LobbyClient
    {
        public bool IsAntiCheatEnabled, LastBattleServerIsAntiCheatEnabled;
        public string LastBattleServerAddressForClient;
        public ushort LastBattleServerPortForClient;
    }
}

namespace TaleWorlds.MountAndBlade.Network.Messages
{
    public abstract record GameNetworkMessage;
}

namespace NetworkMessages.FromServer
{
    public record AntiCheatServer(byte[] Data) : GameNetworkMessage;
}

namespace NetworkMessages.FromClient
{
    public record AntiCheatClient(byte[] Data) : GameNetworkMessage;
}

namespace TaleWorlds.MountAndBlade
{
    public class Mission { }

    public abstract class MBSubModuleBase
    {
        public virtual void OnMissionBehaviorInitialize(Mission mission) { }
    }

    public abstract class UdpNetworkComponent
    {
        public virtual void OnUdpNetworkHandlerTick(float dt) { }
        public virtual void OnUdpNetworkHandlerClose() { }
    }

    public static class NetworkMain
    {
        public static LobbyClient GameClient;
    }

    public static class GameNetwork
    {
        public static bool IsClient, IsSessionActive;
        public static List<UdpNetworkComponent> NetworkComponents = new();
        private static readonly Dictionary<Type, Delegate> Handlers = new();

        public static void AddNetworkComponent<T>() where T : UdpNetworkComponent, new() => NetworkComponents.Add(new T());
        public static void HandleServerMessage(GameNetworkMessage message) => Handlers.GetValueOrDefault(message.GetType())?.DynamicInvoke(message);
        public static void Tick(float dt) => NetworkComponents.ForEach(c => c.OnUdpNetworkHandlerTick(dt));

        public static void EndSession()
        {
            NetworkComponents.ForEach(c => c.OnUdpNetworkHandlerClose());
            NetworkComponents.Clear();
        }

        public static void BeginModuleEventAsClientUnreliable() => Console.Write("To server, unreliable: ");
        public static void WriteMessage(GameNetworkMessage message) => Console.Write(Convert.ToHexString(((AntiCheatClient)message).Data));
        public static void EndModuleEventAsClientUnreliable() => Console.WriteLine();

        public class NetworkMessageHandlerRegisterer(NetworkMessageHandlerRegisterer.RegisterMode mode)
        {
            public enum RegisterMode { Add, Remove }

            public void Register<T>(Action<T> handler) where T : GameNetworkMessage
            {
                Delegate old = Handlers.GetValueOrDefault(typeof(T));
                Handlers[typeof(T)] = mode == RegisterMode.Add ? Delegate.Combine(old, handler) : Delegate.Remove(old, handler);
            }
        }
    }
}
