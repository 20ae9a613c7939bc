/*
 * Runs one gesture challenge at a time on the UI camera and reports the result through a callback.
 * Start loads the gesture library and adds a reversed copy of each of the first 32 gestures, so a
 * stroke can be traced in either direction. DoGesture arms the handler. Update then turns mouse or
 * touch input into samples for the library, and draws the trail through the camera's
 * GestureLineController. Complete ends the challenge, either when the stroke limit is reached,
 * when time runs out, or through Cancel.
 */
using System;
using System.Collections.Generic;
using P31RestKit;
using UnityEngine;

public partial class BSGestureHandler : SyberioExplicitSingletonComponent<BSGestureHandler>
{
	public float DistanceFromCamera;
	
	FMLGestureLibary gestureLibrary = new FMLGestureLibary();
	
	GestureLineController _lines;
	
	public void Start(){
		UICamera = GameObject.FindGameObjectWithTag("UICamera").camera;
		
		TextAsset file = (TextAsset)Resources.Load("Gestures/gestures", typeof(TextAsset));
		gestureLibrary.DeserializeFromString(file.text);
		
		// Each reversed copy gets the id i + 32, so Update can test shape n against both n and n +
		// 32 and accept either drawing direction.
		int offset = 32;
		for (int i=0; i<offset; i++){
			FMLGestureTestDSP test = gestureLibrary[i];
			gestureLibrary.AddGestureTest(i + offset, FMLGestureLibary.ReverseGesture(test.GetGesture()), test.AngleThreshold, test.MaxStrikes);
		}
		
		SpriteBase[] sprites = GetComponentsInChildren<SpriteBase>();
		foreach( SpriteBase sprite in sprites ) {
			sprite.SetCamera(UICamera);
		}
		
		// Parenting to the UI camera at local zero makes this object follow the camera.
		transform.parent = UICamera.transform;
		transform.localPosition = Vector3.zero;
	}
	
	public GestureShape CurrentShape { get; private set; }
	
	public bool Showing { get; private set; }
	
	public bool ReadyToTrace { get; private set; }
	
	GestureLineController GestureLines {
		get {
			// The controller is fetched lazily and cached; it stays null until UICamera has been
			// set in Start.
			if (_lines == null && UICamera != null){
				_lines = UICamera.GetComponent<GestureLineController>();
			}
			
			return _lines;
		}
	}
	
	private static List<Vector2>[] Templates;

    Collider ConstrainCollider;
    bool ConstrainSuccess;

    public delegate void GestureDelegate(GestureSuccessType Success, GestureShape Shape);
    GestureDelegate CompleteCallback;

    UnityEngine.Camera UICamera;

    Vector3[] CurrentShapeTemplateScaled;
    KDTree CurrentShapeTree;

    float StartTime;
    float CurrentShapeTimeLimit;

    public float TimeLimit
    {
        get
        {
            return CurrentShapeTimeLimit;
        }
    }

    public float TimeLeft
    {
        get
        {
            // A limit of zero or less, such as DoGesture's default of -1, means no time limit and
            // reports zero time left.
            if (CurrentShapeTimeLimit > 0f)
            {
                return CurrentShapeTimeLimit - (Time.realtimeSinceStartup - StartTime);
            }
            else
            {
                return 0f;
            }
        }
    }

    public float PercentageTimeLeft
    {
        get
        {
            if (CurrentShapeTimeLimit > 0f)
            {
                // For example, with a limit of 4 seconds and 1 second elapsed, TimeLeft is 3 and
                // this returns 0.75.
                return TimeLeft / CurrentShapeTimeLimit;
            }
            else
            {
                return 0f;
            }
        }
    }

    int CurrentShapeTouchLimit;
    int TouchCount;

    bool mouseDown;
    bool firstFrame;

