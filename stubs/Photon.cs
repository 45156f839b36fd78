// Stand-in for Photon PUN, the game's networking: views, RPCs and the network clock. Several
// players live in one process; a view's copies on every player share its ViewID.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Photon.Pun
{
    /// <summary>Who an RPC reaches.</summary>
    public enum RpcTarget { All, Others }

    /// <summary>Marks a method that RPCs may call.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    /// <summary>The network's state as this player sees it.</summary>
    public static class PhotonNetwork
    {
        /// <summary>The shared clock; here the engine's.</summary>
        public static double Time => UnityEngine.Time.realtimeSinceStartupAsDouble;
        public static bool IsMasterClient { get; set; } = true;
    }

    /// <summary>
    /// A networked object. It is live once its object has had Awake; an RPC runs the [PunRPC]
    /// method of that name on the components of every live view with the same ViewID.
    /// </summary>
    public class PhotonView : MonoBehaviour
    {
        private static readonly List<PhotonView> live = new List<PhotonView>();

        /// <summary>0 means not networked.</summary>
        public int ViewID { get; set; }

        private void Awake() => live.Add(this);

        private void OnDestroy() => live.Remove(this);

        /// <summary>Forgets every view (the host's new game).</summary>
        internal static void ForgetAll() => live.Clear();

        /// <summary>All: the sender's own view too; Others: every other copy.</summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            if (ViewID == 0)
            {
                Console.Out.WriteLine($"[Error: Photon] RPC \"{methodName}\" on a view with no ViewID.");
                return;
            }
            foreach (var view in live.ToList())
            {
                if (!view || view.ViewID != ViewID || (target == RpcTarget.Others && view == this)) continue;
                bool found = false;
                foreach (var mb in view.GetComponentsInChildren<MonoBehaviour>(true).Where(m => m.gameObject == view.gameObject))
                {
                    var method = mb.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (method == null || !method.IsDefined(typeof(PunRPC), true)) continue;
                    method.Invoke(mb, parameters);
                    found = true;
                }
                if (!found)
                    Console.Out.WriteLine($"[Error: Photon] PhotonView {ViewID} has no method \"{methodName}\" marked with [PunRPC].");
            }
        }
    }
}
