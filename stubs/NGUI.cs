// Stand-in for NGUI, the Unity UI plug-in: the widgets and calls that Main uses, doing their plain work.
using UnityEngine;

public class UIGrid : MonoBehaviour {
	public float cellHeight;
	public bool repositionNow;

	void Update() {
		if (repositionNow) {
			repositionNow = false;
			Reposition();
		}
	}

	// The children top-down, one cellHeight apart.
	public void Reposition() {
		// Lays out only one column, in child order; NGUI's UIGrid also has arrangement and
		// per-line settings.
		for (int i = 0; i < transform.childCount; i++) {
			Transform t = transform.GetChild(i);
			t.localPosition = new Vector3(0, -i * cellHeight, t.localPosition.z);
		}
	}
}

public class UIPanel : MonoBehaviour {
	/// <summary>
	/// The clip range is only stored and nothing clips, unlike NGUI's UIPanel.
	/// </summary>
	public Vector4 clipRange;
}

public class UIDraggablePanel : MonoBehaviour {
}

public class UISprite : MonoBehaviour {
	public string spriteName;
}

public class UISlider : MonoBehaviour {
	float value;

	public float sliderValue { get { return value; } set { this.value = value < 0 ? 0 : value > 1 ? 1 : value; } }
}

public class UIAnchor : MonoBehaviour {
	public enum Side { TopRight, Center }

	public UISprite widgetContainer;
	public Vector2 relativeOffset;
	public float depthOffset;
	public Side side;
}

public class UIEventListener : MonoBehaviour {
	public delegate void VoidDelegate(GameObject go);

	public VoidDelegate onClick;

	void OnClick() {
		if (onClick != null)
			onClick(gameObject);
	}

	public static UIEventListener Get(GameObject go) {
		UIEventListener listener = go.GetComponent<UIEventListener>();
		return listener != null ? listener : go.AddComponent<UIEventListener>();
	}
}

public static class NGUITools {
	public static GameObject AddChild(GameObject parent, GameObject prefab) {
		GameObject go = (GameObject)GameObject.Instantiate(prefab);
		go.transform.parent = parent.transform;
		go.transform.localPosition = new Vector3(0, 0, 0);
		go.transform.localScale = new Vector3(1, 1, 1);
		return go;
	}
}
