// Stand-in for PUN's PhotonView: RPCs to targets that include the local player run here at once, on the [PunRPC]
// method of that name on this object's behaviours; no other client exists to receive the rest.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

public class PhotonView : Photon.MonoBehaviour
{
    public int viewID { get; set; }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (PhotonNetwork.room == null)
        {
            Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all.");
            return;
        }
        if (target == PhotonTargets.Others || target == PhotonTargets.OthersBuffered) return;
        if (target == PhotonTargets.MasterClient && !PhotonNetwork.isMasterClient) return;
        // ViaServer and Buffered targets also just run at once here. PUN runs ViaServer calls only
        // when the server echoes them back, and keeps Buffered ones for players who join later.
        ExecuteRpc(methodName, parameters ?? new object[] { null });
    }

    void ExecuteRpc(string methodName, object[] args)
    {
        var info = new PhotonMessageInfo(PhotonNetwork.player, Time.realtimeSinceStartup, this);
        bool found = false;
        foreach (UnityEngine.MonoBehaviour behaviour in GetComponents<UnityEngine.MonoBehaviour>())
        {
            MethodInfo method = FindRpc(behaviour.GetType(), methodName, args, out bool withInfo);
            if (method == null) continue;
            found = true;
            object[] callArgs = withInfo ? args.Concat(new object[] { info }).ToArray() : args;
            object result;
            try { result = method.Invoke(behaviour, callArgs); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
            if (result is IEnumerator routine) behaviour.StartCoroutine(routine);
        }
        if (!found)
            Debug.LogError("PhotonView with ID " + viewID + " has no method \"" + methodName + "\" marked with the [PunRPC] property! Args: " +
                string.Join(", ", args.Select(a => a == null ? "null" : a.GetType().Name)));
    }

    static MethodInfo FindRpc(Type type, string name, object[] args, out bool withInfo)
    {
        withInfo = false;
        for (Type t = type; t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
            foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (m.Name != name || !m.IsDefined(typeof(PunRPC), true)) continue;
                ParameterInfo[] ps = m.GetParameters();
                bool info = ps.Length == args.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo);
                if (ps.Length != args.Length && !info) continue;
                bool match = true;
                for (int i = 0; i < args.Length && match; i++)
                    match = args[i] == null ? !ps[i].ParameterType.IsValueType : ps[i].ParameterType.IsInstanceOfType(args[i]);
                if (!match) continue;
                withInfo = info;
                return m;
            }
        return null;
    }
}
