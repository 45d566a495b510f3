/*
 * Starts the Photon connection with the game version as its version string. Each frame it compares
 * the connected state with the shared static status and raises onStatusChange only when the two
 * differ. status starts as Connecting, so the first Update always raises the event once.
 */
using System;
using UnityEngine;

namespace Martian {
public enum NetStatus {
	NotConnected,
	Connecting,
	Connected
}

/// <summary>Connects to the servers and raises onStatusChange whenever the connection changes.</summary>
public class NetworkStatus : MonoBehaviour {
	public static event Action<NetStatus> onStatusChange;
	public static NetStatus status = NetStatus.Connecting;

	void Start() {
		PhotonNetwork.ConnectUsingSettings(Game.version.ToString());
	}

	void Update() {
		var now = PhotonNetwork.connected ? NetStatus.Connected : NetStatus.NotConnected;
		if (now == status) return;
		status = now;
		onStatusChange?.Invoke(now);
	}
}
}
