using JsonFx.Json;
using UnityEngine;
using P31RestKit;

public class GestureRecognition : MonoBehaviour
{

    private FMLGestureDSP curGesture;
    private Vector2[] gestureOut;
    private Vector2[] winnerGesture;
    private FMLGestureLibary library = new FMLGestureLibary();

    //HOW TO USE
    //1) Click and drag on whatever Mouse 0 is (trackpad, mouse if you have one, your iphone screen, etc)
    //   to draw gestures
    //2) As you're gesturing, that's being recorded and also being compared against top gestures in a library
    //3) As you lift your cursor (release mouse0), a red line is drawn, corresponding to your gesture
    //   You can see this after several frames of simulated verts/line rendering issues
    //4) If a gesture in the library matches your gesture, a green line will be drawn 10 frames or so 
    //    after you've released mouse0

    public void OnGUI()
    {
        // OnGUI can run several times per frame, so samples may be added more than once per frame.
        if (Input.GetMouseButton(0))
        {
            if (curGesture == null)
            {
                // The library and this sampler each keep their own DSP, so the drawn path and the
                // match use separate sample streams.
                library.BeginTouch((Vector2)Input.mousePosition);
                curGesture = new FMLGestureDSP(1.0f, 1.0f, 0.1f);
                curGesture.BeginGesture((Vector2)Input.mousePosition);
            }
            else
            {
                library.AddTouchSample((Vector2)Input.mousePosition);
                Vector2 newSample;
                curGesture.AddSample((Vector2)Input.mousePosition, out newSample);
            }
        }
        else
        {
            if (curGesture != null)
            {
                int gestureID;
                // The match is read before the new gesture is added below, so the stroke cannot
                // match its own copy.
                Debug.Log("WAS THERE ALREADY A GESTURE MATCH?: " + library.GetFirstCompleteMatch(out gestureID));
                Debug.Log("WINNER GESTURE ID: " + gestureID);

                if (gestureID != -1)
                {
                    winnerGesture = library.GetTestGesture(gestureID);
                }
                else
                {
                    winnerGesture = null;
                }

                gestureOut = curGesture.GetFullGesture();
                curGesture = null;

                //NOTE: this portion would normally be commented out, but is here to demonstrate our
                //ability to add to the gesture library in the the app without requiring a game restart
                //simulate adding more gestures
                library.AddGestureTest(Random.Range(0, 1000), gestureOut);

                Debug.Log(FMLGestureDSP.GetGestureDefinition(gestureOut));
            }
        }

        if (gestureOut != null)
        {

            Vector2 curPoint = Vector2.zero;
            foreach (Vector2 nextPointInArray in gestureOut)
            {
                // Samples are unit directions, so each drawn segment is one unit long, placed end
                // to end from the origin.
                Vector2 nextPoint = curPoint + nextPointInArray;
                Debug.DrawLine(new Vector3(curPoint.x, curPoint.y, 150), new Vector3(nextPoint.x, nextPoint.y, 150), Color.red);
                curPoint = nextPoint;
            }

        }

        if (winnerGesture != null)
        {

            Vector2 curPoint = Vector2.zero;
            foreach (Vector2 nextPointInArray in winnerGesture)
            {
                Vector2 nextPoint = curPoint + nextPointInArray;
                Debug.DrawLine(new Vector3(curPoint.x, curPoint.y, 150), new Vector3(nextPoint.x, nextPoint.y, 150), Color.green);
                curPoint = nextPoint;
            }

        }
    }

}
