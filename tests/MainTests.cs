/*
 * Drives Main the way the host does, through Scene.Build and Scene.Run commands, and checks the
 * scene tree, Main's static list data and the captured console. Each test's constructor rebuilds
 * the scene from the recordings CSV beside the stubs before redirecting the console. Refresh sends
 * upListData and runs five more frames, after which the list holds one row per recording. Rows are
 * ListView children named by index, and the helpers reach a row's parts by their path below it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

// Main through the example's scene and host calls; Main's state is static, so these run in sequence.
public class MainTests {
	StringWriter output = new StringWriter();
	GameObject main;

	public MainTests() {
		main = Scene.Build(Records());
		// The console is redirected only after Build, so what the first frame prints never reaches
		// output.
		Console.SetOut(output);
	}

	/// <summary>
	/// CallerFilePath gives this source file's path, so the CSV is found whatever the working
	/// directory.
	/// </summary>
	static string Records([CallerFilePath] string file = "") {
		return Path.Combine(Path.GetDirectoryName(file), "..", "stubs", "records.csv");
	}

	static Transform ListView() { return GameObject.Find("ListView").transform; }

	static Transform Row(int i, string child) { return ListView().GetChild(i).Find(child); }

	static string Text(int i, string child) { return Row(i, child).GetComponent<UISysFontLabel>().Text; }

	static void Refresh() {
		Scene.Run("upListData refresh");
		Scene.Run("frame 5");
	}

	/// <summary>
	/// Builds the expected time text from local fields without padding, then two spaces and the
	/// length; 9:05:03 reads "9:5:3".
	/// </summary>
	static string Local(long millis, string length) {
		DateTime d = DateTimeOffset.FromUnixTimeMilliseconds(millis).LocalDateTime;
		return d.Year + "-" + d.Month + "-" + d.Day + " " + d.Hour + ":" + d.Minute + ":" + d.Second + "  " + length;
	}

	[Fact]
	public void StartFitsTheListToTheScreen() {
		Assert.Equal(new Vector4(0, 0, 720, 1020), ListView().GetComponent<UIPanel>().clipRange);
		Assert.Equal(60, ListView().GetComponent<UIGrid>().cellHeight);
		Assert.Same(main.GetComponent<Main>(), Main.instance);
	}

	[Fact]
	public void RefreshBuildsARowPerRecordingOnTheSixthFrame() {
		// With the command's own frame, four more make five frames and still no rows; the sixth
		// builds all three.
		Scene.Run("upListData refresh");
		Scene.Run("frame 4");
		Assert.Equal(0, ListView().childCount);
		Scene.Run("frame 1");
		Assert.Equal(3, ListView().childCount);
		for (int i = 0; i < 3; i++) {
			Assert.Equal(i.ToString(), ListView().GetChild(i).name);
			// cellHeight is 60, so row i sits at -60 times i.
			Assert.Equal(-60 * i, ListView().GetChild(i).localPosition.y);
		}
		Assert.Equal("lanj", Row(0, "InOut").GetComponent<UISprite>().spriteName);
		Assert.Equal("lvj", Row(1, "InOut").GetComponent<UISprite>().spriteName);
		Assert.False(Row(2, "InOut").gameObject.active);
		Assert.Equal(new[] { "5550101", "5550102", "Unkwon" }, new[] { Text(0, "PhoneNo"), Text(1, "PhoneNo"), Text(2, "PhoneNo") });
		Assert.Equal(Local(1765600000000, "35S"), Text(0, "Time"));
		Assert.Equal(new[] { "call back", "No Marks", "No Marks" }, new[] { Text(0, "Marks"), Text(1, "Marks"), Text(2, "Marks") });
		// Each record is a ContentValues, which is a dictionary, so its raw keys are read
		// directly.
		ArrayList data = Main.getListViewData();
		Assert.Equal("Alice", ((Dictionary<string, string>)data[0])["call_info"]);
		Assert.Equal("5550102", ((Dictionary<string, string>)data[1])["call_info"]);
		Assert.Equal("/sdcard/records/2.amr", ((Dictionary<string, string>)data[1])["record_filepath"]);

		GameObject first = ListView().GetChild(0).gameObject;
		Scene.Run("upListViewPosition 120");
		// The list is moved away so the check after the refresh shows it restored to -120 from
		// upListViewPosition 120.
		ListView().localPosition = new Vector3(0, -400, 0);
		Refresh();
		// The old row was destroyed, and a destroyed object compares equal to null.
		Assert.True(first == null);
		Assert.Equal(3, ListView().childCount);
		Assert.Equal(3, Main.getListViewData().Count);
		Assert.Equal(-120, ListView().localPosition.y);
	}

	[Fact]
	public void EmptyRefreshClearsTheList() {
		Refresh();
		Scene.Run("upListData");
		Assert.Equal(0, ListView().childCount);
		Assert.Empty(Main.getListViewData());
	}

	[Fact]
	public void RowButtonOpensMovesAndClosesTheMenu() {
		Refresh();
		Scene.Run("tap ListView/0/Button");
		Assert.Equal("5550101", Row(0, "operate(Clone)/phoneNum/Label").GetComponent<UISysFontLabel>().Text);
		Scene.Run("tap ListView/0/Button");
		Assert.Null(Row(0, "operate(Clone)"));
		Scene.Run("tap ListView/0/Button");
		Assert.NotNull(Row(0, "operate(Clone)"));
		// Opening row 2's menu closes the one on row 0.
		Scene.Run("tap ListView/2/Button");
		Assert.Null(Row(0, "operate(Clone)"));
		Assert.Equal("unknow", Row(2, "operate(Clone)/phoneNum/Label").GetComponent<UISysFontLabel>().Text);
		Scene.Run("tap ListView/2/Button");
		Assert.Null(Row(2, "operate(Clone)"));
	}

	[Fact]
	public void DesPlaysTheRowsRecording() {
		Refresh();
		Scene.Run("tap ListView/2/des");
		Assert.DoesNotContain("playRecord", output.ToString());
		Scene.Run("tap ListView/1/des");
		Assert.Contains("playRecord /sdcard/records/2.amr\n", output.ToString());
	}

	[Fact]
	public void PlayStatusShowsOnThePlayingRow() {
		Refresh();
		Scene.Run("tap ListView/1/des");
		Scene.Run("UpdatePlayStatus 1");
		Assert.Equal("dh1", Row(1, "des/desBackground").GetComponent<UISprite>().spriteName);
		Scene.Run("UpdatePlayStatus 0");
		Assert.Equal("dh2", Row(1, "des/desBackground").GetComponent<UISprite>().spriteName);
		Assert.Null(Row(0, "des/desBackground").GetComponent<UISprite>().spriteName);
	}

	[Fact]
	public void PlayProgressMovesThePlayingRowsBar() {
		Refresh();
		Scene.Run("UpPlayProgress 0.4");
		// No row is playing yet, so the progress moves no bar.
		Assert.Equal(0, Row(1, "Progress Bar").GetComponent<UISlider>().sliderValue);
		Scene.Run("tap ListView/1/des");
		Scene.Run("UpPlayProgress 0.4");
		Assert.Equal(0.4f, Row(1, "Progress Bar").GetComponent<UISlider>().sliderValue);
		Assert.Equal(0, Row(0, "Progress Bar").GetComponent<UISlider>().sliderValue);
	}

	[Fact]
	public void RecorderFeedReachesOnlyAnActiveRecorder() {
		List<string> heard = new List<string>();
		Messenger<string>.AddListener("upTime", time => heard.Add("time " + time));
		Messenger<string>.AddListener("upVol", vol => heard.Add("vol " + vol));
		Scene.Run("UpLocalTime 00:12");
		Scene.Run("UpLocalVol 7");
		// Hiding the recorder stops the next feed from reaching the listeners.
		Scene.Run("hide Recorder2");
		Scene.Run("UpLocalTime 00:13");
		Scene.Run("UpLocalVol 8");
		Assert.Equal(new[] { "time 00:12", "vol 7" }, heard);
	}

	[Theory]
	[InlineData("DeleteError", "deleteErrorDialog")]
	[InlineData("MMSError", "MMSErrorDialog")]
	public void ErrorOpensADialogThatOkCloses(string message, string dialog) {
		// A trailing space makes Run pass an empty string rather than null, and no dialog opens
		// for it.
		Scene.Run(message + " ");
		Assert.Null(GameObject.Find(dialog));
		Scene.Run(message + " failed");
		Transform shown = GameObject.Find(dialog).transform;
		Assert.Equal("Panel", shown.parent.name);
		Assert.Equal(-600, shown.localPosition.z);
		Scene.Run("tap Panel/" + dialog + "/content/ok");
		Assert.Null(GameObject.Find(dialog));
	}

	[Fact]
	public void ListPositionMovesTheListAndShowsTheAd() {
		Scene.Run("upListViewPosition 120");
		Assert.Equal(-120, ListView().localPosition.y);
		Scene.Run("upListViewPosition 0");
		Assert.Equal(-100, ListView().localPosition.y);
		// Splitting on the line and subtracting one counts its occurrences: one ad for each
		// upListViewPosition.
		Assert.Equal(2, output.ToString().Split("showADS 0 132\n").Length - 1);
	}
}
