// Stand-in for the Messenger<T> event script: Broadcast calls the listeners added under that name.
using System;
using System.Collections.Generic;

public static class Messenger<T> {
	static Dictionary<string, Action<T>> listeners = new Dictionary<string, Action<T>>();

	public static void AddListener(string name, Action<T> listener) {
		Action<T> current;
		listeners.TryGetValue(name, out current);
		listeners[name] = current + listener;
	}

	public static void Broadcast(string name, T arg) {
		Action<T> current;
		if (listeners.TryGetValue(name, out current))
			current(arg);
	}
}
