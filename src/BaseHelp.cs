using UnityEngine;

public class BaseHelp {

	public static void Log(string msg){
		Debug.Log(msg);
	}

	// Calls a method of the app's Android activity, the way Main.upListViewDate reaches it.
	public static void CallAndroidMethod(string method, params object[] args){
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		try{
			AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
			try{
				jo.Call(method, args);
			}finally{
				if(jo != null)
					jo.Dispose();
			}
		}finally{
			if(jc != null)
				jc.Dispose();
		}
	}
}
