/*
 * Shows blob shadow meshes only when platform quality allows blob shadows; setting
 * QualitySettingsOverride makes TurnOn and TurnOff leave the meshes as they are.
 */
using UnityEngine;

public class BsBlobShadowController : SyberioBlobShadowController
{
	public bool QualitySettingsOverride = false;

    protected override void Start()
    {
        base.Start();

		if( PlatformQualitySettings.AllowedCharacterShadowMode != CharacterShadowMode.Blob )
		{
			TurnOff();
		}
    }

    public void TurnOn()
    {
		if( !QualitySettingsOverride )
		{
			EnableMeshes( true );
		}
    }

    public void TurnOff()
    {
		if( !QualitySettingsOverride )
		{
			EnableMeshes( false );
		}
    }
}
