// Stand-in for Unity's legacy networking: Network, NetworkView, NetworkPlayer, NetworkMessageInfo, RPCMode and [RPC].
using System;

namespace UnityEngine
{
    public enum RPCMode
    {
        OthersBuffered,
        Server
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RPC : Attribute
    {
    }

    // A player of the session; equal players are the same player, so it can key a dictionary.
    public struct NetworkPlayer
    {
        internal readonly int m_id;

        // Host API: there is no network here, so the host names its players.
        public NetworkPlayer(int id)
        {
            m_id = id;
        }

        public override string ToString()
        {
            return m_id.ToString();
        }
    }

    public static class Network
    {
        static Network()
        {
            Player.Resetting += () => player = new NetworkPlayer();
        }

        // Host API: settable, as there is no network here to say which player this machine is.
        public static NetworkPlayer player { get; set; }
    }

    public struct NetworkMessageInfo
    {
    }

    public class NetworkView : Component
    {
        public Component observed { get; set; }

        public int group { get; set; }

        // Host API: whether this machine owns the view; with no network the view is ours unless the host says otherwise.
        public bool isMine { get; set; } = true;

        public void SetScope(NetworkPlayer player, bool relevant)
        {
            Recorder.Add("NetworkView.SetScope", player.m_id, relevant);
        }

        public void RPC(string name, RPCMode mode, params object[] args)
        {
            object[] call = new object[args.Length + 2];
            call[0] = name;
            call[1] = mode;
            args.CopyTo(call, 2);
            Recorder.Add("NetworkView.RPC", call);
        }
    }
}
