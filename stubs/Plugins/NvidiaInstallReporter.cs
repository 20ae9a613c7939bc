// Stand-in for NvidiaInstallReporter (a device vendor's install report plugin): the report is logged.
using UnityEngine;

public static class NvidiaInstallReporter
{
	/// <summary>Would tell the vendor's service about the install; here it is logged.</summary>
	public static void report(bool value)
	{
		Debug.Log("NvidiaInstallReporter.report(" + value + ")");
	}
}
