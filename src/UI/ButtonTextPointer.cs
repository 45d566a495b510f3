using UnityEngine;
using UnityEngine.UI;

namespace Martian.UI
{
    /// <summary>Colours the button's text: disabledClr while the button is not interactable.</summary>
    public class ButtonTextPointer : MonoBehaviour
    {
        public Color normalClr = Color.white;
        public Color disabledClr = Color.grey;

        void Update()
        {
            var text = GetComponentInChildren<Text>();
            if (text != null) text.color = GetComponent<Button>().interactable ? normalClr : disabledClr;
        }
    }
}
