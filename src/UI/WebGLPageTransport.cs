using UnityEngine;
#if UNITY_WEBGL && !UNITY_EDITOR
using System.Runtime.InteropServices;
#endif

namespace Martian.UI
{
    /// <summary>
    /// Hands {"method":…,"params":…} envelopes to the page: in a WebGL build through the page's
    /// JavaScript, elsewhere as a line on the console for the host.
    /// </summary>
    public class WebGLPageTransport
    {
        public static WebGLPageTransport s;

#if UNITY_WEBGL && !UNITY_EDITOR
        [DllImport("__Internal")]
        private static extern void SendToPage(string envelope);
#endif

        public void Send(string method, string json)
        {
            string envelope = "{\"method\":" + SimpleJson.Escape(method) + ",\"params\":" + json + "}";
#if UNITY_WEBGL && !UNITY_EDITOR
            SendToPage(envelope);
#else
            Debug.Log(envelope);
#endif
        }
    }
}
