/*
 * Shows a list of call recordings from the Android host in an NGUI grid and reacts to string
 * callbacks from Android. upListData clears the old rows and sets a flag. A few frames later
 * Update calls upListViewDate, which fetches the activity's current list over JNI. For each record
 * it reads the ContentValues fields by key, stores a column-keyed map in the static listViewData,
 * and builds a row with Add2ListView. Each row's name is its index in listViewData, and the click
 * handlers use that index to find the row's phone number or file path. Playback status and
 * progress callbacks then update the row held in currentPlay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;


public class Main : MonoBehaviour{

	private static int frameNum = 0;

	private int SDKVersion ;

	/// <summary>
	/// Set by upListData and cleared by Update when the delayed rebuild runs.
	/// </summary>
	private bool upListViewDateNow ;

	private UIGrid grid;

	/// <summary>
	/// Makes GridReposition compute cellHeight only on its first call.
	/// </summary>
	private bool isSetted;

	/// <summary>
	/// Set in Awake, so instance returns null until a Main has woken, and returns the most recently
	/// woken one after that.
	/// </summary>
	private static Main _instance = null;

	public static Main instance{
		get{
			return _instance;
		}
	}
	/// <summary>
	/// Holds one Dictionary per row, keyed by colName entries. It is null until the first non-empty
	/// upListData call.
	/// </summary>
	private static ArrayList listViewData;

	public static ArrayList getListViewData(){
		return listViewData;
	}

	private ArrayList currListItemsGO;

	/// <summary>
	/// The code reads these keys by position, for example colName[10] for the phone number and
	/// colName[4] for the file path, so reordering the array changes which value each row shows.
	/// </summary>
	private static string[] colName = { "call_info", // username(phonenum)
		"call_type",		//icon
		"call_time",		//call time
		"record_id",		//record id
		"record_filepath",	//file path
		"call_name", 		//call name
		"txt_des",			//remark your recorder
		"record_time",		//record time
		"latitude",			//latitude
		"longitude",		//longitude
		"call_phonenum"		//phonenum
	};

	/// <summary>
	/// The name the next row gets in Add2ListView. It equals the number of rows added since the
	/// last clearItemsGO.
	/// </summary>
	private int count;

	/// <summary>
	/// True while the operate popup is open. Being static, it is shared by all instances.
	/// </summary>
	private static bool btnIsClick = false;

	private static bool desIsClick = false;

	/// <summary>
	/// The des button whose recording was last started. UpdatePlayStatus and UpPlayProgress change
	/// only this row.
	/// </summary>
	private GameObject currentPlay;

	private float progressCount;

	private void Awake() {
		_instance = this;
	}

	// Use this for initialization
	void  Start () {
		// The grid's cell height follows the Panel's vertical scale, so a y scale of 0.5 gives
		// 60-unit cells.
		BaseHelp.Log("unity onStart");
		GameObject listView = GameObject.Find("ListView");
		grid = listView.GetComponent<UIGrid>();
		panel = listView.GetComponent<UIPanel>();
		// The clip window spans the full screen width and a fixed fraction of its height, for
		// example 1020 pixels on a 1280-pixel-high screen.
		panel.clipRange = new Vector4(0, 0, Screen.width, 0.796875f * Screen.height);

		GameObject pObj = GameObject.Find("Panel");
		grid.cellHeight = pObj.transform.localScale.y * 120.0f;
		grid.repositionNow = true;
		BaseHelp.Log("unity end onStart");
	}

	// Update is called once per frame
	void Update () {

		// A rebuild requested by upListData runs on the sixth frame after the request. Destroy
		// only takes effect at the end of a frame, so by then the cleared rows are gone before new
		// ones are added. frameNum is static, so all instances share this counter.
		if(upListViewDateNow){
			frameNum++;
			if(frameNum > 5){
				upListViewDateNow = false;
				frameNum = 0;
				upListViewDate();
			}
		}

	}

	/// <summary>
	/// The open operate popup. Once Destroy has run, Unity's == null check reports it as null,
	/// which OnButton relies on.
	/// </summary>
	GameObject operate;

	GameObject oldSender;

	GameObject desOperate;

	GameObject oldOperateSender;

	UIPanel panel;

	/// <summary>
	/// Set by upListViewPosition and reapplied by ResetListViewPosition. It is 0 until a position
	/// arrives.
	/// </summary>
	private float posY;

	public void upListViewDate(){

		BaseHelp.Log("unity upListViewDate");
		// Each JNI wrapper is disposed in its own finally, in reverse order of creation, so Java
		// references are released even when parsing a record throws.
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		try {
			AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
			try{
				AndroidJavaObject records = jo.Call<AndroidJavaObject>("getCurrentList");
				try{
					int recordCount = records.Call<int>("size");
					AndroidJavaClass calendar = new AndroidJavaClass("java.util.Calendar");
					try{
						AndroidJavaObject mCalendar = calendar.CallStatic<AndroidJavaObject>("getInstance");
						try{
							// Requires upListData to have created listViewData and currListItemsGO first.
							// long.Parse throws if the record date is missing or not a number.
							for(int i = 0; i < recordCount; i++){
								AndroidJavaObject record = records.Call<AndroidJavaObject>("get", i);
								try{
									Dictionary<string, string> map = new Dictionary<string, string>();
									{	
										IntPtr recordPtr = record.GetRawObject();
										string callTime = getStringFormAndroidObjectIntptr(recordPtr, KEY_RECORDDATETIME);		//call time
										string callName = getStringFormAndroidObjectIntptr(recordPtr, KEY_NAME);		// real name
										string callPhone = getStringFormAndroidObjectIntptr(recordPtr, KEY_PHONENUM);		// callphone number
										string orientation = getStringFormAndroidObjectIntptr(recordPtr, KEY_ORIENT);		//orientation
										mCalendar.Call("setTimeInMillis", long.Parse(callTime));
										//Calendar.YEAR, Calendar.MONTH + 1, Calendar.DAY_OF_MONTH, Calendar.HOUR_OF_DAY, Calendar.MINUTE, Calendar.SECOND
										string datetime = mCalendar.Call<int>("get", 1) + "-" + (mCalendar.Call<int>("get", 2) + 1) + "-" + mCalendar.Call<int>("get", 5)
																								+ " " + mCalendar.Call<int>("get", 11) + ":" + mCalendar.Call<int>("get", 12)
																								+ ":" + mCalendar.Call<int>("get", 13);
										// A record with no name is listed under its phone number.
										if(callName == null)
											map.Add (colName[0], callPhone);
										else
											map.Add (colName[0], callName);
										string callRecID = getStringFormAndroidObjectIntptr(recordPtr, KEY_ID); 			// id
										string callRecPath = getStringFormAndroidObjectIntptr(recordPtr, KEY_FILEPATH); 			// file path
										string relName = getStringFormAndroidObjectIntptr(recordPtr, KEY_NAME);		// real name
										string delTag = getStringFormAndroidObjectIntptr(recordPtr, KEY_DELFLAG);		// Delete flag
										// C# concatenation treats null as empty, so a missing
										// duration still shows as S.
										string recTime = getStringFormAndroidObjectIntptr(recordPtr, KEY_RECORDTIME) + "S";		// rec time
										string callRecLat = getStringFormAndroidObjectIntptr(recordPtr, KEY_RECORDLATITUDE);		// rec latitude
										string callRecLon = getStringFormAndroidObjectIntptr(recordPtr, KEY_RECORDLONGITUDE);		// rec longitude
										map.Add (colName[1], orientation);
										map.Add (colName[2], datetime);
										map.Add (colName[3], callRecID);
										map.Add (colName[4], callRecPath);
										map.Add (colName[5], relName);
										map.Add (colName[6], delTag);
										map.Add (colName[7], recTime);
										map.Add (colName[8], callRecLat);
										map.Add (colName[9], callRecLon);
										map.Add (colName[10], callPhone);
										// The map must be added before its row is built, so that
										// the row name from count and the map's index in
										// listViewData match.
										listViewData.Add(map);
										GameObject listItem = Add2ListView("RecorderItem", map);
										currListItemsGO.Add(listItem);
									}
								}finally{
									if(record != null)
										record.Dispose();
								}
							}
						}finally{
							if(mCalendar != null)
								mCalendar.Dispose();
						}
					}finally{
						if(calendar != null)
							calendar.Dispose();
					}
				}finally{
					if(records != null)
						records.Dispose();
				}
			}finally{
				if (jo != null){
					jo.Dispose();
				}
			}
		}finally{
			if (jc != null){
				jc.Dispose();
			}
		}
		BaseHelp.Log("unity end upListViewDate");
	}

	public void upListData(string data){
		BaseHelp.Log("unity upListData");
		// Only a non-empty string triggers a rebuild. Its content is never read, because the rows
		// come from getCurrentList. If the first call is empty, listViewData stays null and
		// getListViewData returns null.
		if(data != null && !data.Equals(string.Empty)){
			// The lists are cleared now, but the new rows are added only once Update runs the
			// delayed rebuild.
			if(listViewData == null)
				listViewData = new ArrayList();
			else
				listViewData.Clear();
			if(currListItemsGO == null)
				currListItemsGO = new ArrayList();
			else
				clearItemsGO();
			upListViewDateNow = true;
		}else{
			if(listViewData != null)
				listViewData.Clear();
			// An empty string only clears the list, with no rebuild.
			if(currListItemsGO != null){
				clearItemsGO();
				
			}
		}
	}

	/*
	 *	获取android object中int型的数据
	 * */
	private int getIntFormAndroidObject(AndroidJavaObject androidObject, int value){
		ArrayList intPtrList = new ArrayList();	//DeleteLocalRef
		IntPtr objectPtr = androidObject.GetRawObject();
		IntPtr GetIntMethodId = AndroidJNI.GetMethodID(objectPtr, "get", "(I;)I");
		jvalue[] parmsGetInt = new jvalue[1];
		parmsGetInt[0].i = value;
		int result = AndroidJNI.CallIntMethod(objectPtr, GetIntMethodId, parmsGetInt);
		DeleteLocalRef (intPtrList);
		return result;
	}

	/*
	 * 	获取android object中string型的数据
	 * */
	private string getStringFormAndroidObjectIntptr(IntPtr contentValuesPtr, string key){

		ArrayList intPtrList = new ArrayList();	//DeleteLocalRef
		IntPtr valuesClass = AndroidJNI.FindClass("android.content.ContentValues");
		intPtrList.Add (valuesClass);
		IntPtr GetStringMethodId = AndroidJNI.GetMethodID(valuesClass, "getAsString", "(Ljava/lang/String;)Ljava/lang/String;");

		jvalue[] parmsGetString = new jvalue[1];

		IntPtr keyPtr = AndroidJNI.NewStringUTF(key);
		intPtrList.Add(keyPtr);
		parmsGetString[0].l = keyPtr;
		IntPtr valuePtr = AndroidJNI.CallObjectMethod(contentValuesPtr, GetStringMethodId, parmsGetString);
		intPtrList.Add(valuePtr);
		string result = AndroidJNI.GetStringUTFChars(valuePtr);
		DeleteLocalRef (intPtrList);
		return result;
	}

	/// <summary>
	/// Frees each collected local reference. An IntPtr prints as "0" when it is zero, so zero
	/// pointers, such as a null Java result, are never passed to AndroidJNI.DeleteLocalRef.
	/// </summary>
	private void DeleteLocalRef(ArrayList intPtrList){
		int count = intPtrList.Count;
		for(int i = 0; i < count; i++){
			if(!intPtrList[i].ToString().Equals("0")){
				IntPtr intPtr = (IntPtr)intPtrList[i];
				AndroidJNI.DeleteLocalRef(intPtr);
			}
		}
		intPtrList.Clear();
		intPtrList = null;
	}
	
	/// <summary>
	/// Same as DeleteLocalRef, but for global references.
	/// </summary>
	private void DeleteGlobalRef(ArrayList globalRefList){
		int count = globalRefList.Count;
		for(int i = 0; i < count; i++){
			if(!globalRefList[i].ToString().Equals("0")){
				IntPtr intPtr = (IntPtr)globalRefList[i];
				AndroidJNI.DeleteGlobalRef(intPtr);
			}
		}
		globalRefList.Clear();
		globalRefList = null;
	}

	/// <summary>
	/// Called once per added row, so the grid lays out again after each row.
	/// </summary>
	private void GridReposition(){
		if(!isSetted){
			// This looks up the Panel under this object's Anchor, while Start used
			// GameObject.Find("Panel").
			GameObject pObj = transform.FindChild("Anchor/Panel").gameObject;
			grid.cellHeight = pObj.transform.localScale.y * 120.0f;
			isSetted = true;
		}
		grid.Reposition();
	}

	private void clearItemsGO(){
		// Destroy is deferred to the end of the frame, so childCount stays the same during this
		// loop and every index stays valid.
		for(int i = 0; i < grid.transform.childCount; i++){
			Transform child = grid.transform.GetChild(i);
			Destroy(child.gameObject);
			grid.repositionNow = true;
		}
		currListItemsGO.Clear();
		ResetListViewPosition();
		grid.Reposition();
		// Resetting count makes row names start from 0 again, matching the cleared listViewData.
		count = 0;
	}

	/// <summary>
	/// Restores the clip window set in Start and moves the list back to the last posY.
	/// </summary>
	private void ResetListViewPosition(){
		GameObject parent = GameObject.Find("ListView");
		UIDraggablePanel draggPanel = parent.GetComponent<UIDraggablePanel>();
		panel.clipRange = new Vector4(0, 0, Screen.width, 0.796875f * Screen.height);
		parent.transform.localPosition = new Vector3(0, posY, 0);
	}
	
	private GameObject Add2ListView(string ViewName, Dictionary<string, string> map){
		GameObject o = NGUITools.AddChild(GameObject.Find("ListView"), (GameObject)Resources.Load(ViewName));
		// Each row is named after its position, which is also its index in listViewData. Both are
		// appended together, and count is reset to 0 in clearItemsGO. OnButton, OnDes and
		// showOperate parse this name to look up the row, so the two orders must stay in step.
		o.name = count + string.Empty;		//set Item Id
		o.transform.localPosition = new Vector3(0, 0, 10);		//set Item's Position
		o.transform.localScale = new Vector3(1, 1, 1);			//set Item's vision
		UIEventListener.Get (o.transform.FindChild ("Button").gameObject).onClick = OnButton;
		// The handlers get the clicked child, so they read the row index from the child's parent
		// name.
		UIEventListener.Get (o.transform.FindChild ("des").gameObject).onClick = OnDes;
		string orientation;
		map.TryGetValue(colName[1], out orientation);
		// With no orientation, the InOut sprite keeps its prefab default. Any value other than
		// incoming or outgoing hides it.
		if(orientation != null){
			if(orientation.Equals("incoming")){
				UISprite sprite = o.transform.FindChild("InOut").gameObject.GetComponent<UISprite>();
				sprite.spriteName = "lanj";
			}else if(orientation.Equals("outgoing")){
				UISprite sprite = o.transform.FindChild("InOut").gameObject.GetComponent<UISprite>();
				sprite.spriteName = "lvj";
			}else{
				o.transform.FindChild("InOut").gameObject.SetActive(false);
			}
		}

		string phoneNum;
		map.TryGetValue(colName[10], out phoneNum);
		UISysFontLabel phoneLabel = o.transform.FindChild("PhoneNo").gameObject.GetComponent<UISysFontLabel>();
		if(phoneNum != null){
			phoneLabel.Text = phoneNum;
		}else{
			phoneLabel.Text = "Unkwon";
		}

		string callTime;
		string recTime;
		map.TryGetValue(colName[7], out recTime);
		UISysFontLabel time = o.transform.FindChild("Time").gameObject.GetComponent<UISysFontLabel>();
		map.TryGetValue(colName[2], out callTime);
		time.Text = callTime + "  " + recTime;

		string desText;
		map.TryGetValue(colName[6], out desText);
		UISysFontLabel des = o.transform.FindChild("Marks").gameObject.GetComponent<UISysFontLabel>();
		// A remark of "0" is shown as No Marks, the same as an empty or missing one.
		des.Text = desText != null && !desText.Equals(string.Empty) && !desText.Equals("0") ? desText : "No Marks";
		count++;
		// Sends Update so the new row's components refresh right away, before the grid is laid
		// out.
		o.SendMessage("Update");
		GridReposition();
		BaseHelp.Log("o.name = " + o.name);
		return o;
	}

	/// <summary>
	/// Acts as a toggle. A click with no popup open shows it. A click on the same button while it
	/// is open closes it. A click on another row's button closes the popup and opens it on that
	/// row.
	/// </summary>
	private void OnButton(GameObject sender) {
		if(!btnIsClick){
			if(operate == null)
				showOperate(sender);
		}else{
			closeOperate();
			if(oldSender != null && sender.transform != oldSender.transform)
				showOperate(sender);
		}
	}

	private void closeOperate(){
		Destroy(operate);
		btnIsClick = false;
	}

	private void showOperate(GameObject sender){
		operate = (GameObject)Instantiate(Resources.Load("operate"));
		UIAnchor anchor = operate.AddComponent<UIAnchor>();
		operate.transform.parent = sender.transform.parent;
		operate.transform.localScale = new Vector3(1, 1, 1);
		// The popup is anchored to the top right of the clicked button's sprite and placed as a
		// sibling of the button inside the row.
		anchor.widgetContainer = sender.GetComponentInChildren<UISprite>();
		anchor.relativeOffset = new Vector2(1.1f, -0.2f);
		anchor.depthOffset = -0.3f;
		anchor.side = UIAnchor.Side.TopRight;
		UISysFontLabel label = operate.transform.FindChild("phoneNum/Label").GetComponent<UISysFontLabel>();
		// The sender is the row's Button child, so its parent's name is the row's index in
		// listViewData.
		int index = int.Parse(sender.transform.parent.name);
		string phoneNum;
		((Dictionary<string, string>)listViewData[index]).TryGetValue(colName[10], out phoneNum);
		if(phoneNum != null)
			label.Text = phoneNum;
		else
			label.Text = "unknow";
		operate.SendMessage("Update");
		oldSender = sender;
		btnIsClick = true;
		BaseHelp.Log("operate x,y = " + operate.transform.parent.localPosition.x + "  " + operate.transform.parent.localPosition.y);
	}

	/// <summary>
	/// Asks Android to play the row's file and remembers the button, unless desIsClick is set, in
	/// which case currentPlay is cleared. Rows with an empty or missing path do nothing.
	/// </summary>
	private void OnDes(GameObject sender){
		int index = int.Parse(sender.transform.parent.name);
		string callRecPath;
		Dictionary<string, string> map = (Dictionary<string, string>)listViewData[index];
		map.TryGetValue(colName[4], out callRecPath);
		if(callRecPath != null && !callRecPath.Equals(string.Empty)){
			BaseHelp.CallAndroidMethod("playRecord", callRecPath);
			if(desIsClick)
				currentPlay = null;
			else
				currentPlay = sender;
		}
	}

	private void closeDesOperate(){
		Destroy(desOperate);
		desIsClick = false;
	}

	/// <summary>
	/// Builds the DesOperate popup centred on the sender's sprite and records the sender.
	/// </summary>
	private void showDesOperate(GameObject sender){
		desOperate = (GameObject)Instantiate(Resources.Load("DesOperate"));
		UIAnchor anchor = desOperate.AddComponent<UIAnchor>();
		desOperate.transform.parent = sender.transform.parent;
		desOperate.transform.localScale = new Vector3(1, 1, 1);
		anchor.widgetContainer = sender.GetComponentInChildren<UISprite>();
		anchor.depthOffset = -1f;
		anchor.side = UIAnchor.Side.Center;
		anchor.relativeOffset = new Vector2(-0.1f, 0.1f);
		UISysFontLabel label = desOperate.GetComponentInChildren<UISysFontLabel>();
		desOperate.SendMessage("Update");
		oldOperateSender = sender;
		desIsClick = true;
	}

	/// <summary>
	/// Forwards the recording time to listeners of upTime, but only while Recorder2 exists and is
	/// active.
	/// </summary>
	void UpLocalTime(string time){
		GameObject recorder = GameObject.Find("Recorder2");
		if(recorder != null && recorder.active){
			Messenger<string>.Broadcast("upTime", time);
		}
	}
	/// <summary>
	/// Same as UpLocalTime, but for volume, on the upVol message.
	/// </summary>
	void UpLocalVol(string vol){
		GameObject recorder = GameObject.Find("Recorder2");
		if(recorder != null && recorder.active){
			Messenger<string>.Broadcast("upVol", vol);
		}
	}

	/// <summary>
	/// A null or empty error shows nothing. The dialog gets a fixed name so that OnDeleteErrorOk
	/// can find it again.
	/// </summary>
	void DeleteError(string error){
		if(error != null && !error.Equals(string.Empty)){
			GameObject obj = (GameObject)Instantiate(Resources.Load("DeleteErrorDialog"));
			GameObject ok = obj.transform.Find("content/ok").gameObject;
			UIEventListener.Get(ok).onClick = OnDeleteErrorOk;
			obj.name = "deleteErrorDialog";
			obj.transform.parent = GameObject.Find("Panel").transform;
			obj.transform.localScale = new Vector3(1, 1, 1);
			obj.transform.localPosition = new Vector3(0, 0, -600);
			obj.SendMessage("Update");
		}
	}

	void OnDeleteErrorOk(GameObject sender){
		Destroy(GameObject.Find("deleteErrorDialog"));
	}

	/// <summary>
	/// Status "0" sets the dh2 sprite and clears desIsClick. Any other status sets dh1.
	/// </summary>
	void UpdatePlayStatus(string status){
		if(currentPlay != null && currentPlay.active){
			UISprite sprite = currentPlay.transform.FindChild("desBackground").GetComponent<UISprite>();
			if(status.Equals("0")){
				desIsClick = false;
				sprite.spriteName = "dh2";
			}else{
				sprite.spriteName = "dh1";
			}
		}
	}

	void UpPlayProgress(string progress){
		// The string is parsed before the row check, so text that is not a number throws even when
		// nothing is playing.
		float value = float.Parse(progress);
		if(currentPlay != null && currentPlay.active){
			// The progress bar is a sibling of the des button inside the same row, and it gets the
			// parsed value unchanged.
			UISlider slider = currentPlay.transform.parent.FindChild("Progress Bar").GetComponent<UISlider>();
			slider.sliderValue = value;
		}
	}

	/// <summary>
	/// Column names in the Android ContentValues records, passed to
	/// getStringFormAndroidObjectIntptr in upListViewDate.
	/// </summary>
	private bool UnityDebug = true;
	private string KEY_ID = "_id";
	private string KEY_PHONENUM = "phone_number";
	private string KEY_NAME = "call_name";
	private string KEY_ORIENT = "orientation";
	private string KEY_FILEPATH = "file_path";
	private string KEY_DELFLAG = "del_flag";
	private string KEY_RECORDTIME = "record_time";
	private string KEY_RECORDDATETIME = "record_datetime";
	private string KEY_RECORDLATITUDE = "latitude";
	private string KEY_RECORDLONGITUDE = "longitude";

	/// <summary>
	/// Same flow as DeleteError, with its own dialog name and dismiss handler.
	/// </summary>
	void MMSError(string error){
		if(error != null && !error.Equals(string.Empty)){
			GameObject obj = (GameObject)Instantiate(Resources.Load("MMSErrorDialog"));
			GameObject ok = obj.transform.Find("content/ok").gameObject;
			UIEventListener.Get(ok).onClick = OnMMSErrorOk;
			obj.name = "MMSErrorDialog";
			obj.transform.parent = GameObject.Find("Panel").transform;
			obj.transform.localScale = new Vector3(1, 1, 1);
			obj.transform.localPosition = new Vector3(0, 0, -600);
			obj.SendMessage("Update");
		}
	}
	
	void OnMMSErrorOk(GameObject sender){
		Destroy(GameObject.Find("MMSErrorDialog"));
	}

	private void upListViewPosition(string pos){
		BaseHelp.Log("isPlaying = " + Application.isPlaying);
		GameObject listView = GameObject.Find("ListView");
		
		// The offset arrives as text and is negated. Zero falls back to a screen fraction, so on a
		// 1280-pixel-high screen posY becomes -100.
		posY = -float.Parse(pos);
		if(posY == 0)
			posY = -0.078125f * Screen.height;
		listView.transform.localPosition = new Vector3(0, posY, 0);
		listView.transform.SendMessage("Update");

		//ad show
		// The ad's vertical argument is 132 on a 1280-pixel-high screen.
		BaseHelp.CallAndroidMethod("showADS", 0f, 0.103125f * Screen.height);
	}
}
