using System.Collections.Generic;
using UnityEngine;

namespace Martian {
/// <summary>Keeps the player's actions in order, with the time each was taken.</summary>
public class PlayerActionTracking : MonoBehaviour {
	public enum ActionType {
		ClickedReturnToLobbyFromGarage
	}

	public static PlayerActionTracking s;
	public readonly List<KeyValuePair<ActionType, float>> actions = new List<KeyValuePair<ActionType, float>>();

	void Awake() {
		s = this;
	}

	public void AddAction(ActionType action) {
		actions.Add(new KeyValuePair<ActionType, float>(action, Time.time));
	}
}
}
