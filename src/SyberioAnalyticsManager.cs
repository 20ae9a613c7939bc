using System;
using System.Collections.Generic;
using System.Text;
using JsonFx.Json;
using Syberio.Cms;
using P31RestKit;
using UnityEngine;

public class SyberioAnalyticsManager : SyberioExplicitSingletonComponent<SyberioAnalyticsManager>, SyberioDebugMenu.Section
{
    public string ApiKey;

    /// <summary>
    /// Use this to enable logging of analytics events.
    /// </summary>
    public bool DebugLogging;

    public bool TestMode;

    public string AppVersion;

    /// <summary>
    /// Static and never assigned here, so event time is measured from the start of play.
    /// </summary>
    static float timeGameStart = 0;

    public void Start()
    {

    }

    public override void OnDestroy()
    {
        base.OnDestroy();
    }

    protected void Log(object messageObject, UnityEngine.Object refObject = null)
    {
        // Completely filter out logging here so we don't have to do multiple checks in the calling code
        if (DebugLogging)
        {
            if (null != refObject)
            {
                Debug.Log("SyberioAnalyticsManager: " + messageObject.ToString(), refObject);
            }
            else
            {
                Debug.Log("SyberioAnalyticsManager: " + messageObject.ToString());
            }
        }
    }

	#region Analytics

	/// <summary>
	/// Shared and reused across calls: each CreateParams clears them, so a dictionary returned
	/// earlier changes on the next call.
	/// </summary>
	protected static Dictionary<string, string> paramDict;
	protected static Dictionary<string, string> dataDict;

	protected virtual Dictionary<string, string> CreateParams(string[,] dataParams = null) {

		if (paramDict == null) {
			paramDict = new Dictionary<string, string>();
		} else {
			paramDict.Clear();
		}

		if (SyberioSceneLoader.InstanceExists) {
			// The key "l" holds the last loaded scene id, when a scene loader exists.
			paramDict["l"] = SyberioSceneLoader.Instance.LastLoadedSceneId.ToString();
		}

		// Make JSON Dictionary of Data ("data")
		if (dataDict == null) {
			dataDict = new Dictionary<string, string>();
		} else {
			dataDict.Clear();
		}

		// Elapsed seconds rounded to a whole number, for example 12.6 becomes "13".
		dataDict["Time"] = string.Format("{0:F0}", Time.time - timeGameStart);

		if (dataParams != null) {
			// Each row is a key and value pair; a later duplicate key overwrites an earlier one,
			// and a caller key "Time" replaces the timestamp.
			for (int itor = 0; itor <= dataParams.GetUpperBound(0); ++itor) {
				dataDict[dataParams[itor, 0]] = dataParams[itor, 1];
			}
		}

		// The data is sent as Base64 of UTF-8 JSON, for example {"Time":"5"} becomes
		// eyJUaW1lIjoiNSJ9.
		string json = JsonWriter.Serialize(dataDict);
		byte[] bytes = UTF8Encoding.UTF8.GetBytes(json);
		paramDict["data"] = Convert.ToBase64String(bytes);

		return paramDict;
	}

	public void LogEvent(string eventName, string st1, string st2 = null, string st3 = null, string[,] param = null) {
		Dictionary<string, string> dictionary = CreateParams(param);

		// Null or empty strings are left out rather than sent as empty values.
		if (!string.IsNullOrEmpty(st1)) {
			dictionary["st1"] = st1;
		}

		if (!string.IsNullOrEmpty(st2)) {
			dictionary["st2"] = st2;
		}

		if (!string.IsNullOrEmpty(st3)) {
			dictionary["st3"] = st3;
		}

		// The event is only built and optionally logged; nothing is sent from here.
		if (DebugLogging)
		{
			string debugMsg = "Logging " + eventName + " to Analytics ";
			foreach (KeyValuePair<string, string> kvp in dictionary)
			{
				debugMsg += "(" + kvp.Key + ", " + kvp.Value + ") ";
			}

			Log(debugMsg);
		}
	}

    public void LogPurchaseEvent(int amount, string type, string[,] param = null) {
		Dictionary<string, string> dictionary = CreateParams(param);
        // The amount appears only in the log message, not in the parameters.
        dictionary["tu"] = type;

		if (DebugLogging) {
			string debugMsg = "Logging purchase of " + amount + "c to Analytics ";
			foreach (KeyValuePair<string, string> kvp in dictionary) {
				debugMsg += "(" + kvp.Key + ", " + kvp.Value + ") ";
			}

			Log(debugMsg);
		}
    }
	#endregion

	#region SyberioDebugMenu.Section
    SyberioDebugMenu.SectionHelper sectionHelper = new SyberioDebugMenu.SectionHelper("SyberioAnalyticsManager");

    //! Debugging
    //  SyberioDebugMenu.Section overrides
    //!  This is called when it's time for a section of the debug area to draw its content.
    //!  This is only called when the mouse cursor is inside the SyberioDebugMenu window.
    //! It's assumed there's a scollview around all the sections, so they will be scrollable by default, hence GUILayout controls.
    public void OnDebugMenuGui() {
        // Draws the test buttons only when the section helper reports the section is expanded.
        if (sectionHelper.OnDebugMenuGui()) {
            if (GUILayout.Button("Test LogEvent")) {
                LogEvent("Debug Event", "Debug", "Event");
            }

            if (GUILayout.Button("Test LogPurchaseEvent")) {
                LogPurchaseEvent(99, "Debug Purchase");
            }
        }
    }

    // SyberioDebugMenu.Section overrides
    //! This is called when it's time for a section of the debug area to draw its content.
    //! Only used if there is no !OnDebugMenuGui().
    //! It's assumed there's a scollview around all the sections, so they will be scrollable by default, hence GUILayout controls.
    public void OnDebugInfoGui() { }
    #endregion
}
