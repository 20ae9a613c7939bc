using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class BsCollectableFragment : BsCollectableItemBase {
    /// <summary>
    /// Speed we rotate at
    /// </summary>
    public float RotateSpeed = 70;
    /// <summary>
    /// Speed we bob at
    /// </summary>
    public float BobSpeed = 1.0995574f;
    /// <summary>
    /// Height we bob along
    /// </summary>
    public float BobExtent = 0.3f;
    /// <summary>
    /// Starting Y pos we are deemed to bob along
    /// </summary>
    private float StartY = float.NaN;
    /// <summary>
    /// Axis of rotation we move relative to
    /// </summary>
    private Vector3 rotateAxis, metaRotateAxis;
    /// <summary>
    /// Amount we have gone along our sin wave path
    /// </summary>
    private float BobAmount;
    /// <summary>
    /// The name of the overlay that will be shown when the player collects their first spirit fragment
    /// </summary>
    public string TutorialOverlayName = "spiritStoneSplash";

    protected override void Start() {
        base.Start();
        rotateAxis = Random.onUnitSphere;
        metaRotateAxis = Random.onUnitSphere;
    }
    protected override void Update() {
        base.Update();
        // Unlike the tech star, this bobs in world space, and its base height is taken from the
        // first Update.
        if (float.IsNaN(StartY)) StartY = transform.position.y;
        rotateAxis = Quaternion.AngleAxis(RotateSpeed * Time.deltaTime, metaRotateAxis) * rotateAxis;
        transform.RotateAround(rotateAxis, RotateSpeed * Mathf.Deg2Rad * Time.deltaTime);

        BobAmount += BobSpeed * Time.deltaTime;
        Vector3 currentPosition = transform.position;
        currentPosition.y = Mathf.Sin(BobAmount) * BobExtent + StartY;
        transform.position = currentPosition;
    }

    public override void CollectItem(bool CollectedFromWorld) {
        int previousNumberCollected = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.SpiritFragments;
        SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.AddSpiritFragment(CollectedFromWorld);
        // The notification is shown only while the new total is below 3.
        if (SyberioExplicitSingletonComponent<NotificationBar>.InstanceExists && previousNumberCollected + 1 < 3) SyberioExplicitSingletonComponent<NotificationBar>.Instance.DisplayFragment(previousNumberCollected + 1);

        //Check if we need to show tutorials for spirit gains
        bool needToShowTutorialsForGains = CollectedFromWorld &&
                                           SyberioExplicitSingletonComponent<SyberioGame>.InstanceExists && BsGame.Instance.TutorialsEnabled &&
                                           SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists;
        // The tutorial lookup runs only after the cheaper checks have passed.
        if (needToShowTutorialsForGains) needToShowTutorialsForGains = !BsTutorialManager.TutorialCompleted(BsTutorialManager.TutorialType.SpiritFragment);
        if (needToShowTutorialsForGains && BsTutorialFullscreenOverlay.InstanceExists) {
            // The tutorial is marked as both started and completed before the overlay is shown, so
            // it appears only once.
            BsTutorialManager.SetTutorialStarted(BsTutorialManager.TutorialType.SpiritFragment);
            BsTutorialManager.SetTutorialCompleted(BsTutorialManager.TutorialType.SpiritFragment);

            BsTutorialFullscreenOverlay fullOverlay = BsTutorialFullscreenOverlay.Instance;
            fullOverlay.ShowOverlay(TutorialOverlayName, null, null, null, null, null, true);
        }

        // The base collect runs last, after the fragment and tutorial handling above.
        base.CollectItem(CollectedFromWorld);
    }
}
