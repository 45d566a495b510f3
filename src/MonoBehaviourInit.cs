using UnityEngine;

namespace Martian {
/// <summary>
/// Runs Init once per instance. Subclasses keep Awake, OnEnable and Start for themselves, so Init runs
/// from the first Update, before any input reaches the scene.
/// </summary>
public abstract class MonoBehaviourInit : MonoBehaviour {
	private bool initDone;

	protected abstract void Init();

	void Update() {
		if (initDone) return;
		initDone = true;
		Init();
	}
}
}
