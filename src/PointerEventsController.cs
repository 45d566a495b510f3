using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Martian {

public class PointerEventsController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

	private Selectable btn;

	void Start () {
		btn = GetComponent<Selectable>();
	}

	public void OnPointerEnter(PointerEventData eventData) {
		// With no Selectable on the object, the cursor changes on every hover. Otherwise it
		// changes only while the Selectable is interactable.
		if(btn == null || btn.IsInteractable())
			Game.setCursorHover(true);
	}

	public void OnPointerExit(PointerEventData eventData) {
		// The cursor is reset even if the Selectable stopped being interactable during the hover.
		Game.setCursorHover(false);
	}
}
}
