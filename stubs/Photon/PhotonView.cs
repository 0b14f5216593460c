// Stand-in for Photon PUN (classic)'s PhotonView, [PunRPC], PhotonStream, PhotonMessageInfo and
// Photon.MonoBehaviour (the match server is not rebuilt): RPCs by name to the [PunRPC] methods of
// the view's object, and the observed components' state sent through OnPhotonSerializeView.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Photon
{
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
		public PhotonView photonView => GetComponent<PhotonView>();
	}
}

[System.AttributeUsage(System.AttributeTargets.Method)]
public class PunRPC : System.Attribute { }

// All: run here now and on the others; Others: only the others; AllViaServer: everyone, this client
// too, in the order the server relays them.
public enum PhotonTargets { All, Others, AllViaServer }

// Off: nothing sent; UnreliableOnChange: sent when the written values differ from the last sent.
public enum ViewSynchronization { Off, UnreliableOnChange }

public struct PhotonMessageInfo { }

public class PhotonStream
{
	readonly List<object> m_data;
	int m_read;

	internal PhotonStream(bool write, object[] data)
	{
		isWriting = write;
		m_data = data == null ? new List<object>() : data.ToList();
	}

	public bool isWriting { get; }

	public void SendNext(object obj)
	{
		if (!isWriting) { Debug.LogError("SendNext() on a stream that is reading"); return; }
		m_data.Add(obj);
	}

	public object ReceiveNext()
	{
		if (isWriting) { Debug.LogError("ReceiveNext() on a stream that is writing"); return null; }
		if (m_read >= m_data.Count) { Debug.LogError("ReceiveNext() past the end of the stream"); return null; }
		return m_data[m_read++];
	}

	internal object[] ToArray() => m_data.ToArray();
}

public class PhotonView : UnityEngine.MonoBehaviour
{
	object[] m_lastSent;

	public int viewID { get; set; }
	public int ownerId { get; set; }
	public ViewSynchronization synchronization { get; set; }
	public List<Component> ObservedComponents { get; set; } = new List<Component>();
	public bool isMine => ownerId == PhotonNetwork.player.ID;

	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		if (!PhotonNetwork.inRoom)
		{
			Debug.LogWarning("RPC \"" + methodName + "\" not sent: RPCs can only be sent in rooms");
			return;
		}
		if (target == PhotonTargets.All) ExecuteRpc(methodName, parameters);
		PhotonServer.SendRpc(PhotonNetwork.player, viewID, methodName, parameters, toSender: target == PhotonTargets.AllViaServer);
	}

	// Calls the first [PunRPC] method of that name whose parameters fit, on every script of the object
	// (trailing parameters may be optional or a PhotonMessageInfo).
	internal void ExecuteRpc(string methodName, object[] args)
	{
		args = args ?? new object[0];
		bool found = false;
		foreach (var mb in GetComponents<UnityEngine.MonoBehaviour>())
		{
			MethodInfo method = null;
			for (System.Type t = mb.GetType(); t != null && method == null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
				method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == methodName && m.IsDefined(typeof(PunRPC), true) && Fits(m.GetParameters(), args.Length));
			if (method == null) continue;
			found = true;
			var ps = method.GetParameters();
			object[] call = ps.Select((p, i) => i < args.Length ? args[i]
				: p.ParameterType == typeof(PhotonMessageInfo) ? new PhotonMessageInfo() : p.DefaultValue).ToArray();
			try { method.Invoke(mb, call); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}
		if (!found) Debug.LogError("PhotonView " + viewID + " has no method \"" + methodName + "\" marked [PunRPC] for " + args.Length + " parameters");
	}

	static bool Fits(ParameterInfo[] ps, int argc) =>
		argc <= ps.Length && ps.Skip(argc).All(p => p.IsOptional || p.ParameterType == typeof(PhotonMessageInfo));

	// The owner writes its observed components' state and sends it when there is something to send.
	internal void Serialize()
	{
		if (synchronization == ViewSynchronization.Off || ObservedComponents == null || ObservedComponents.Count == 0) return;
		var stream = new PhotonStream(true, null);
		var info = new PhotonMessageInfo();
		foreach (var c in ObservedComponents) if (c != null) Player.SendTo(c, "OnPhotonSerializeView", stream, info);
		object[] data = stream.ToArray();
		if (data.Length == 0 || (m_lastSent != null && data.SequenceEqual(m_lastSent))) return;
		m_lastSent = data;
		PhotonServer.SendViewData(PhotonNetwork.player, viewID, data);
	}

	// Another client's state for this view is read by the observed components.
	internal void Deserialize(object[] data)
	{
		var stream = new PhotonStream(false, data);
		var info = new PhotonMessageInfo();
		foreach (var c in ObservedComponents) if (c != null) Player.SendTo(c, "OnPhotonSerializeView", stream, info);
	}
}
