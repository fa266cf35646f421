// The start: plays Unity's part (the scene, the frames, NGUI's clicks) and the phone's (its messages) for Main.
using System;
using com.unity3d.player;
using UnityEngine;

/// <summary>
/// Rebuilding drops the previous scene at once, so GameObject.Find and RunFrame see only the new
/// objects.
/// </summary>
public static class Scene {
	static GameObject root, recorder;

	// The scene that Main looks up, then its first frame (Awake, Start).
	public static GameObject Build(string records) {
		if (root != null) {
			UnityEngine.Object.DestroyImmediate(root);
			UnityEngine.Object.DestroyImmediate(recorder);
		}
		Screen.width = 720;
		Screen.height = 1280;
		// The activity's getCurrentList reads its recordings from this CSV path.
		UnityPlayer.currentActivity.records = records;
		root = new GameObject("Main");
		GameObject anchor = Child(root, "Anchor");
		GameObject panel = Child(anchor, "Panel");
		panel.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
		GameObject listView = Child(panel, "ListView");
		listView.AddComponent<UIGrid>();
		listView.AddComponent<UIPanel>();
		listView.AddComponent<UIDraggablePanel>();
		// The recorder is a root outside Main's tree, so "hide Recorder2" deactivates it without
		// hiding Main.
		recorder = new GameObject("Recorder2");
		root.AddComponent<Main>();
		// AddComponent has already run Awake, so this frame runs Start and the first Update.
		MonoBehaviour.RunFrame();
		return root;
	}

	static GameObject Child(GameObject parent, string name) {
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		return child;
	}

	// One command, then its frames.
	public static void Run(string line) {
		// Splits off the command word. "upListData refresh" sends upListData with "refresh", a
		// bare "upListData" sends null, and "frame 5" runs five frames instead of one.
		string[] word = line.Split(' ', 2);
		string arg = word.Length > 1 ? word[1] : null;
		int frames = 1;
		if (word[0] == "tap") {
			// "tap ListView/0/Button" finds ListView, then its descendant 0/Button, and sends
			// OnClick there as a click would.
			string[] path = arg.Split('/', 2);
			Transform t = GameObject.Find(path[0]).transform;
			(path.Length > 1 ? t.Find(path[1]) : t).gameObject.SendMessage("OnClick");
		} else if (word[0] == "frame") {
			frames = int.Parse(arg);
		} else if (line == "hide Recorder2" || line == "show Recorder2") {
			recorder.SetActive(word[0] == "show");
		} else if (word[0] == "print") {
			Print(root.transform, "");
			Print(recorder.transform, "");
		} else {
			root.SendMessage(word[0], arg);
		}
		for (int i = 0; i < frames; i++)
			MonoBehaviour.RunFrame();
	}

	static void Print(Transform t, string indent) {
		GameObject g = t.gameObject;
		UISprite sprite = g.GetComponent<UISprite>();
		UISysFontLabel label = g.GetComponent<UISysFontLabel>();
		UISlider slider = g.GetComponent<UISlider>();
		// Prints one line per object: its name, a hidden flag, its local position, then any
		// sprite, text or slider value. Children follow, one tab deeper.
		Console.WriteLine(indent + t.name + (g.active ? "" : " hidden") + " " + t.localPosition
			+ (sprite != null ? " sprite " + sprite.spriteName : "")
			+ (label != null ? " text " + label.Text : "")
			+ (slider != null ? " value " + slider.sliderValue : ""));
		for (int i = 0; i < t.childCount; i++)
			Print(t.GetChild(i), indent + "\t");
	}

	public static void Main(string[] args) {
		Messenger<string>.AddListener("upTime", time => Console.WriteLine("upTime " + time));
		Messenger<string>.AddListener("upVol", vol => Console.WriteLine("upVol " + vol));
		Build(args.Length > 0 ? args[0] : "stubs/records.csv");
		string line;
		while ((line = Console.ReadLine()) != null) {
			// Unity logs what a script throws and goes on.
			try {
				Run(line);
			} catch (Exception e) {
				// Reflection wraps what a script throws, so the innermost exception's message is
				// printed.
				Console.WriteLine(e.GetBaseException().Message);
			}
		}
	}
}
