/*
 * Keeps one GUI screen current at a time under a persistent "GUI" node. It tracks the current and
 * previous screens, so hiding a screen can reopen the one before it. Awake finds or creates the
 * node, sets up a UI camera for the EZ GUI UIManager and loads the configured GUI prefabs, then
 * sets Ready. ShowGUI and HideGUI change CurrentGUI at once but may hold back the new screen's
 * Show until the previous screen stops transitioning. Update polls that each frame and, when a
 * pausing screen has finished leaving, unpauses the scene. Registered UIStateModifier objects
 * jointly decide whether notification bars and dialogs may appear.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Syberio/GUI/GUIManager")]
public class BsGUIManager : SyberioExplicitSingletonComponent<BsGUIManager>
{
    //ivars
    private bool ready = false; 
    /// <summary>
    /// Screens keyed by GameObject name, so lookups by IsGUIVisible and HasGUI match any screen
    /// sharing that name.
    /// </summary>
    private Dictionary<string, BsGUI> guis = new Dictionary<string, BsGUI>();
    
    /// <summary>
    /// Set when a pausing screen leaves; Update unpauses and clears it only after transitioningGUI
    /// reports that its transition has ended.
    /// </summary>
    private bool unPause = false;
    /// <summary>
    /// The pausing screen whose exit Update waits on; it stays set after unpausing until the next
    /// pausing screen leaves.
    /// </summary>
    private BsGUI transitioningGUI;
    /// <summary>
    /// Set by ShowGUI when the new CurrentGUI must wait for PreviousGUI to finish transitioning;
    /// ShowCurrent consumes it.
    /// </summary>
    private bool showCurrent = false;
    
    //for delayed material restore
    private List<GameObject> pendingMaterialRestoreParents = new List<GameObject>();
    
    /// <summary>
    /// Notification vetoes; order does not matter, because a single false from any entry blocks.
    /// </summary>
    private List<UIStateModifier> stateModifiers = new List<UIStateModifier>();
    
    //Properties
    public bool Ready { get{return ready;} private set{ready = value;}}
    public BsGUI CurrentGUI{ get; private set; }
    public BsGUI PreviousGUI{ get; private set; }
    
    public bool CanShowNotificationBar
    {
        get
        {
            // Returns false as soon as any modifier refuses; with no modifiers registered the bar
            // is allowed.
            for(int i = stateModifiers.Count-1; i >= 0; i--)
            {
                if(!stateModifiers[i].CanShowNotificationBar)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public bool CanShowNotificationDialogs
    {
        get
        {
            // Same rule as the bar: every modifier must allow dialogs.
            for(int i = stateModifiers.Count-1; i >= 0; i--)
            {
                if(!stateModifiers[i].CanShowNotificationDialogs)
                {
                    return false;
                }
            }
            return true;
        }
    }
    
    //Inspector
    public bool CreateMenus;
    /// <summary>
    /// Resource path of the camera prefab that Awake instantiates under the GUI node.
    /// </summary>
    public string UICameraPrefabPath; 
    /// <summary>
    /// Loaded in order in Awake only when CreateMenus is true; null or empty entries are skipped.
    /// </summary>
    public string[] GUIResourcesToInstantiate;
    
    public bool logUIEvents = false;
    
    private GameObject guiNode;
    
    //Methods    
    public override void Awake()
    {
        base.Awake();
        
        //find gui node
        guiNode = GameObject.Find("GUI");
        
        // Reuses an existing scene object named GUI or creates one, then keeps it across level
        // loads so the screens survive with this manager.
        if(guiNode == null)
            guiNode = new GameObject("GUI");
        
        DontDestroyOnLoad( guiNode );
        
        //instantiate a ui camera
        GameObject cameraObj = null;
        Camera cam = null;
        cameraObj = SyberioPersistentPrefabFactory.InstantiatePrefab(UICameraPrefabPath, guiNode, false);
        
        if(cameraObj != null)
        {
            cam = cameraObj.GetComponent<Camera>();
            if(cam != null)
            {
                cam.useOcclusionCulling = false;
            }
        }
        
        // A missing camera is only logged and Awake carries on.
        if(cam == null)
            Debug.LogError("UI Manager could not create UI camera", gameObject);
        
        //Setup ez gui
        UIManager.instance.ReplaceCamera(0, cam);
        UIManager.instance.rayCamera = cam; 
        
        //instantiate guis
        if(CreateMenus)
        {
            if(GUIResourcesToInstantiate != null)
            {
                for(int i=0; i<GUIResourcesToInstantiate.Length;i++)
                {
                    string resourceName = GUIResourcesToInstantiate[i];
                    
                    if(!string.IsNullOrEmpty(resourceName))
                    {
                        //don't show full game hud for tutorial
                        if(!BsGame.InstanceExists || !BsGame.Instance.HideUI || resourceName.Contains("BSGestures"))
                        {
                            GameObject guiObj = LoadGUIResource(resourceName, guiNode);
                            
                            if(guiObj == null)
                                Debug.LogError("UI Manager could not load GUI Prefab Resource " + resourceName, gameObject);
                        }
                    }
                }
            }
            
            //set default feedback material on all game buttons
            //Do it here after prefabs have been loaded so prefab changes to materials are overridden
            if(BsGame.InstanceExists)
            {
                // Passing true includes inactive children, so buttons on hidden screens also get
                // the default click sound.
                UIButton[] buttons = guiNode.GetComponentsInChildren<UIButton>(true);
                UIStateToggleBtn[] stateButtons = guiNode.GetComponentsInChildren<UIStateToggleBtn>(true);
                UIButton3D[] buttons3d = guiNode.GetComponentsInChildren<UIButton3D>(true);
                BsGame.Instance.SetButtonsDefaultClickSound(buttons, stateButtons, buttons3d);
            }
        }
        
        Ready = true;
        
        //force garbage collection, garbage should now be settled
        System.GC.Collect();
    }
    
    void Update()
    {
        // Parents queued while this object was inactive are handed back to QueueMaterialRestore
        // now that Update runs and coroutines can start.
        if(pendingMaterialRestoreParents.Count > 0)
        {
            foreach(GameObject parent in pendingMaterialRestoreParents)
            {
                QueueMaterialRestore(parent);
            }
            
            pendingMaterialRestoreParents.Clear();
        }
        
        // Polls every frame for a show that ShowGUI held back.
        ShowCurrent();
        
        // The unpause waits for the leaving screen's transition, so the scene resumes only after
        // that transition ends; OnTransitionComplete runs right after.
        if(unPause && transitioningGUI != null && !transitioningGUI.IsTransitioning())
        {
            if(BsSceneController.InstanceExists)
            {
                BsSceneController.Instance.SetPaused(false, true, true);
            }
            
            if(transitioningGUI.OnTransitionComplete != null)
            {
                transitioningGUI.OnTransitionComplete();
            }
            
            unPause = false;
        }
    }
    
    /// <summary>
    /// Resolves the name to a quality-specific asset path and instantiates it under guiNode. It
    /// then initialises the root BsGUI, or every BsGUI among its children (inactive ones included)
    /// when the root has none. Returns null if instantiation fails.
    /// </summary>
    private GameObject LoadGUIResource(string name, GameObject guiNode)
    {
        string path = SyberioUtils.GetAssetPathForIdealQuality(name, false, false);
        
        GameObject gui = SyberioPersistentPrefabFactory.InstantiatePrefab(path, guiNode, true);
        
        if(null != gui)
        {    
            BsGUI guiComponent = gui.GetComponent<BsGUI>();
            if(guiComponent != null)
            {
                InitGUI(guiComponent);
            }
            else
            {
                foreach(BsGUI child in gui.GetComponentsInChildren<BsGUI>(true))
                {
                    InitGUI(child);
                }
            }
        }
        
        return gui;
    }
    
    private void InitGUI(BsGUI gui)
    {
        // Only screens that report IsRegistered are initialised.
        if(gui.IsRegistered)
        {
            gui.Init();
        }
    }
    
    public void RegisterGUI(BsGUI gui)
    {
        // The first registration wins; a later screen with the same name stays out of the
        // dictionary.
        if(!guis.ContainsKey(gui.name))
        {
            guis.Add(gui.name, gui);
        }
    }
    
    /// <summary>
    /// With dontShowIfAlreadyVisible (the default), a screen that is already visible is left alone
    /// and no state changes. Otherwise the current screen is hidden, becomes PreviousGUI, and gui
    /// becomes current.
    /// </summary>
    public void ShowGUI(BsGUI gui, bool waitForTransition=true, bool dontShowIfAlreadyVisible=true)
    {
        if(null == gui) return;
        
        if(dontShowIfAlreadyVisible && gui.IsVisible)
        {
            Log("Not showing GUI: " + gui.name
                + ": dontShowIfAlreadyVisible: " + dontShowIfAlreadyVisible
                + " IsGUIVisible" + IsGUIVisible(gui));
            return;
        }
        
        BsGUI prev = CurrentGUI;
        CurrentGUI = gui;
        // Showing the current screen again keeps PreviousGUI as it was, so HideGUI still returns
        // to the older screen.
        if(prev != CurrentGUI)
            PreviousGUI = prev;
        
        if(prev != null)
            prev.Hide(false);
        
        // Opening a pausing screen pauses now and cancels any pending unpause. Leaving a pausing
        // screen for a non-pausing one schedules the unpause for Update once prev finishes its
        // transition.
        if(CurrentGUI.ShouldPause)
        {
            unPause = false;
            
            if(BsSceneController.InstanceExists)
            {
                BsSceneController.Instance.SetPaused(true, true, false);
            }
        }
        else if(prev != null && prev.ShouldPause)
        {
            unPause = true;
            transitioningGUI = prev;
        }
        
        // Shows at once when there is nothing to wait for or the caller opts out; otherwise
        // ShowCurrent shows it later. Example: with A visible, ShowGUI(B) hides A, and B appears
        // on the first Update where A.IsTransitioning() is false.
        if(PreviousGUI == null || !waitForTransition)
        {
            Log("Attempting to show current gui");
            CurrentGUI.Show();
            showCurrent = false;
        }
        else
        {
            showCurrent = true;
        }
    }
    
    /// <summary>
    /// Hides every registered screen with Hide(true), then turns the whole GUI node off and on, so
    /// all objects under it end active. CurrentGUI is cleared; PreviousGUI and the pending show and
    /// unpause flags are left untouched.
    /// </summary>
    public void HideAllGUIs()
    {   
        foreach(KeyValuePair<string, BsGUI> kvp in guis)
        {
            if(null != kvp.Value)
                kvp.Value.Hide(true);
        }
            
        guiNode.SetActiveRecursively( false );
        guiNode.SetActiveRecursively( true );
        CurrentGUI = null;
    }
    
    public void HideGUI(BsGUI gui, bool showPrevious=true)
    {
        // Only the current screen can be hidden; any other call is logged and ignored.
        if(CurrentGUI != gui)
        {
            Debug.LogWarning("BsGUIMAnager: Hiding a gui that is not the current one");
            return;
        }
        
        if(showPrevious && PreviousGUI != null && PreviousGUI != CurrentGUI)
        {   
            Log("Showing GUI: " + PreviousGUI.name);
            // ShowGUI makes the screen being hidden PreviousGUI, so repeated HideGUI calls switch
            // back and forth between the two screens.
            ShowGUI(PreviousGUI);
        }
        else if(CurrentGUI != null)
        {
            CurrentGUI.Hide(false);
            
            // Closing a pausing screen with nothing to return to schedules the unpause for when
            // its transition ends.
            if(CurrentGUI.ShouldPause)
            {
                unPause = true;
                transitioningGUI = CurrentGUI;
            }
            
            CurrentGUI = null;
            showCurrent = false;
        }
        
        
    }
    
    public void ShowCurrent()
    {
        if(showCurrent)
        {
            // Shows the held-back screen once there is no PreviousGUI, or once PreviousGUI has
            // stopped transitioning while a current screen exists.
            if(PreviousGUI == null || (!PreviousGUI.IsTransitioning() && CurrentGUI != null))
            {
                Log("Showing current gui: " + CurrentGUI.name);
                
                CurrentGUI.Show();
                
                showCurrent = false;
            }
        }    
    }
    
    public void HideCurrentGUI(bool showPrevious=true)
    {
        if(CurrentGUI != null)
            HideGUI(CurrentGUI, showPrevious);
    }
    
    /// <summary>
    /// Reports the visibility of the registered screen found under gui's name; a screen that is not
    /// registered counts as not visible.
    /// </summary>
    private bool IsGUIVisible(BsGUI gui)
    {
        if(guis.TryGetValue(gui.name, out gui))
        {
            if(null != gui)
                return gui.IsVisible;
        }
        
        return false;
    }
    
    public bool HasGUI(BsGUI gui)
    {
        return guis.ContainsKey(gui.name);
    }
    
    public void QueueMaterialRestore(GameObject parent)
    {
        // Coroutines cannot start on an inactive GameObject, so while this one is inactive the
        // parent is parked until Update runs again.
        if(gameObject.active)
        {
            StartCoroutine(DelayedMaterialRestore(parent));
        }
        else
        {
            pendingMaterialRestoreParents.Add(parent);
        }
    }
    
    /// <summary>
    /// Waits one frame, then restores the material of every active SpriteRoot under parent.
    /// </summary>
    public IEnumerator DelayedMaterialRestore(GameObject parent)
    {
        yield return null;
        
        foreach(SpriteRoot sprite in parent.GetComponentsInChildren<SpriteRoot>())
        {
            sprite.RestoreMaterial();
        }
    }
    
    /// <summary>
    /// Static so any class can call it; prints only while the manager exists and logUIEvents is on.
    /// </summary>
    public static void Log(object msgObj, UnityEngine.Object refObj=null)
    {
        if(InstanceExists && Instance.logUIEvents)
        {
            if(null == refObj)
                Debug.Log(msgObj.ToString());
            else
                Debug.Log(msgObj.ToString(), refObj);
        }
    }
    
    public void AddStateModifier(UIStateModifier modifier)
    {
        // The IsAddedToGuiManager flag keeps each modifier in the list at most once; notification
        // state is re-evaluated even when nothing changed.
        if(!modifier.IsAddedToGuiManager)
        {
            stateModifiers.Add(modifier);
            modifier.IsAddedToGuiManager = true;
        }
        
        UpdateStateModifiers();
    }
    
    public void RemoveStateModifier(UIStateModifier modifier)
    {
        if(modifier.IsAddedToGuiManager)
        {
            stateModifiers.Remove(modifier);
            modifier.IsAddedToGuiManager = false;
        }
        
        UpdateStateModifiers();
    }

    /// <summary>
    /// Passes the combined veto to the dialog and bar singletons. When allowed, each tries to show
    /// a delayed notification; when blocked, each cancels a pending one.
    /// </summary>
    public void UpdateStateModifiers()
    {
        if(BsMessageDialog.InstanceExists)
        {
            if(CanShowNotificationDialogs)
            {
                BsMessageDialog.Instance.TryShowUnlockNotificationDelayed();
            }
            else
            {
                BsMessageDialog.Instance.CancelShowUnlockNotificationDelayed();
            }
        }
        
        if(NotificationBar.InstanceExists)
        {
            if(CanShowNotificationBar)
            {
                NotificationBar.Instance.TryShowNotificationDelayed();
            }
            else
            {
                NotificationBar.Instance.CancelShowNotificationDelayed();
            }
        }
    }

    public delegate void CallWhenDone();
    
    /// <summary>
    /// Implemented by anything that can suppress notifications; Add and RemoveStateModifier set
    /// IsAddedToGuiManager.
    /// </summary>
    public interface UIStateModifier
    {
        bool CanShowNotificationBar{get;}
        bool CanShowNotificationDialogs{get;}
        bool IsAddedToGuiManager{get;set;}
    }
}
