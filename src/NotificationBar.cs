/*
 * Queues short toast notifications (text, optional icon, voice line and type) and plays them one
 * at a time with iTween animations. Each Display method builds a NotificationItem with the next id
 * and passes it to AddToQueue, which calls TryShowNotification; that starts the ShowNotification
 * coroutine only when nothing is running and the GUI manager allows the bar. ShowNotification
 * takes the head of the queue, animates it in, waits, animates it out and calls
 * EndShowNotification, which runs Reset and then TryShowNotification so the next item follows.
 * While items are waiting but blocked, Update retries after enableDelay. The returned ids let
 * callers cancel a queued or showing message.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class NotificationBar : SyberioExplicitSingletonComponent<NotificationBar>
{
	const string ANIM_NAME = "NotificationBar_AnimationName";
	
	// Generic path of notification icons.
	static public string GeneralPath = "NotificationBar/General/";

	// Display parameters.
	public float enableDelay = 3f;
	/// <summary>
	/// Used when a caller gives no time, and as the fallback for the icon rotation time when an
	/// item's displayTime is zero or less.
	/// </summary>
	public float defaultDisplayTime = 2f;
	/// <summary>
	/// Length in seconds of every fade, slide, rotate-offset and fly-away tween.
	/// </summary>
	public float defaultAnimTime = 0.5f;
	public Color defaultColor;
	/// <summary>
	/// Counted three times in the background width computed in ShowNotification.
	/// </summary>
	public float padding;
	public float minWidth = 1.4f;
	public float maxWidth = 2f;

	public string genericItemVoice = "genericitemfound";
	public string shardItemVoice = "barrierpiecefound";
	/// <summary>
	/// DisplayChapter5Shard picks from this by CollectedCount - 1.
	/// </summary>
	public string[] shardItemVoicesChapter5 = {"barrierCollectShard1",
												"barrierCollectShard2",
												"barrierCollectShard3",
												"barrierCollectShard4",
												"barrierCollectShard5"};

	// UI components.
	public PackedSprite background;
	public PackedSprite ornateWing;
	public SimpleSprite icon;
	public SpriteText label;
	public GameObject container;
	public bool test;
	
	// Message queue.
	private int currentMessageId = -1;
	/// <summary>
	/// FIFO list, created lazily on first use. ShowNotification removes the head before displaying
	/// it.
	/// </summary>
	private List<NotificationItem> queue;
	/// <summary>
	/// Set just before ShowNotification starts and cleared only by Reset, so at most one
	/// ShowNotification is started through TryShowNotification at a time.
	/// </summary>
	private bool isRunning;
	/// <summary>
	/// Pre-incremented, so the first id is 1 and real ids never clash with the 0 and -1 returned
	/// for rejected requests.
	/// </summary>
	private int nextMessageId;
	/// <summary>
	/// True while TryShowNotificationCoroutine is waiting; stops Update from starting a second
	/// delay.
	/// </summary>
	private bool tryShowCoroutineStarted;
	
	private NotificationItem currNotification;

	// Internal types.
	public enum MessageType { MESSAGE, GOLD, ITEM, SHARD, FRAGMENT, TECHNIQUE, STONEASSEMBLE };
	
    public bool IsShowing
    {
        get
        {
            return isRunning;
        }
    }
	
	public bool HasQueue
	{
		get { return (queue != null && queue.Count > 0); }
	}

    /// <summary>
    /// Sprites are flagged to start hidden. The label is also hidden at once, so the bar is
    /// invisible until ShowNotification unhides it.
    /// </summary>
    public override void Awake()
    {
		base.Awake();

        if (background != null)
            background.hideAtStart = true;
        if (ornateWing != null)
            ornateWing.hideAtStart = true;
        if (icon != null)
            icon.hideAtStart = true;
        if (label != null)
        {
            label.hideAtStart = true;
            label.Hide(true);
        }
    }

    public void Update()
    {
        // Retries pending items when no show or delayed retry is active, which covers items queued
        // while the GUI manager blocked the bar.
        if (!tryShowCoroutineStarted && !IsShowing && queue != null && queue.Count > 0 && SyberioExplicitSingletonComponent<BsGUIManager>.Instance.CanShowNotificationBar)
        {
            TryShowNotificationDelayed();
        }
    }

	/// <summary>
	/// Fills a NotificationItem with the default colour and returns its id; the item may not show
	/// until later.
	/// </summary>
	public int DisplayMessage(string message, string imageName, float time, string voice = null, MessageType messageType = MessageType.MESSAGE)
	{
		NotificationItem item = new NotificationItem();
		item.color = defaultColor;
		item.displayTime = time;
		item.text = message;
		item.imageName = imageName;
		item.messageId = ++nextMessageId;
		item.voice = voice;
		item.messageType = messageType;
		
		AddToQueue(item);

		return item.messageId;
	}
	
	/// <summary>
	/// A texture given here takes priority over any image name when ShowNotification picks the
	/// icon.
	/// </summary>
	public int DisplayMessage(string message, Texture2D tex, float time, string voice = null, MessageType messageType = MessageType.MESSAGE)
	{
		NotificationItem item = new NotificationItem();
		item.color = defaultColor;
		item.displayTime = time;
		item.text = message;
		item.tex = tex;
		item.messageId = ++nextMessageId;
		item.voice = voice;
		item.messageType = messageType;
		
		AddToQueue(item);

		return item.messageId;
	}
	
	public int DisplayMessage(string message, string imageName = null)
	{
		return DisplayMessage(message, imageName, defaultDisplayTime);
	}
	
	public int DisplayGold(int goldCount)
	{
		// Zero or negative amounts queue nothing and return 0, which no real message uses as an
		// id.
		if (goldCount > 0)
		{
			string imagePath = NotificationBar.GeneralPath + "Gold";
			
			// We want to use the UI alamac with the gold acquired notification, so we format the string directly here.
			string goldValue = string.Format(SyberioLocalizationManager.SLocalizeString("#NOTIFICATION_EARNED_GOLD#"), BSUtil.FormatGoldValue(goldCount, true));
			
			return DisplayMessage(goldValue, imagePath, defaultDisplayTime, null, MessageType.GOLD);
		}

		return 0;
	}

	public int DisplayTechnique(BsTechniques technique, string voice = null)
	{
		// A technique missing from the store data is logged and gives -1 instead of an id.
		if (BsStoreItemManager.TechItemsDictionary.ContainsKey(technique))
		{
			if (voice == null)
            {
                voice = genericItemVoice;
            }

            StoreItemInfoTech techniqueInfo = BsStoreItemManager.TechItemsDictionary[technique];
            string message = string.Format(SyberioLocalizationManager.SLocalizeString("#NOTIFICATION_FOUND_ITEM#"), techniqueInfo.ColouredName);
            return DisplayMessage(message, techniqueInfo.UITexture, defaultDisplayTime, voice, MessageType.TECHNIQUE);
		}
		
		Debug.LogError("Collected technique type missing from store data: " + technique.ToString());

		return -1;
	}

	public int DisplayItem(InventoryItem.InventoryItemType itemType, string voice = null)
	{
		if (BsStoreItemManager.InventoryItemsDictionary.ContainsKey(itemType))
		{
			if (voice == null)
            {
                voice = genericItemVoice;
            }

            StoreItemInfoInv inventoryItemInfo = BsStoreItemManager.InventoryItemsDictionary[itemType];
            string message = string.Format(SyberioLocalizationManager.SLocalizeString("#NOTIFICATION_FOUND_ITEM#"), inventoryItemInfo.ColouredName);
            return DisplayMessage(message, inventoryItemInfo.UITexture, defaultDisplayTime, voice, MessageType.ITEM);
		}
		
		Debug.LogError("Collected item type missing from store data: " + itemType.ToString());

		return -1;
	}
		
	/// <summary>
	/// Queues a STONEASSEMBLE item with empty text; ShowNotification runs the shard-to-stone effect
	/// for it instead of the bar.
	/// </summary>
	public int DisplayAssembly()
	{
		return DisplayMessage(string.Empty, string.Empty, defaultDisplayTime, null, MessageType.STONEASSEMBLE);
	}

	public int DisplayShard()
	{
		return DisplayMessage(SyberioLocalizationManager.SLocalizeString("#NOTIFICATION_FOUND_SHARD#"), NotificationBar.GeneralPath + "Shard", defaultDisplayTime, shardItemVoice, MessageType.SHARD);
	}

	/// <summary>
	/// Uses the SHARD type, so the icon flies to the HUD shard slot and the getSpecial sound plays.
	/// </summary>
	public int DisplaySpiritStones(int amount)
	{
		return DisplayMessage(string.Format(SyberioLocalizationManager.SLocalizeString("#NOTIFICATION_ACQUIRED_STONES#"), BSUtil.FormatSpiritStoneValue(amount, true)), NotificationBar.GeneralPath + "BlueShard", defaultDisplayTime, shardItemVoice, MessageType.SHARD);
	}

	/// <summary>
	/// FRAGMENT type with no voice; it gets the getSpecial sound but no fly-away animation.
	/// </summary>
	public int DisplayFragment(int fragments)
	{
		return DisplayMessage(SyberioLocalizationManager.SLocalizeString("#NOTIFICATION_FOUND_SPIRIT_FRAGMENT#"), NotificationBar.GeneralPath + "BlueShard", defaultDisplayTime, null, MessageType.FRAGMENT);
	}
	
	public int DisplayChapter5Shard(int CollectedCount, int MaxCount)
	{
		string voice = shardItemVoice;
		
		// Example: CollectedCount 3 gives index 2 and the third chapter voice; CollectedCount 6
		// gives index 5, which is not below the length of 5, so the generic shard voice stays. The
		// item keeps the MESSAGE type, so no extra sound or fly-away plays.
		if (CollectedCount - 1 < shardItemVoicesChapter5.Length)
		{
			voice = shardItemVoicesChapter5[CollectedCount - 1];
		}
		
		return DisplayMessage(string.Format(SyberioLocalizationManager.SLocalizeString("#NOTIFICATION_FOUND_CHAPTER5_SHARD#"), CollectedCount, MaxCount), NotificationBar.GeneralPath + "Shard", defaultDisplayTime, voice);
	}

    /// <summary>
    /// If the id is showing, EndShowNotification hides it and starts the next item. Otherwise the
    /// first queued match is removed; an unknown id does nothing.
    /// </summary>
    public void CancelMessage(int messageId)
    {
        if (currentMessageId == messageId)
        {
            EndShowNotification();
        }
        else
        {
            NotificationItem nItem = null;
            // queue stays null until the first message is queued.
            if (queue == null)
                return;
            foreach (NotificationItem ni in queue)
            {
                if (ni.messageId == messageId)
                {
                    nItem = ni;
                    break;
                }
            }

            if (nItem != null)
            {
                queue.Remove(nItem);
            }
        }
    }

	/// <summary>
	/// Drops only pending items; a notification already on screen runs to its end.
	/// </summary>
	public void CancelMessages()
	{
		if (queue != null)
		{
			queue.Clear();
		}
	}

	/// <summary>
	/// Stops all container tweens including children, zeroes alpha and slides the container back to
	/// x -0.3, the point the show slide starts from. It also clears the running state, hides every
	/// sprite and stops the ShowNotification coroutine by the name it was started with.
	/// </summary>
	void Reset()
	{
		iTween.Stop(container, true);
		
		if (ornateWing != null)
			ornateWing.color.a = 0;
        if (label != null)
            label.color.a = 0;
		if (background != null)
			background.color.a = 0;
		
		container.transform.localPosition = new Vector3(-0.3f, container.transform.localPosition.y, container.transform.localPosition.z);

        currentMessageId = -1;
		isRunning = false;

		// Hide everything.
		if (background != null)
			background.Hide(true);
        if (label != null)
            label.Hide(true);
		if (ornateWing != null)
			ornateWing.Hide(true);
		if (icon != null)
			icon.Hide(true);
		
		StopCoroutine("ShowNotification");
	}

  /// <summary>
  /// Unlike cancelling the current id, this bypasses EndShowNotification, so no next item is
  /// started afterwards.
  /// </summary>
  public void CancelMessagesImmediate()
  {
    CancelMessages();
    Reset();
  }

	void AddToQueue(NotificationItem item)
	{
		if (queue == null)
		{
			queue = new List<NotificationItem>();
		}

		queue.Add(item);
		
		TryShowNotification();
	}
	
	/// <summary>
	/// Delays the retry by enableDelay; does nothing if a delay is already pending.
	/// </summary>
	public void TryShowNotificationDelayed()
	{
		if (!tryShowCoroutineStarted)
			StartCoroutine("TryShowNotificationCoroutine");
	}	
	
	public void CancelShowNotificationDelayed()
	{
		if (tryShowCoroutineStarted)
		{
			tryShowCoroutineStarted = false;
			StopCoroutine("TryShowNotificationCoroutine");
		}
	}

    /// <summary>
    /// The flag is raised during the wait so Update does not stack delays, and lowered before
    /// TryShowNotification so later retries can start.
    /// </summary>
    IEnumerator TryShowNotificationCoroutine()
    {
        tryShowCoroutineStarted = true;
        yield return new WaitForSeconds(enableDelay);
        tryShowCoroutineStarted = false;

        TryShowNotification();

        yield break;
	}
	
	/// <summary>
	/// When the game's noNotifications is set, the queue is emptied and nothing shows.
	/// </summary>
	public void TryShowNotification()
	{
		if (SyberioGame.InstanceExists && BsGame.Instance.noNotifications)
		{
			if (queue != null)
			{
				queue.Clear();
			}
			
			return;
		}

		// When the bar is blocked, the queue is left intact so Update can retry later.
		if (!SyberioExplicitSingletonComponent<BsGUIManager>.Instance.CanShowNotificationBar || !BsSceneController.InstanceExists)
		{
			return;
		}

		if (queue == null)
		{
			queue = new List<NotificationItem>();
		}
		
		// Relies on the count check so ShowNotification always finds a head item to remove.
		if (!isRunning && queue.Count > 0)
		{
			isRunning = true;
			
			StartCoroutine("ShowNotification");
		}
	}

	/// <summary>
	/// Detaches the icon texture from its material when the bar is disabled.
	/// </summary>
	void OnDisable()
	{
		if (icon != null && icon.renderer != null && icon.renderer.material != null)
			icon.renderer.material.mainTexture = null;
	}

	IEnumerator ShowNotification()
	{
		NotificationItem ni = queue[0];

		queue.RemoveAt(0);

		currentMessageId = ni.messageId;

		// Waits one frame at a time until the effect stops showing, then ends at once without
		// showing the bar.
		if (ni.messageType == MessageType.STONEASSEMBLE)
		{
			if (SyberioExplicitSingletonComponent<ShardToStoneEffect>.InstanceExists)
			{
				ShardToStoneEffect effect = SyberioExplicitSingletonComponent<ShardToStoneEffect>.Instance;

				effect.FireEffect();

				while (effect.Showing)
				{
					yield return null;
				}
			}

			EndShowNotification();
			yield break;
		}

		if (label == null)
		{
			yield break;
		}

		// The voice plays at the player's position, only when a player exists and the voice is
		// non-empty.
		if (PlayerController.InstanceExists && ni.voice != null && ni.voice.Length > 0)
		{
			SoundBank.Play(ni.voice, PlayerController.Instance.transform.position);
		}

		if (background != null)
			background.Hide(false);
        if (label != null)
            label.Hide(false);
		if (ornateWing != null)
			ornateWing.Hide(false);
        if (icon != null)
            icon.Hide(false);

		// Alpha starts at 0 so the fade-in tweens below start from invisible.
		if (background != null)
			background.SetColor(new Color(1, 1, 1, 0));
		if (ornateWing != null)
			ornateWing.SetColor(new Color(1, 1, 1, 0));

		Texture2D tex = null;

		// An explicit texture wins; otherwise the image name is loaded as a resource path, and an
		// empty name means no icon.
		if (null != ni.tex)
		{
			tex = ni.tex;
		}
		else if (!string.IsNullOrEmpty(ni.imageName))
		{
			tex = (Texture2D)Resources.Load(ni.imageName);
		}

		bool hasIcon = false;
		if (tex != null && icon != null)
		{
			hasIcon = true;
			icon.Hide(false);
			// The full UV rect makes the sprite show the whole texture.
			icon.renderer.sharedMaterial.mainTexture = tex;
			icon.SetUVs(new Rect(0, 0, 1.0f, 1.0f));
		}
		else if (icon != null)
		{
			icon.Hide(true);
		}

        label.Text = ni.text;

		// We want to strip out color information to avoid overwrites.
        // NOTE: Since the AlmacFramework does not support scripted control over the embedded AlmacStyleText color tag
        //       we found that using Regex is necessary to strip those tags since they are used in the localized text.
        string strippedText = Regex.Replace(ni.text, @"\[.*?\]", string.Empty);
        // Example: padding 0.05, text width 1.0 and icon width 0.2 give 0.15 + 1.0 + 0.2 = 1.35;
        // with no icon, 0.1 replaces the icon width, giving 1.25.
        float backgroundWidth = (padding * 3) + label.GetWidth(strippedText) + (hasIcon ? icon.width : 0.1f);
        // Negated again when positioning the label, so the text starts at x = icon width (or 0.1),
        // to the right of the icon.
        float textXPos = -(hasIcon ? icon.width : 0.1f);
		
		if (background != null)
			background.SetSize(backgroundWidth, background.height);
		label.transform.localPosition = new Vector3(-textXPos, label.transform.localPosition.y, label.transform.localPosition.z);

		// Places the wing at the right edge of the resized background.
		if (ornateWing != null)
			ornateWing.transform.localPosition = new Vector3(backgroundWidth, ornateWing.transform.localPosition.y, ornateWing.transform.localPosition.z);

		// With the container at 0, MoveFrom below slides it in from x -0.3.
		container.transform.localPosition = Vector3.zero;

		if (icon != null)
			icon.gameObject.transform.localEulerAngles = Vector3.zero;

		// Example: defaultAnimTime 0.5 and displayTime 2 make the icon rotate to -30 degrees over
		// 0.5 + 1 = 1.5 seconds.
		float animDisplayTime = (ni.displayTime > 0) ? ni.displayTime : defaultDisplayTime;
		if (icon != null)
			iTween.RotateTo(icon.gameObject, iTween.Hash("name", ANIM_NAME, "rotation", new Vector3(0, 0, -30), "time", defaultAnimTime + animDisplayTime / 2, "ignoretimescale", true));

        iTween.MoveFrom(container, iTween.Hash("name", ANIM_NAME, "x", -0.3f, "time", defaultAnimTime, "islocal", true, "ignoretimescale", true));

		SoundBank.Play("toastAppear");

		// Gold, item and technique add getItem and shard and fragment add getSpecial; the other
		// types play only toastAppear.
		switch (ni.messageType)
		{
			case MessageType.GOLD:
			case MessageType.ITEM:
			case MessageType.TECHNIQUE:
				{
					SoundBank.Play("getItem");
					break;
				}

			case MessageType.SHARD:
			case MessageType.FRAGMENT:
				{
					SoundBank.Play("getSpecial");
					break;
				}
		}

		if (background != null)
		{
			iTween.FadeTo(background.gameObject, iTween.Hash("name", ANIM_NAME, "alpha", 1f, "includechildren", false, "time", defaultAnimTime, "ignoretimescale", true));

			if (SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists)
				SyberioExplicitSingletonComponent<BsGUIManager>.Instance.QueueMaterialRestore(background.gameObject);
		}

		if (ornateWing != null)
		{
			iTween.FadeTo(ornateWing.gameObject, iTween.Hash("name", ANIM_NAME, "alpha", 1f, "includechildren", false, "time", defaultAnimTime, "ignoretimescale", true));

			if (SyberioExplicitSingletonComponent<BsGUIManager>.InstanceExists)
				SyberioExplicitSingletonComponent<BsGUIManager>.Instance.QueueMaterialRestore(ornateWing.gameObject);
		}

        // The label fades in 0.1 s after the background and wing. Realtime waits match the tweens'
        // ignoretimescale, so the sequence still runs when time is scaled or paused.
        yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.1f));

        iTween.FadeTo(label.gameObject, iTween.Hash("name", ANIM_NAME, "alpha", 1f, "includechildren", false, "time", defaultAnimTime, "ignoretimescale", true));

        yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.1f));

        // With displayTime zero or less the coroutine stops here, leaving the bar shown until
        // CancelMessage or CancelMessagesImmediate resets it.
        if (ni.displayTime > 0)
        {
            yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(ni.displayTime));

            if (currentMessageId == ni.messageId) // Make sure we haven't showed another message in the meantime.
            {
                if (ornateWing != null)
                    iTween.FadeTo(ornateWing.gameObject, iTween.Hash("name", ANIM_NAME, "alpha", 0f, "includechildren", false, "time", defaultAnimTime, "ignoretimescale", true));

                iTween.FadeTo(label.gameObject, iTween.Hash("name", ANIM_NAME, "alpha", 0f, "includechildren", false, "time", defaultAnimTime, "ignoretimescale", true));
                if (background != null)
                    iTween.FadeTo(background.gameObject, iTween.Hash("name", ANIM_NAME, "alpha", 0f, "includechildren", false, "time", defaultAnimTime, "ignoretimescale", true));

                // Move icon to the appropriate pouch: item belt or shards
                if ((ni.messageType == MessageType.ITEM || ni.messageType == MessageType.TECHNIQUE) &&
                    icon != null &&
                    SyberioExplicitSingletonComponent<BsHUD>.InstanceExists &&
                    SyberioExplicitSingletonComponent<BsHUD>.Instance.playerHUD != null &&
                    SyberioExplicitSingletonComponent<BsHUD>.Instance.playerHUD.isVisibile)
                {
                    // Fallback target used when there is no item button; the real button position
                    // takes the icon's z so the icon moves in its own plane.
                    Vector3 backpackPos = new Vector3(.7066f, .2292f, -0.05f);
                    if (SyberioExplicitSingletonComponent<BsHUD>.InstanceExists && SyberioExplicitSingletonComponent<BsHUD>.Instance.playerHUD != null &&
                        SyberioExplicitSingletonComponent<BsHUD>.Instance.playerHUD.itemButton != null)
                    {
                        backpackPos = SyberioExplicitSingletonComponent<BsHUD>.Instance.playerHUD.itemButton.transform.position;
                        backpackPos.z = icon.transform.position.z;
                    }

                    // iTween on icon.
                    iTween.MoveTo(icon.gameObject, iTween.Hash("name", ANIM_NAME, "position", backpackPos, "time", defaultAnimTime, "ignoretimescale", true, "easing", TweenArgs.EaseType.easeInBack));
                    iTween.ScaleTo(icon.gameObject, iTween.Hash("name", ANIM_NAME, "scale", new Vector3(.5f, .5f, .5f), "time", defaultAnimTime, "ignoretimescale", true, "easing", TweenArgs.EaseType.easeInBack));
                    iTween.FadeTo(icon.gameObject, iTween.Hash("name", ANIM_NAME, "alpha", 0f, "time", defaultAnimTime, "ignoretimescale", true, "easing", TweenArgs.EaseType.easeInBack));

                    // Flash item icon.
                    FlashFade fadeIcon = SyberioExplicitSingletonComponent<BsHUD>.Instance.playerHUD.itemButton != null ? SyberioExplicitSingletonComponent<BsHUD>.Instance.playerHUD.itemButton.itemGraphic.GetComponent<FlashFade>() : null;
                    if (null != fadeIcon)
                    {
                        fadeIcon.PlayFade();
                        fadeIcon.transform.localScale = new Vector3(1.4f, 1.4f, 1.4f);
                        iTween.ScaleTo(fadeIcon.gameObject, iTween.Hash("name", ANIM_NAME, "scale", Vector3.one, "time", 1f, "ignoretimescale", true, "easing", TweenArgs.EaseType.easeOutQuad));
                    }
                    FlashFade fadeHighlight = SyberioExplicitSingletonComponent<BsHUD>.Instance.playerHUD.itemButton != null ? SyberioExplicitSingletonComponent<BsHUD>.Instance.playerHUD.itemButton.buttonPressAnimator.GetComponent<FlashFade>() : null;

                    // Then flash blue highlight when we think the item should have reached the backpack.
                    yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(defaultAnimTime));
                    if (null != fadeHighlight)
                        fadeHighlight.PlayFade();
                }
                else if (ni.messageType == MessageType.SHARD &&
                         icon != null &&
                         SyberioExplicitSingletonComponent<BsHUD>.InstanceExists &&
                         SyberioExplicitSingletonComponent<BsHUD>.Instance.playerHUD != null &&
                         SyberioExplicitSingletonComponent<BsHUD>.Instance.playerHUD.isVisibile)
                {
                    // Move icon to the appropriate pouch: shard icon slot.
                    Vector3 shardPos = new Vector3(.7066f, .2292f, -0.05f);
                    if (SyberioExplicitSingletonComponent<BsHUD>.InstanceExists && SyberioExplicitSingletonComponent<BsHUD>.Instance.playerHUD != null &&
                        SyberioExplicitSingletonComponent<BsHUD>.Instance.playerHUD.shards != null)
                    {
                        shardPos = SyberioExplicitSingletonComponent<BsHUD>.Instance.playerHUD.shards.Icon.transform.position;
                        shardPos.z = icon.transform.position.z;
                    }

                    iTween.MoveTo(icon.gameObject, iTween.Hash("name", ANIM_NAME, "position", shardPos, "time", defaultAnimTime, "ignoretimescale", true, "easing", TweenArgs.EaseType.easeInBack));
                    iTween.ScaleTo(icon.gameObject, iTween.Hash("name", ANIM_NAME, "scale", new Vector3(.5f, .5f, .5f), "time", defaultAnimTime, "ignoretimescale", true, "easing", TweenArgs.EaseType.easeInBack));
                    iTween.FadeTo(icon.gameObject, iTween.Hash("name", ANIM_NAME, "alpha", 0f, "time", defaultAnimTime, "ignoretimescale", true, "easing", TweenArgs.EaseType.easeInBack));
                }

                // Waits for the slide-out to finish before EndShowNotification hides everything
                // and starts the next item.
                iTween.MoveTo(container, iTween.Hash("name", ANIM_NAME, "x", -0.3f, "time", defaultAnimTime, "islocal", true, "ignoretimescale", true));
                yield return StartCoroutine(iTweenUtils.WaitForTweenFinish(container));


                EndShowNotification();


                // Reset icon properties.
                icon.gameObject.transform.localPosition = new Vector3(.1450f, .0065f, -0.05f);
                icon.gameObject.transform.localScale = Vector3.one;
                Color iconColor = icon.color;
                iconColor.a = 1f;
                icon.SetColor(iconColor);
            }
        }
	}
		
	/// <summary>
	/// The isRunning check makes extra calls after a Reset do nothing, so the next item is not
	/// started twice.
	/// </summary>
	void EndShowNotification()
	{
		if (isRunning)
		{
            Reset();
            TryShowNotification();
		}
	}

	public class NotificationItem
	{
		public MessageType messageType;
		
		public Color color;
		public string text;
		public Texture2D tex;
		public string imageName;
		/// <summary>
		/// Seconds the message stays after fading in; zero or less leaves it on screen.
		/// </summary>
		public float displayTime;
		public int messageId;
		public string voice;
	}
}
