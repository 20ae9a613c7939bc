/*
 * A singleton that creates an instantiated copy of the shader named ShaderName with maximumLOD set
 * to NewMaxLOD. The copy is made at Awake, and again on demand through ShaderCopy when no copy
 * exists.
 */
using UnityEngine;

public class BsUIGreyscaleManager : SyberioExplicitSingletonComponent<BsUIGreyscaleManager>
{
    public string ShaderName;
    public int NewMaxLOD;

    Shader _shaderCopy;

    public Shader ShaderCopy
    {
        get
        {
            // If the shader was not found, the copy stays null, so every access retries and logs
            // the error again.
            if (_shaderCopy == null)
            {
                MakeShaderCopy();
            }

            return _shaderCopy;
        }
    }

    public override void Awake()
    {
        base.Awake();
        MakeShaderCopy();
    }

    void MakeShaderCopy()
    {
        Shader originalShader = Shader.Find(ShaderName);
        if (originalShader != null)
        {
            // The LOD change is applied to the instantiated copy rather than to the shader that
            // Find returned.
            _shaderCopy = (Shader)Instantiate(originalShader);
            _shaderCopy.maximumLOD = NewMaxLOD;
        }
        else
        {
            Debug.LogError("Couldn't find shader to copy. Does it need to be in a Resources folder?");
        }
    }
}
