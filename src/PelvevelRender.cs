/*
 * Builds a matrix for each render that maps this object's geometry into the baked shadow texture's
 * 0..1 space, and sets it as "_SMMatrix" on every non-null material of the renderer. The material
 * list and the projection taken from the PelvevelCreator singleton are cached on the first render
 * after the list empties. Start and OnDisable clear the list so it is rebuilt.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("PelveVel (TM)/PelveVel renderer")]
[ExecuteInEditMode]
public class PelvevelRender : MonoBehaviour
{
    Matrix4x4 scaleOffset = Matrix4x4.identity;
    Matrix4x4 preCalcMat = Matrix4x4.identity;
    bool useMatrixScale = true;

    #region Material Pass & Shader Shortcuts

    List<Material> validMaterials = new List<Material>();
    #endregion

    #region MonoBehaviour Methods

    void Awake()
    {
        
        enabled = true;
    }

    void Start()
    {
        validMaterials.Clear();
    }

    void OnDisable()
    {
        validMaterials.Clear();
    }

    #endregion

    public void InitForRender(Material[] matList)
    {
        // Skinned meshes skip the renderer's matrix and use only position and rotation.
        useMatrixScale = GetComponent(typeof(SkinnedMeshRenderer)) != null ? false : true;

        // Maps clip range -1..1 to 0..1 in x and y: x = -1 gives 0.5*-1+0.5 = 0, and x = 1 gives
        // 1.
        scaleOffset.SetTRS(new Vector3(0.5f, 0.5f, 0f), Quaternion.identity, new Vector3(0.5f, 0.5f, 0.5f));
		// Requires PelvevelCreator.Instance to exist; otherwise this throws.
		preCalcMat = scaleOffset * PelvevelCreator.Instance.WorldCamProj;
        validMaterials.Clear();
        for ( int i = 0; i < matList.Length; ++i )
        {
            Material mat = matList[i];
            if (mat != null)
            {
                validMaterials.Add(mat);
            }
        }
    }

    void Update()
    {
        // disable when the singleton dies, or kill instance 
        if (PelvevelCreator.Instance == null || PelvevelCreator.Instance.Disabled)
            enabled = false;
    }




	void OnWillRenderObject()
	{
        // If every material is null, the list stays empty and init runs again on each render.
        if (validMaterials.Count == 0)
        {
            InitForRender(renderer.materials);
        }
        Matrix4x4 matrix;
        // calculate depending on what component is here
        if (!useMatrixScale)   //for skinned meshes - because matrixScale doesn't work in skinned meshes
        {
            // Unit scale leaves the transform's scale out of the matrix.
            Matrix4x4 skinMat = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
            matrix = (preCalcMat * skinMat);
        }
        else //renderers
        {
            matrix = (preCalcMat * renderer.localToWorldMatrix);
        }

        // set matrix for all materials in the renderer
        for ( int i = 0; i < validMaterials.Count; ++i )
        {
            validMaterials[i].SetMatrix("_SMMatrix", matrix);
        }
    }
}
