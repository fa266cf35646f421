// Stand-in for UISysFontLabel, the system-font label widget for NGUI: only its text.
using UnityEngine;

public class UISysFontLabel : MonoBehaviour {
	public string Text;
}
