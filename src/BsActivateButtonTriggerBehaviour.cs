/*
 * When the trigger fires, updates the active and interacted flags of each listed 3D button
 * according to the two change modes. It then stores the flags back on the button and refreshes the
 * button's state from them; null entries are skipped.
 */
using UnityEngine;

[AddComponentMenu( "Syberio/Triggers/Activate Button Trigger Behaviour" )]
public class BsActivateButtonTriggerBehaviour : BsTriggerBehavior 
{
    public Bs3DButtonActivateController[] Buttons;
	/// <summary>
	/// Each field is a change mode applied through SyberioUtils.SetBool. setInteracted has no
	/// initializer, so it takes the enum's first value.
	/// </summary>
	public SyberioUtils.BoolFlagChangeMode setActive      = SyberioUtils.BoolFlagChangeMode.True;
	public SyberioUtils.BoolFlagChangeMode setInteracted;

    public override void OnTriggerActivated()
    {
        if( Buttons != null )
        {
            foreach( Bs3DButtonActivateController button in Buttons )
            {
                if( button != null )
                {
                    var settings = button.serializableButtonSettings;

                    // SetBool yields each flag's new value from its current value and the chosen
                    // change mode.
                    settings.isActive            = SyberioUtils.SetBool( settings.isActive         , setActive );
                    settings.hasPlayerInteracted = SyberioUtils.SetBool( settings.hasPlayerInteracted, setInteracted );

                    // The settings are stored first, and SetActive then reads the flags back from
                    // the button, so it is driven by the state the button actually holds.
                    button.SetSerializableState( settings );
                    button.SetActive( button.serializableButtonSettings.isActive, button.serializableButtonSettings.hasPlayerInteracted );
                }
            }
        }
    }
}
