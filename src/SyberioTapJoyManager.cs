using System;
using UnityEngine;

/// <summary>
/// Offer wall support. The offer wall is the content server's offers page (opened in the
/// browser); offers the player completes there are credited by the server, and this manager
/// fetches them (consuming them) when the player comes back to the game and hands them on
/// through OnOffersEarned.
/// </summary>
[AddComponentMenu( "Syberio/Helpers/TapJoy Manager" )]
public class SyberioTapJoyManager : SyberioExplicitSingletonComponent<SyberioTapJoyManager>
{
	public string AppId;
	public string SecretKey;
	/// <summary>
	/// Offer currency ids; an earned offer's index in EarnedOffers.CurrencyIds refers to these.
	/// </summary>
	public string[] CurrencyIds;

	/// <summary>
	/// Raised with the offers fetched from the server (null when the fetch failed).
	/// </summary>
	public event Action<SyberioCMSClient.EarnedOffers> OnOffersEarned;

	private bool waitingForReturn;
	private bool fetching;

	public override void Awake()
	{
		base.Awake();
		DontDestroyOnLoad( gameObject );
	}

	/// <summary>
	/// Opens the offer wall. Returns false when there is no content server or no browser could
	/// be opened.
	/// </summary>
	public bool ShowOffers()
	{
		if ( !SyberioCMSClient.InstanceExists || !SyberioUtils.OpenBrowserWindow( SyberioCMSClient.Instance.OffersUrl ) )
		{
			return false;
		}
		waitingForReturn = true;
		StartCoroutine( SyberioUtils.WaitForRegainFocus( OnReturnedFromOffers ) );
		return true;
	}

	private void OnReturnedFromOffers()
	{
		if ( waitingForReturn )
		{
			waitingForReturn = false;
			CheckEarnedOffers();
		}
	}

	/// <summary>
	/// Fetches (and consumes) the offers earned so far.
	/// </summary>
	public void CheckEarnedOffers()
	{
		if ( fetching || !SyberioCMSClient.InstanceExists )
		{
			return;
		}
		fetching = true;
		SyberioCMSClient.Instance.GetEarnedOffers( OnEarnedOffersFetched, true );
	}

	private void OnEarnedOffersFetched( SyberioCMSClient.EarnedOffers offers )
	{
		fetching = false;
		if ( OnOffersEarned != null )
		{
			OnOffersEarned( offers );
		}
	}
}