    public void Update()
    {
        if (!Showing && !ReadyToTrace) return;

        // The first Update after DoGesture returns early, so input from the frame that started the
        // gesture is ignored.
        if (firstFrame)
        {
            firstFrame = false;
            return;
        }
		
		Vector2 worldPos;
		Vector3 screenPos;

        if ((Input.GetMouseButtonDown(0) || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began)) && TouchCount < CurrentShapeTouchLimit)
        {
            // Without a constraint collider any press starts a stroke; otherwise the press must
            // hit the collider within 5 units of the camera.
            ConstrainSuccess = ConstrainCollider == null;

			GetTouchPosition(out worldPos, out screenPos);

            RaycastHit hit;

            if (ConstrainSuccess || ConstrainCollider.Raycast(UICamera.ScreenPointToRay(screenPos), out hit, 5f))
            {
                mouseDown = true;

                if (GestureLines != null)
                {
                    // Only the first stroke of a gesture passes true here.
                    GestureLines.StartGestureLine(-1, TouchCount == 0 ? true : false, screenPos);
                }
				
				// The library only checks the requested shape and its reversed twin.
				int[] tests = new int[]{(int)CurrentShape, (int)CurrentShape + 32};
				gestureLibrary.BeginTouch(worldPos, tests);
				
            }
        }
        else if (mouseDown && (Input.GetMouseButtonUp(0) || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Ended)))
        {
            mouseDown = false;
			// A stroke counts only when it ends; with the limit of 1 set in DoGesture, the first
			// release ends the gesture below.
			TouchCount++;
        }
        
        if (mouseDown)
        {
			GetTouchPosition(out worldPos, out screenPos);
			gestureLibrary.AddTouchSample(worldPos);
            

            if (GestureLines != null)
            {
                GestureLines.UpdatePosition(screenPos, UICamera);
            }
        }
		
		int winner;
        if (TouchCount >= CurrentShapeTouchLimit)
        {

            if (gestureLibrary.GetFirstCompleteMatch(out winner))
            {
                Complete(GestureSuccessType.Success);
            }
            else
            {
                Complete(GestureSuccessType.Fail);
            }

        }
        else if (Time.realtimeSinceStartup > StartTime + CurrentShapeTimeLimit && CurrentShapeTimeLimit > 0)
        {
            if (!gestureLibrary.GetFirstCompleteMatch(out winner))
            {
                Complete(GestureSuccessType.TimeOut);
            }
            else
            {
                Complete(GestureSuccessType.Success);
            }
        }
    }

    public void Cancel(bool FireCallback = true)
    {
        if (!Showing) throw new InvalidOperationException("We're not showing a gesture");

        // Clearing the callback first means Complete runs without notifying anyone.
        if (!FireCallback) CompleteCallback = null;

        Complete(GestureSuccessType.Fail);
    }

    public void DoGesture(GestureShape gestureToTest, float TimeLimit = -1, GestureDelegate OnComplete = null, Collider ConstrainShape = null)
    {
        Debug.Log("Doing gesture " + gestureToTest);
        if (Showing) throw new InvalidOperationException("We're already showing a gesture");

        Showing = true;
        CompleteCallback = OnComplete;
        ConstrainCollider = ConstrainShape;
        CurrentShape = gestureToTest;
        // Clearing the active tests means a match from an earlier gesture can't satisfy this one
        // before a new touch begins.
        gestureLibrary.Reset();

        CurrentShapeTimeLimit = TimeLimit;
        CurrentShapeTouchLimit = 1;

        TouchCount = 0;
        mouseDown = false;

        StartTime = Time.realtimeSinceStartup;

        firstFrame = true;
    }

    private void Complete(GestureSuccessType Success)
    {
        if (GestureLines != null)
        {
            GestureLines.FadeOutGestureLines();
        }

        Showing = false;
		
		// A global game setting can turn every result, including Fail and TimeOut, into Success.
		if (SyberioGame.InstanceExists && BsGame.Instance.alwaysPassGestures)
        {
            Success = GestureSuccessType.Success;
        }

        if (CompleteCallback != null)
        {
            CompleteCallback(Success, CurrentShape);
        }
    }

}
