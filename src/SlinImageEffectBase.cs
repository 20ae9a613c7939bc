using UnityEngine;

// Image effect base holding a material set in the inspector
[AddComponentMenu("")]
[RequireComponent(typeof(Camera))]
public class SlinImageEffectBase : MonoBehaviour
{
	public Material material;
	
	/// <summary>
	/// The component turns itself off when the device cannot run image effects, so subclasses that
	/// override Start should call this one.
	/// </summary>
	protected virtual void Start() {
        // Disable if we don't support image effects
        if (!SystemInfo.supportsImageEffects) 
		{
            enabled = false;
            return;
        }
	}
}
