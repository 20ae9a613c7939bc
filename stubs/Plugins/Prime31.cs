// Stand-in for Prime31 plugins (Etcetera for Android; namespaces P31, P31RestKit): the device calls log what they would do.
using UnityEngine;

/// <summary>Android review prompts and web views; here each call is logged.</summary>
public static class EtceteraAndroid
{
	/// <summary>Would ask for a review once the app has been launched <paramref name="launchesUntilPrompt"/> times and the hours have passed.</summary>
	public static void askForReview(int launchesUntilPrompt, int hoursUntilFirstPrompt, int hoursBetweenPrompts, string title, string message, bool isAmazonAppStore)
	{
		Debug.Log("EtceteraAndroid.askForReview: after " + launchesUntilPrompt + " launches, first after " + hoursUntilFirstPrompt
			+ " h, then every " + hoursBetweenPrompts + " h" + (isAmazonAppStore ? " (Amazon store)" : string.Empty) + ": \"" + title + "\" - \"" + message + "\"");
	}

	/// <summary>Would ask for a review now.</summary>
	public static void askForReviewNow(string title, string message, bool isAmazonAppStore)
	{
		Debug.Log("EtceteraAndroid.askForReviewNow" + (isAmazonAppStore ? " (Amazon store)" : string.Empty) + ": \"" + title + "\" - \"" + message + "\"");
	}

	/// <summary>Would open the page in a web view over the game.</summary>
	public static void showWebView(string url)
	{
		Debug.Log("EtceteraAndroid.showWebView: " + url);
	}
}

namespace P31
{
	// Only `using P31;` names this namespace; a namespace is visible to the game only when the
	// plugin assembly declares a type in it.
	internal static class NamespaceMarker
	{
	}
}

namespace P31RestKit
{
	// Only `using P31RestKit;` names this namespace (see P31).
	internal static class NamespaceMarker
	{
	}
}
