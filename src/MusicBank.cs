using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;



/***********************************************
 ** Music Bank
 ** 
 ** Allows music tracks to be played and stopped on demand.
 ** Supports background music, by allowing individual tracks to either
 ** fade in/out, or to abruptly end when stopped.
 ** 
 ***********************************************/

[System.Serializable]
public class MusicTrack
{
	private float maxVolume = 1.0f;
	
	// ** publicly accessible
	public string trackName = string.Empty;
	
	public float fadeInTime;
	public float fadeOutTime;
	
	public GameObject audioObject;
	private float fadeSpeed = 0.0f;
	private bool fadingIn = false;
	private bool fadingOut = false;

	private SyberioAudioSource audioSource = null;
	
	public float Pitch 
	{ 
		get { return audioSource.Pitch; } 
		set { audioSource.Pitch = value; } 
	}
	public SyberioAudioSource Source { get { return audioSource; } }
	
	public bool HoldTrack {get; set; }
	
	/// <summary>
	/// Plays from an instantiated copy of audioObject placed under parent; returns false if either
	/// the prefab or its SyberioAudioSource is absent.
	/// </summary>
	public bool Initialise(Transform parent, bool Persist)
	{
		if (audioObject == null)
		{
			Debug.LogError("Music Bank: Unable to find audioObject for track: "+trackName);
			return false;
		}

		GameObject trackObject = UnityEngine.Object.Instantiate( audioObject ) as GameObject;	
		trackObject.transform.parent = parent;				
		
		
		if (Persist)
			UnityEngine.Object.DontDestroyOnLoad( trackObject );

		audioSource = trackObject.GetComponent( typeof(SyberioAudioSource) ) as SyberioAudioSource;

		if (audioSource == null)
		{
			Debug.LogError("Music Bank: Unable to find audioSource for track: "+trackName);
			return false;
		}
		
		return true;
	}
	
	public bool Play(List<MusicTrack> trackList )
	{
		if ( audioSource == null )
		{
			Debug.LogError("Music Bank: Attempting to play track '"+trackName+"' without a SyberioAudioSource" );
			return false;
		}

		if ( audioSource.audio == null )
		{
			Debug.LogError("Music Bank: Attempting to play track '"+trackName+"' without a UnityAudioSource" );
			return false;
		}
		

		if ( !audioSource.audio.isPlaying )
		{
			// The level the source had before this start is remembered as the fade-in target and
			// the level restored after a fade-out (its own level, before the category volume).
			maxVolume = audioSource.Volume;
			// force reset
			audioSource.audio.Play();
		
			
			// fade up
			if ( fadeInTime > 0 )
			{
				fadingIn = true;
				audioSource.Volume = 0;
				fadeSpeed = 1.0f / fadeInTime;
			}
			else
			{
				audioSource.Volume = maxVolume;
			}
					
			// Only a track that was not already playing is added, so a repeated Play never lists
			// it twice.
			trackList.Add( this );			
		}
		else
		{			
			// if track is fading out - push it back up to the original volume			
			if ( fadingOut )
			{
				fadingOut = false;
				// A track replayed during its fade-out climbs back from its current volume rather
				// than restarting.
				if ( fadeInTime > 0 )
				{
					fadingIn = true;
					fadeSpeed = 1.0f / fadeInTime;
				}
				else
				{
					audioSource.Volume = maxVolume;
				}
			}
		}
		
		return true;
	}

	public bool Pause()
	{
		if ( audioSource.audio.isPlaying )
		{
			audioSource.audio.Pause();
			return true;
		}

		// not playing
		return false;
	}

	public bool Resume()
	{
		if ( audioSource == null )
		{
			Debug.LogError("Music Bank: Attempting to play track '"+trackName+"' without a SyberioAudioSource" );
			return false;
		}

		if ( audioSource.audio == null )
		{
			Debug.LogError("Music Bank: Attempting to play track '"+trackName+"' without a UnityAudioSource" );
			return false;
		}

		if ( !audioSource.audio.isPlaying )
		{
			// resume from pause
			audioSource.audio.Play();
		}
		
		return true;
		
	}
	
