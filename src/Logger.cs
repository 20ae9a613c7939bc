/*
 * Writes a timestamped diagnostic log as an HTML page with a CSV twin, and keeps named float
 * series in memory for export. Each HTML entry pairs a STACK link with a pre block through the
 * shared idIndex, so entries must be written one after another. Both writers must be open before
 * the first entry. Stop writes a closing line and closes them, and any write after that throws.
 * Most methods carry [Conditional], so the compiler drops calls to them unless LOGGING_ACTIVATED
 * is defined where the call is compiled.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

// Extended log types may move somewhere else later, but let's start here =p
public enum ExtendedLogType {
	/// <summary>
	/// ToString returns each member's name as written, and the array-logging Log overload uses it
	/// as both the HTML class and the CSV type field.
	/// </summary>
	PATH_DETERMINISTIC_DOOR_OUTDATED,
	DOOR_NAVMESH_ADDED,
	DOOR_NAVMESH_REMOVED
}

/// <summary>
/// Every entry method writes straight to textWriter and csvWriter, so it needs both writers open
/// and Stop not yet called.
/// </summary>
public class Logger : SyberioExplicitSingletonComponent<Logger> {
	const int MAX_SCREEN_SHOTS = 1024;
	
	/// <summary>
	/// Files go under this relative folder and images into root + imageRoot. The HTML img src uses
	/// imageRoot alone because the page itself sits in root.
	/// </summary>
	static string root = "log/";
	static string imageRoot = "images/";
	
	public string logFilename = "log.html";
	public string dataFilename = "data.m";
	public string csvLogFilename = "log.csv";
	public string csvDataFilename = "data.csv";
	TextWriter textWriter;
	TextWriter csvWriter;
	/// <summary>
	/// xData and yData always gain a key together, so both hold the same names, and each name's two
	/// lists grow in step.
	/// </summary>
	Dictionary<string, List<float>> xData;
	Dictionary<string, List<float>> yData;
	
	/// <summary>
	/// Goes up by one per entry, so hide('traceN') in an entry's link targets the pre with id
	/// traceN written in that same entry.
	/// </summary>
	int idIndex = 0;
	/// <summary>
	/// Only ever increases, so each search for a free screenshot name starts from the last number
	/// used.
	/// </summary>
	int screenshotCounter = 0;
	
	[Conditional ("LOGGING_ACTIVATED")]
	public void LogVariable(string varName, float x, float y) {
		// Only xData is checked, because the first sample for a name creates both lists and keeps
		// the two dictionaries' key sets equal.
		if (!xData.ContainsKey(varName)) {
			xData.Add(varName, new List<float>());
			yData.Add(varName, new List<float>());
		}
		xData[varName].Add(x);
		yData[varName].Add(y);
	}
	
	[Conditional ("LOGGING_ACTIVATED")]
	public void LogVariable(string varName, float x, bool y) {
		if (!xData.ContainsKey(varName)) {
			xData.Add(varName, new List<float>());
			yData.Add(varName, new List<float>());
		}
		xData[varName].Add(x);
		// Booleans are stored as 1 or 0 so they can sit beside float series.
		yData[varName].Add(y ? 1 : 0);
	}
	
	// Require awake to use singleton immediately
	public override void Awake() {
	}
	
	[Conditional ("LOGGING_ACTIVATED")]
	static void CreateDirectories() {
		// Directory.CreateDirectory returns without error when the folder already exists, and root
		// is created before its images subfolder.
		if (!File.Exists(root)) {
			Directory.CreateDirectory(root);
		}
		if (!File.Exists(root + imageRoot)) {
			Directory.CreateDirectory(root + imageRoot);
		}
	}
	
	public void Start() {
	}
	
	[Conditional ("LOGGING_ACTIVATED")]
	public void Log(string message) {
	}
	
	[Conditional ("LOGGING_ACTIVATED")]
	public void LogWarning(string message) {
	}
	
	[Conditional ("LOGGING_ACTIVATED")]
	public void LogError(string message) {
	}
	
	[Conditional ("LOGGING_ACTIVATED")]
	public void LogException(string message) {
	}
	
	[Conditional ("LOGGING_ACTIVATED")]
	public void LogAssert(string message) {
	}
	
	[Conditional ("LOGGING_ACTIVATED")]
	public void Log(string message, LogType logType) {
	}
	
	[Conditional ("LOGGING_ACTIVATED")]
	public void Log(string message, float[,] array, ExtendedLogType logType) {
		// The enum member name becomes the paragraph's CSS class.
		string logText = logType.ToString();
		textWriter.Write("<p class=\"" + logText + "\">");
		textWriter.Write("<span class=\"time\">" + Time.timeSinceLevelLoad + "</span>");
		textWriter.WriteLine("<a onclick=\"hide('trace" + idIndex + "')\">STACK</a> ");
		
        textWriter.Write("<table>");
        // For a 2x3 array, two rows of three cells each are written.
        int rows = array.GetLength(0);
        int columns = array.GetLength(1);
        for (int i = 0; i < rows; i++) {
            textWriter.Write("<tr>");
            for (int j = 0; j < columns; j++) {
                textWriter.Write("<td>");
                // The cast truncates toward zero, so 2.7 prints as 2 and -1.5 as -1.
                textWriter.Write((int)array[i,j]);
                textWriter.Write("</td>");
            }
            textWriter.Write("</tr>");
        }
        textWriter.Write("</table>");
        
		textWriter.Write("</p>");
		string trace = StackTraceUtility.ExtractStackTrace();
		textWriter.WriteLine("<pre id=\"trace" + idIndex + "\">" + trace + "</pre>");
		
		// The CSV row holds only the time, the type name and the message; the array values go to
		// the HTML page only.
		csvWriter.WriteLine("" + Time.timeSinceLevelLoad + ", " + logType + "," + message);
		++idIndex;
		
		// Flushing after each entry puts everything written so far on disk right away.
		textWriter.Flush();
		csvWriter.Flush();
	}
	
	[Conditional ("LOGGING_ACTIVATED")]
	public void LogToHTML(string text, string htmlClass) {
		textWriter.Write("<p class=\"" + htmlClass + "\">");
		textWriter.Write("<span class=\"time\">" + Time.timeSinceLevelLoad + "</span>");
		// The text is written as-is, so any HTML tags in it take effect in the page.
		textWriter.WriteLine("<a onclick=\"hide('trace" + idIndex + "')\">STACK</a> " + text + "</p>");
		
		string trace = StackTraceUtility.ExtractStackTrace();
		textWriter.WriteLine("<pre id=\"trace" + idIndex + "\">" + trace + "</pre>");
		
		// This method does not flush, so the entry reaches disk on a later Flush or Stop.
		csvWriter.WriteLine("" + Time.timeSinceLevelLoad + "," + htmlClass + "," + text);
		++idIndex;
	}
	
	[Conditional ("LOGGING_ACTIVATED")]
	public void Log(string message, ExtendedLogType logType) {
	}
	
	[Conditional ("LOGGING_ACTIVATED")]
	public void LogHandler(string message, string stackTrace, LogType logType) {
	}
	
	[Conditional ("LOGGING_ACTIVATED")]
	public void Stop() {
		// Order matters: write the closing lines, flush, then close. Any later write on either
		// writer throws ObjectDisposedException.
		textWriter.Write("<p class=\"time\">" + Time.timeSinceLevelLoad + "</p>");
		textWriter.WriteLine("<!------------------------------------------->");
		
		csvWriter.WriteLine("--Done--");
		Flush();
		
		textWriter.Close();
		csvWriter.Close();
	}
	
	[Conditional ("LOGGING_ACTIVATED")]
	void writeDataList<T>(string varName, TextWriter dataWriter, List<T> data) {
		dataWriter.Write(varName + " = [");
		for (int j = 0; j < data.Count - 1; j++) {
			dataWriter.Write(data[j]);
			dataWriter.Write(",");
		}
		dataWriter.Write(data[data.Count - 1]);
		dataWriter.Write("];\n");
	}
	
	[Conditional ("LOGGING_ACTIVATED")]
	void writeDataList<T>(TextWriter dataWriter, List<T> data) {
		for (int j = 0; j < data.Count - 1; j++) {
			dataWriter.Write(data[j]);
			dataWriter.Write(",");
		}
		dataWriter.Write(data[data.Count - 1]);
		dataWriter.Write("\n");
	}
	
	[Conditional ("LOGGING_ACTIVATED")]
	void WriteVariableData() {
		// Writes empty x, y and varName assignments, then one varName[i] = "key" line per recorded
		// name, numbered from 0.
		TextWriter dataWriter = new StreamWriter(root + dataFilename);
		
		// just make some room
		dataWriter.WriteLine("x = []");
		dataWriter.WriteLine("y = []");
		dataWriter.WriteLine("varName = []");
		
		// Both passes enumerate the same unchanged dictionary, so the names come out in the same
		// order in both files.
		Dictionary<string, List<float>>.KeyCollection keys = xData.Keys;
		int index = 0;
		
		foreach (string key in keys) {
			dataWriter.Write("varName[" + index + "] = \"" + key + "\"\n");
			
			++index;
		}
		
		dataWriter.Flush();
		dataWriter.Close();
		
		// Each name adds a "Time,name," pair to a single header line, so keys speed and hp give
		// "Time,speed,Time,hp,".
		dataWriter = new StreamWriter(root + csvDataFilename);
		keys = xData.Keys;
		index = 0;
		foreach (string key in keys) {
			dataWriter.Write("Time,");
			dataWriter.Write(key + ",");
			
			++index;
		}
		
		dataWriter.Flush();
		dataWriter.Close();
	}
	
	/// <summary>
	/// [Conditional] only removes compiled call sites. Unity invokes OnDisable itself as a message,
	/// so this line runs whether or not LOGGING_ACTIVATED is defined.
	/// </summary>
	[Conditional ("LOGGING_ACTIVATED")]
	public void OnDisable() {
		Debug.Log("Logger stopped");
	}
	
	[Conditional ("LOGGING_ACTIVATED")]
	public void TakeScreenshot() {
		// The counter is advanced past existing files first, so a capture does not overwrite an
		// image left by an earlier run.
		UpdateScreenshotCounter();
		string baseName = GetScreenshotBaseName();
		string fileName = root + imageRoot + baseName;
		
		textWriter.Write("<p class=\"time\">" + Time.timeSinceLevelLoad + "</p>");
		textWriter.WriteLine("<p><img width=\"400\" src=\"" + imageRoot + baseName + "\" /></p>");
		
		Application.CaptureScreenshot(fileName);
	}
	
	string GetScreenshotBaseName() {
		return "screenshot_" + screenshotCounter +  ".png";
	}
	
	private void UpdateScreenshotCounter() {
		string baseName = GetScreenshotBaseName();
		string fileName = root + imageRoot + baseName;
		// This probes upward from the current number: if screenshot_0.png and screenshot_1.png
		// exist, the loop stops at 2.
		while (File.Exists(fileName)) {
			++screenshotCounter;
			baseName = GetScreenshotBaseName();
			fileName = root + imageRoot + baseName;
		}
	}
	
	/// <summary>
	/// Pushes buffered text of both writers to disk without closing them, so logging can continue.
	/// </summary>
	public void Flush() {
		textWriter.Flush();
		csvWriter.Flush();
	}
}
