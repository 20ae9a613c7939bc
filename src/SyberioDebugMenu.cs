/*
 * Unity debug menu component holding display settings, plus a section interface and a helper that
 * draws one collapsible IMGUI section. Pressing the helper's Show/Hide button clears its stored
 * output and flips visibility; the output text is labelled only while the section is shown and
 * non-empty.
 */
using System;
using UnityEngine;

[AddComponentMenu("Syberio/Debug/Debug Menu")]
public class SyberioDebugMenu : SyberioExplicitSingletonComponent<SyberioDebugMenu> {

		public interface Section{
				void OnDebugMenuGui();
				void OnDebugInfoGui();
		}

		[Serializable]
		public class SectionHelper{		
				public string SectionName;
				public bool ShowSection;
				public string DebugOutput;

				public SectionHelper( string sectionName ){ SectionName = sectionName; }
				/// <summary>
				/// Uses GUILayout, so it must run inside an OnGUI pass; it returns the visibility
				/// after any toggle, so a caller can draw section content only when true.
				/// </summary>
				public bool OnDebugMenuGui(){
						if ( GUILayout.Button( (ShowSection ? "Hide " : "Show ") + SectionName ) ){
								// Output from before a toggle is discarded, so a reopened section
								// shows no text until DebugOutput is set again.
								DebugOutput = String.Empty;
								ShowSection = !ShowSection; 
						}

						if ( ShowSection && !String.IsNullOrEmpty( DebugOutput ) )
								GUILayout.Label( DebugOutput );

						return ShowSection;
				}

		}


    public                                      bool AllowDebug;          
    public                                      bool ShowToggle = true;
    public                                      Vector2 TogglePos = new Vector2( 25f, -25f );
    public                                      bool DebugMenuOnRight = false;
    public                                      float DebugMenuWidth = 300f;
    
}
