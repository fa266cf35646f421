// Stand-in for the Android side of the app (the phone and the app's activity, not rebuilt): the
// recordings come from a CSV file whose path the host sets; the player and the ad banner only print.
using System;
using System.Collections.Generic;
using System.IO;

namespace com.unity3d.player {

	public class UnityPlayer {
		public static UnityPlayerActivity currentActivity = new UnityPlayerActivity();
	}

	public class UnityPlayerActivity {
		// A header row of keys, then a row a recording; an empty cell is a missing value.
		public string records = "stubs/records.csv";

		public java.util.ArrayList getCurrentList() {
			java.util.ArrayList list = new java.util.ArrayList();
			string[] rows = File.ReadAllLines(records);
			string[] keys = rows[0].Split(',');
			for (int r = 1; r < rows.Length; r++) {
				string[] cells = rows[r].Split(',');
				android.content.ContentValues values = new android.content.ContentValues();
				for (int k = 0; k < keys.Length; k++)
					if (cells[k] != "")
						values[keys[k]] = cells[k];
				list.Add(values);
			}
			return list;
		}

		public void playRecord(string path) { Console.WriteLine("playRecord " + path); }

		public void showADS(float x, float y) { Console.WriteLine("showADS " + x + " " + y); }
	}
}

namespace android.content {

	public class ContentValues : Dictionary<string, string> {
		public string getAsString(string key) {
			string value;
			TryGetValue(key, out value);
			return value;
		}
	}
}

namespace java.util {

	public class ArrayList : List<object> {
		public int size() { return Count; }

		public object get(int index) { return this[index]; }
	}

	public class Calendar {
		DateTime time = DateTime.Now;

		public static Calendar getInstance() { return new Calendar(); }

		public void setTimeInMillis(long millis) { time = DateTimeOffset.FromUnixTimeMilliseconds(millis).LocalDateTime; }

		// YEAR, MONTH (from 0), DAY_OF_MONTH, HOUR_OF_DAY, MINUTE and SECOND, in the local time zone.
		public int get(int field) {
			switch (field) {
				case 1: return time.Year;
				case 2: return time.Month - 1;
				case 5: return time.Day;
				case 11: return time.Hour;
				case 12: return time.Minute;
				case 13: return time.Second;
			}
			throw new ArgumentOutOfRangeException("field");
		}
	}
}
