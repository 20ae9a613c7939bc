/*
 * Turns activation into a scene change. While active, Update first hands an optional fixed player
 * position and rotation to the start-position manager. Then, if a scene name is set, it starts
 * either a plain level load or an end-of-chapter transition. The changedScene latch limits that to
 * one start per activation, and every SetActive call clears it. Activating an end-of-chapter
 * controller also turns the current camera's GameObject on while leaving the Camera component off.
 */
using Code.Game.Core;
using UnityEngine;

//turns on/off area acts as "Controller"
[AddComponentMenu("Syberio/Scene Controllers/Change Scene Controller")]
public class BsChangeSceneController : BsSceneStateController
{
    public string nextSceneName;
    /// <summary>
    /// Used only while shouldLoadSpecificPlayerPos is true. Update copies it over once and then
    /// clears that flag.
    /// </summary>
    public Vector3 loadSpecificPlayerPos = Vector3.zero;
    public Vector3 loadSpecificPlayerRot = Vector3.zero;
    public bool shouldLoadSpecificPlayerPos = false;

    // This is for a chapter change when this level is a starting level.  This is used for
    // loading the loading screens
    public Font loadingFont;
    public Texture2D loadingBGTexture;

    //If this scene change controller triggers a chapter change:
    public bool isEndOfChapter = false;
    /// <summary>
    /// Read only when isEndOfChapter is true, and passed on to EndChapter.
    /// </summary>
    public BsChapters nextChapter;
    public bool isInterior;

    public override void OnStart()
    {
        base.OnStart();
    }

    private bool changedScene = false;

    private void Update()
    {
        // Nothing runs while inactive, including the position handoff.
        if(!serializableStateSettings.isActive)
        {
            return;
        }
        if (shouldLoadSpecificPlayerPos)
        {
            PlayerStartPositionManager startPosManager = SyberioExplicitSingletonComponent<PlayerStartPositionManager>.Instance;
            startPosManager.StartPosition = loadSpecificPlayerPos;
            startPosManager.StartRotate = loadSpecificPlayerRot;
            startPosManager.LoadedFromInterior = true;
            shouldLoadSpecificPlayerPos = false;
        }
        // An empty name stops here, after the position handoff, so this controller can be used to
        // set a start position without changing scene.
        if(nextSceneName == string.Empty)
        {
            return;
        }

        if (!changedScene)
        {
            changedScene = true;
            if (isEndOfChapter == false)
            {
                // Saving is suppressed only while the default controller is activated, and the
                // earlier setting is restored before the level load begins.
                bool suppressSave = BsGame.Instance.SuppressSave;
                BsGame.Instance.SuppressSave = true;
                if (SyberioExplicitSingletonComponent<BsSceneController>.Instance.defaultController != null)
                    SyberioExplicitSingletonComponent<BsSceneController>.Instance.defaultController.SetActive(true, false);
                BsGame.Instance.SuppressSave = suppressSave;
                BsGame.Instance.LoadLevel(nextSceneName, false, true, !isInterior, true);
            }
            else
            {
                BsGame.Instance.EndChapter(nextSceneName, nextChapter, true, !isInterior, SyberioExplicitSingletonComponent<BsSceneController>.Instance.defaultController, true);
            }
        }
    }

    public override void SetActive(bool active, bool forceSet)
    {
        // Clearing the latch on every SetActive call lets a reactivated controller trigger its
        // load again.
        changedScene = false;
        base.SetActive(active, forceSet);

        if (active && isEndOfChapter && SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists && SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera != null)
        {
            // Whether the camera component or its GameObject is off, both end in the same state:
            // the GameObject is active and the Camera is disabled.
            if (SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera.enabled == false ||
                SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera.gameObject.active == false)
            {
                Camera camera = SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera;
                camera.enabled = false;
                camera.gameObject.active = true;
            }
        }
    }
}
