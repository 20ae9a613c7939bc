using UnityEngine;
using System.Threading;
using System.IO;

[System.Serializable]
public class LightmapDataArray
{
	// Lightmap Textures
	public Texture2D[] texture;
	
	// Filename of the LightProbes to swap to
	public string lightProbeFile;
}

[System.Serializable]
public class LightProbeCoefficients
{
	public float[] coefficients;
}

public class LightmapDataController : MonoBehaviour
{
	private const string LightProbePath = "/LightProbeData/";
	private const string LightProbeFilename = "output.bytes";
	
	// Use this to lock the lightmap swapping during the photo shoot (keeps the screenshots consistent)
	public bool DisableLightmapSwaps = false;		

	// Tools for use in unity IDE
	public bool ShowSaveProbes;
	public bool ShowSwapLightmaps = false;

	public LightmapDataArray[] lightmapSet;				// Set of lightmaps and lightProbes for swapping

	// LightMap Swapping Data
	private float swapTime;
	
	// Original Data
	private LightmapData[] originalLMDataSet;
	
	// Replacement Lightmap Data
	private LightmapData[][] lmDataSets;
	
	// Original LightProbes
	private float[] originalLPCoefficients;

	// Replacement LightProbes
	private LightProbeCoefficients[] lpCoefficients;
	
	void Start()
	{
		originalLMDataSet = LightmapSettings.lightmaps;
		originalLPCoefficients = GetLightProbeCoefficients();
		
		if(lightmapSet.Length > 0)
		{		
			// Construct Lightmap Data Sets
		    lmDataSets = new LightmapData[lightmapSet.Length][];		// How many lighting sets
			for(int i = 0; i < lmDataSets.Length; i++)
			{
		    	lmDataSets[i] = new LightmapData[lightmapSet[i].texture.Length];	// How many textures in the set
				for(int j = 0; j < lmDataSets[i].Length; j++)
				{
					lmDataSets[i][j] = new LightmapData();
					lmDataSets[i][j].lightmapFar = lightmapSet[i].texture[j];
					lmDataSets[i][j].lightmapNear = null;
				}
			}

			// Construct Light Probe Data Sets
			lpCoefficients = new LightProbeCoefficients[lightmapSet.Length];
			for(int i = 0; i < lpCoefficients.Length; i++)
			{
		    	lpCoefficients[i] = new LightProbeCoefficients();
				lpCoefficients[i].coefficients = LoadLightProbes(lightmapSet[i].lightProbeFile);
			}
		}
	}
	
	void OnDestroy()
	{
		SetLightmapSet(-1, 0);
	}
	
	void Update()
	{
		if(SyberioGame.Paused == true)
		{
			return;
		}
		
		if(swapTime > 0)
		{
			swapTime -= Time.deltaTime;
			if(swapTime <= 0)
			{
				swapTime = 0;
				
				SetLightmapSet(-1, 0);
			}
		}
	}
	
	/*******************
	 *   Utilities	   * 
	 *******************/
	public void SetLightmapSet(int setIndex, float time)
	{
		if(DisableLightmapSwaps == true)
		{
			return;
		}

		if(setIndex == -1)
		{
			LightmapSettings.lightmaps = originalLMDataSet;
			
			SetLightProbeCoefficients(originalLPCoefficients);
		}
		else
		{
			if(lmDataSets != null && setIndex < lmDataSets.Length)
			{
				LightmapSettings.lightmaps = lmDataSets[setIndex];
				
				if(lpCoefficients != null && lpCoefficients[setIndex] != null &&
				   lpCoefficients[setIndex].coefficients != null)
				{
					float[] currentLPCoeff = GetLightProbeCoefficients();
					
					// If the coefficients are the same length, then swap
					if(currentLPCoeff != null &&
					   lpCoefficients[setIndex].coefficients.Length == currentLPCoeff.Length)
					{
						SetLightProbeCoefficients(lpCoefficients[setIndex].coefficients);
					}

				}
				
				// Set time limit for returning to original lightmap
				swapTime = time;
			}
		}
	}	
	
	//
	// saving the light probe coefficients
	// This gets the current light probe coefficients and writes them to the light probe data file
	//
	private void SaveLightProbes()
	{
		float[] coeff = GetLightProbeCoefficients();
		if(coeff != null && coeff.Length > 0)
		{
			string coeffString = null;
			
		    for(int i=0; i<coeff.Length; i++)
		    {
		        coeffString += coeff[i].ToString() + " ";
		    }
		    
			File.WriteAllText(Application.dataPath + "/StreamingAssets/LightProbeData/" + LightProbeFilename, coeffString);
		}
	}
	
	// returns an array of floats from an input data file
	private float[] LoadLightProbes(string filename)
	{
		if(string.IsNullOrEmpty(filename) == true)
		{
			return null;
		}

		// get the string from the file
		string fileStr;
		string path = "file://" + Application.dataPath + "/StreamingAssets";
		
		#if UNITY_IPHONE
		path = "file://" + Application.dataPath + "/Raw";
		#elif UNITY_ANDROID
		path = "jar:file://" + Application.dataPath + "!/assets";
		#endif
		
		string url = path + LightProbePath + filename + ".bytes";
		WWW www = new WWW(url);
		
		while(www.isDone == false)
		{
			System.Threading.Thread.Sleep(1);
		}
		
		if(string.IsNullOrEmpty(www.error) == false)
		{
			return null;
		}
		
		fileStr = www.text;

		// split it by the delimiter
        string[] stringSplit = fileStr.Split(' ');
        float[] coeff = null;

		// copy the resulting strings into the coefficient array
		float[] currentLPCoeff = GetLightProbeCoefficients();
		if(currentLPCoeff != null)
		{
			int coeffLen = currentLPCoeff.Length;
			int min = Mathf.Min (coeffLen, stringSplit.Length);
			
	        if(stringSplit != null && min > 0)
	        {
		        coeff = new float[coeffLen];
		        for(int i=0; i<min; i++)
		        {
		            float.TryParse(stringSplit[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out coeff[i]);
		        }
		        for(int i=min; i<coeffLen; i++)
		        {
		            coeff[i] = 0f;
		        }
			} 
		}
        
        return coeff;
	}

	// Get and Set the LightProbe Coefficients
	private float[] GetLightProbeCoefficients()
	{
		return LightmapSettings.lightProbes != null ?
				LightmapSettings.lightProbes.coefficients :
				null;
	}

	private void SetLightProbeCoefficients(float[] newCoeff)
	{
		if(LightmapSettings.lightProbes != null)
		{
			LightmapSettings.lightProbes.coefficients = newCoeff;
		}
	}
	
}