	public bool Stop(List<MusicTrack> trackList, float overrideFadeOutTime = -1.0f )
	{
		fadingIn = false;
		
		// A second Stop during a fade-out, or one with no fade time, stops at once. A positive
		// override takes precedence over fadeOutTime.
		if ( !fadingOut && ( fadeOutTime > 0.0f || overrideFadeOutTime > 0 ) && audioSource != null )
		{
			if ( overrideFadeOutTime > 0.0f )
			{
				fadeSpeed = 1.0f/ overrideFadeOutTime;
			}
			else
			{
				fadeSpeed = 1.0f/ fadeOutTime;
			}
			fadingOut = true;
		}
		else
		{
			fadingOut = false;
			
			if ( audioSource != null )
				audioSource.audio.Stop();
			
			trackList.Remove( this );
			
		}
		
		return true;
	}
	
	public bool Update(List<MusicTrack> trackList )
	{
		float newVolume;
		
		if ( audioSource == null )
			return false;
		
		if ( fadingIn )
		{
			// With fadeInTime 2, fadeSpeed is 0.5, so volume rises 0.5 per unit of
			// SyberioGame.RealtimeDelta; a maxVolume of 0.8 is reached after 1.6 units. Min clamps
			// exactly to maxVolume, so the equality test below ends the fade.
			newVolume = Mathf.Min( audioSource.Volume + fadeSpeed * SyberioGame.RealtimeDelta , maxVolume );
			audioSource.Volume = newVolume;
			
			if ( newVolume == maxVolume )
			{
				// we've finished fading in
				fadingIn = false;
			}
		} 
		else if ( fadingOut )
		{
			newVolume = Mathf.Max( audioSource.Volume - fadeSpeed * SyberioGame.RealtimeDelta , 0.0f );
			audioSource.Volume = newVolume;
			
			if ( newVolume == 0.0f ) 
			{
				// we've finished fading out
				audioSource.Volume = maxVolume;
				// With fadingOut still set, Stop takes its immediate branch and removes this track
				// from the list; returning true tells the caller's loop.
				Stop( trackList, -1.0f);
				return true;
			}
		}
		
		return false;

	}
}

[AddComponentMenu("Syberio/Audio/Music Bank")]
public class MusicBank: SyberioExplicitSingletonComponent<MusicBank>{
	
	public MusicTrack[]	musicTracks;

	public bool persistentTracks = false;
	
	protected System.Collections.Hashtable musicTrackHash = new Hashtable();
	private List<MusicTrack> playingTracks = new List<MusicTrack>();

	/// <summary>
	/// Throws IndexOutOfRangeException for a name not in the bank.
	/// </summary>
	public MusicTrack this[string name]
	{
		get
		{
			if (HasMusicTrack(name))
				return musicTrackHash[ name ] as MusicTrack;
			else
				throw new IndexOutOfRangeException("A music track with the name " + name + " could not be found");
		}
	}
	
	private bool hasStarted = false;
	private bool addedOurTracks = false;
	
	public override void Awake()
	{
		// A later bank adds its tracks to the existing singleton and returns without base.Awake,
		// so hasStarted stays false and its own Play, Stop, Pause and Resume return false.
		if ( InstanceExists )
		{
			MusicBank mb = MusicBank.Instance;
			
			if (musicTracks != null)
			{
				// add our tracks to the global music instance
				foreach( MusicTrack track in musicTracks ) {
					mb.AddMusicTrack(track);
				}
			}
			addedOurTracks = true;
			return;
		}

		base.Awake();
		
		if (musicTracks != null)
		{
			foreach( MusicTrack track in musicTracks ) {
				AddMusicTrack(track);
			}
		}
		addedOurTracks = true;
		
		hasStarted = true;		
		DontDestroyOnLoad(this);
	}
	
	private void AddMusicTrack(MusicTrack musicTrack)
	{
		if (musicTrack == null) return;
		
		if (!musicTrack.Initialise(transform, persistentTracks))
			return;
		
		// A later track with the same name replaces the earlier one in the lookup.
		if (musicTrackHash.ContainsKey(musicTrack.trackName))
		{
			musicTrackHash.Remove( musicTrack.trackName );
		}
		musicTrackHash.Add( musicTrack.trackName, musicTrack );
	}

	private void RemoveMusicTrack(MusicTrack musicTrack)
	{
		if (musicTrack == null) return;

		if (musicTrackHash.ContainsKey(musicTrack.trackName) && musicTrackHash[musicTrack.trackName] == musicTrack)
		{
			musicTrackHash.Remove( musicTrack.trackName );
		}
	}

