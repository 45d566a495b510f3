using UnityEngine;

namespace Martian.UI
{
    /// <summary>Sets up the page transport that LobbyUIBridge and GarageUIBridge resolve in their Start.</summary>
    public class WebGLPageBridge : MonoBehaviour
    {
        void Awake()
        {
            if (WebGLPageTransport.s == null) WebGLPageTransport.s = new WebGLPageTransport();
        }
    }
}
