/*
 * Runs on a camera and drives every DistanceFadeInOut in the scene. Awake resolves the layer
 * names, copies the camera's 32 per-layer cull distances and overrides the distance for the shadow
 * plane layer. Start gathers all fade objects into a static array, nulling those already
 * registered as dynamic so that none is processed twice. In each OnPreCull the static entries are
 * processed first, then the dynamic list, against this camera with a base visibility of 1. Both
 * lists are static and are shared by every manager instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DistanceFadeManager : MonoBehaviour
{	
	public string cullLayerName = "Culled";
	public string shadowPlaneLayerName = "ShadowPlane";
	
	public float shadowPlaneCullDistance = 20.0f;
	
	private int cullLayer;
	private int shadowPlaneLayer;
	
	float[] newCullDistances = null;
	
	static DistanceFadeInOut[] staticFadeObjList = null;
	static List<DistanceFadeInOut> dynamicFadeObjList = new List<DistanceFadeInOut>();
	
	public int ShadowPlayerLayer
	{
		get { return shadowPlaneLayer; }
	}

	void Awake()
	{
		cullLayer = LayerMask.NameToLayer( cullLayerName );
		
		if( camera == null )
		{
			Debug.LogError("DistanceFadeManager Component set on a GOB that IS NOT a Camera... bad!");
			enabled = false;
			return;
		}
		
		shadowPlaneLayer = LayerMask.NameToLayer( shadowPlaneLayerName );
		
		// Unity cameras hold one cull distance per layer, 32 in total. The array is copied so that
		// only the shadow plane entry differs.
		newCullDistances = new float[32];
		for( int ii = 0; ii < 32; ++ii )
		{
			newCullDistances[ii] = camera.layerCullDistances[ii];
		}
		SetCullDistances();
	}
	
	void Start()
	{
		staticFadeObjList = (DistanceFadeInOut[]) FindObjectsOfType( typeof (DistanceFadeInOut) );
		
		for( int ii = 0; ii < staticFadeObjList.Length; ++ii )
		{
			// Objects registered through AddDynamicObject before this Start are skipped here and
			// reached only through the dynamic list.
			if( dynamicFadeObjList.Contains( staticFadeObjList[ii] ) )
			{ staticFadeObjList[ii] = null; }
		}
	}
	
	public void SetCullDistances()
	{
		newCullDistances[shadowPlaneLayer] = shadowPlaneCullDistance;
		camera.layerCullDistances = newCullDistances;
	}
	
	/// <summary>
	/// A null argument is ignored by both the add and the remove.
	/// </summary>
	public static void AddDynamicObject( DistanceFadeInOut obj )
	{
		if( obj != null )
		{ dynamicFadeObjList.Add( obj ); }
	}
	
	public static void RemoveDynamicObject( DistanceFadeInOut obj )
	{
		if( obj != null )
		{ dynamicFadeObjList.Remove( obj ); }
	}
	
	private void ProcessObject( DistanceFadeInOut fadeObj )
	{
		// Objects whose game object is inactive are skipped, so their fade state stays as it was
		// when last processed.
		if( fadeObj != null && fadeObj.transform.gameObject.active )
		{
			fadeObj.ProcessFadeObject( transform.camera, 1.0f, cullLayer );
		}
	}

	void OnPreCull()
	{
		if( staticFadeObjList != null )
		{
			for( int ii = 0; ii < staticFadeObjList.Length; ++ii )
			{
				if( staticFadeObjList[ii] != null )
				{ ProcessObject( staticFadeObjList[ii] ); }
			}
		}
		
		for( int ii = 0; ii < dynamicFadeObjList.Count; ++ii )
		{
			ProcessObject( dynamicFadeObjList[ii] );
		}
	}
}
