/*
 * Holds two extensions: Commas formats an int with commas between thousands in any locale, and
 * HideChildren deactivates each direct child of a transform.
 */
using System.Globalization;
using UnityEngine;

namespace Martian {
public static class Extensions {
	/// <summary>Thousands separated by commas, e.g. 1234567 gives "1,234,567".</summary>
	public static string Commas(this int value) {
		return value.ToString("#,0", CultureInfo.InvariantCulture);
	}

	public static void HideChildren(this Transform parent) {
		foreach (Transform child in parent)
			child.gameObject.SetActive(false);
	}
}
}
