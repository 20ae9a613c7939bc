/*
 * Renders sourceCamera once into an offscreen render texture of resWidth by resHeight, reads the
 * pixels into a texture, and writes them as a PNG in a screenshots folder beside the data folder.
 * The request flag, set by the key or by TakeHiResShot, is consumed in LateUpdate. The finally
 * block restores the camera's target and destroys the temporary objects even when a step throws.
 */
using UnityEngine;
using System.IO;
using System;

public class SyberioHiResScreenShots : MonoBehaviour 
{
	public Camera sourceCamera;
	
	bool takeHiResShot = false;
	
	public int resWidth = 2550; 
	public int resHeight = 3300;
	
	public KeyCode key = KeyCode.S;

	/// Get the name of a global (i.e. unity style) screen shot.
	public static string ScreenShotName(int width, int height)
	{
		// The name is stamped to the second, so two shots of the same size in one second share a
		// name and the later one replaces the earlier.
		return string.Format ("{0}/../screenshots/screen_{1}x{2}_{3}.png", Application.dataPath, width, height,
        System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
	}

	public void Start()
	{		
		if(null == sourceCamera)
			sourceCamera = camera;
	}
	
	public void TakeHiResShot()
	{
		takeHiResShot = true;
	}
	
	/// Only callable during late updates.
	void LateUpdate()
	{
		takeHiResShot |= Input.GetKeyDown(key);
		if (takeHiResShot) {
			RenderTexture scaleRt = null;
			Texture2D ss = null;
			RenderTexture oldRenderTexture = sourceCamera.targetTexture;
			
			try {
				scaleRt = new RenderTexture(resWidth,resHeight,24);
				scaleRt.Create();
				sourceCamera.targetTexture = scaleRt;

				ss = new Texture2D(resWidth,resHeight, TextureFormat.RGB24, false );
				sourceCamera.Render();
				// ReadPixels copies from whichever RenderTexture is active, so the render texture
				// must be made active before the read.
				RenderTexture.active = scaleRt;
				ss.ReadPixels(new Rect(0,0,resWidth,resHeight), 0, 0);

				byte[] bytes = ss.EncodeToPNG();
				string filename = ScreenShotName(resWidth, resHeight);
				Directory.CreateDirectory(Path.GetDirectoryName(filename));
				File.WriteAllBytes(filename, bytes);
				Debug.Log(string.Format("Took screenshot to: {0}", filename), this);
			
			} catch (Exception e) {
				Debug.LogError(string.Format("Failed taking screenshot with exception {0}", e.Message), this);
			} finally {
				sourceCamera.targetTexture = oldRenderTexture;
				if (null != scaleRt) {
					RenderTexture.active = null;
					Destroy(scaleRt);
				}
				if (null != ss) {
					Destroy(ss);
				}
			}
			
			takeHiResShot = false;
		}
	}	
}