	private void RemoveAndStop(MusicTrack track)
	{
		RemoveMusicTrack( track );
		// Zeroing the fade time makes the Stop below immediate before the object is destroyed.
		track.fadeOutTime = 0;
		track.Stop( playingTracks );
		if (track.Source != null)
		{
			Destroy(track.Source.gameObject);			
		}
	}		
	
	private void RemoveTracks()
	{
		// remove our tracks
		if ( !persistentTracks && InstanceExists )
		{
			MusicBank mb = MusicBank.Instance;
		
			if ( musicTracks != null && addedOurTracks )
			{
				foreach( MusicTrack track in musicTracks )
				{
					// Held tracks outlive their bank and are removed later by ReleaseHeldTracks on
					// another bank.
					if (track.HoldTrack) {
						continue;
					}
					
					mb.RemoveAndStop(track);
				}
				
				addedOurTracks = false;
			}
		}
	}		
	
	public override void OnDestroy()
	{
		RemoveTracks();
		base.OnDestroy();
	}
	
	private void Update() 
	{
		bool removed = false;
		
		for ( int i = 0; i < playingTracks.Count; i++ )
		{			
			// A finished fade-out removes the track from the list, shifting later tracks down, so
			// the same index is visited again.
			removed = playingTracks[i].Update( playingTracks );
			if (removed) 
				i--;
		}
	}
	
	private void OnLevelWasLoaded(int level) 
	{
				
		RemoveTracks();
	}
	
	public bool HasMusicTrack(string track)
	{
		return musicTrackHash.ContainsKey( track );
	}

	public bool Play(string track)
	{
		if ( !hasStarted ) {
			return false;
		}
		
		if (!musicTrackHash.ContainsKey( track ))
		{
			Debug.LogError("MusicBank: request to play missing music track: "+track);
			return false;
		}
		
		return (musicTrackHash[ track ] as MusicTrack).Play(playingTracks);
	}
	
	public bool Stop(string track)
	{
		if ( !hasStarted ) {
			return false;
		}
		
		if (!musicTrackHash.ContainsKey( track ))
		{
			Debug.LogError("MusicBank: request to stop missing music track: "+track);
			return false;
		}
		return (musicTrackHash[ track ] as MusicTrack).Stop(playingTracks);
	}
	
	public void StopAll(float fadeOutTime = -1)
	{
		// Runs backwards because Stop may remove the track from the list at once.
		for ( int i = playingTracks.Count-1; i >= 0; i-- )
		{			
			playingTracks[i].Stop(playingTracks, fadeOutTime);
		}				
	}
	
	public bool Pause(string track)
	{
		if ( !hasStarted ) {
			return false;
		}
		
		if (!musicTrackHash.ContainsKey( track ))
		{
			Debug.LogError("MusicBank: request to pause missing music track: "+track);
			return false;
		}
		
		return (musicTrackHash[ track ] as MusicTrack).Pause();
	}
	
	
	public bool Resume(string track)
	{
		if ( !hasStarted ) {
			return false;
		}
		
		if (!musicTrackHash.ContainsKey( track ))
		{
			Debug.LogError("MusicBank: request to resume missing music track: "+track);
			return false;
		}
		
		return (musicTrackHash[ track ] as MusicTrack).Resume();
	}
	
	public void ReleaseHeldTracks() 
	{
		// create a list of held tracks we are not involeved with
		List<MusicTrack>  tracksToRelease = new List<MusicTrack>();
		
		// generate list from all tracks
		foreach(MusicTrack track in musicTrackHash.Values) {
			// Only held tracks that are not in this bank's own list are released.
			if (!track.HoldTrack) continue;
			
			bool isOurTrack = false;
			
			// see if this track is ours
			foreach( MusicTrack ourTrack in musicTracks ) {
				if (ourTrack == track) {
					isOurTrack = true; 
					break;
				}
			}
			
			// if it isn't ours we should release it even though we are holding it
			if (isOurTrack) continue;
			
			tracksToRelease.Add(track);
		}
		
		Debug.Log("Released "+tracksToRelease.Count + " previoulsy held tracks.");
		
		// release our leftover tracks
		foreach(MusicTrack track in tracksToRelease) {
			RemoveAndStop( track );
		}	
	}		
	
		
}
