/*
 * Plays looping game and menu music on two cloned AudioSources and crossfades between them when
 * the track changes. Public methods only set request flags, with play requests set under
 * musicLock. Update consumes these flags every frame in a fixed order: loop-based track rotation,
 * stop, pause, fade-out, per-state fading, starting a new track, then volume sync. This drives a
 * five-state machine. musicData stores a playback position per clip, so a track resumes where it
 * was last paused or faded. MusicEnabled works as a system pause: Update detects changes to it by
 * comparing it against systemPause.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Class for managing looping music functionality.
/// </summary>
public class MusicManager : MonoBehaviour
{
	#region inspector properties
	/// <summary>
	/// Template only: Start clones it twice, and the clones do the playing.
	/// </summary>
	public AudioSource musicAudioSource;
	/// <summary>
	/// Start adds every clip in both arrays to musicData with Dictionary.Add, so a clip listed
	/// twice, or in both arrays, makes Start throw.
	/// </summary>
	public AudioClip[] music;
	public AudioClip[] menuMusic;
	#endregion
	
	#region local properties
	private MusicManager.MusicState currentMusicState = MusicState.Stopped;
	
	/// <summary>
	/// currentAudioSource indexes the source that is playing or fading in; the other one is silent
	/// or fading out.
	/// </summary>
	private AudioSource[] musicAudioSources = new AudioSource[2];
	
	private int currentAudioSource;
	
	/// <summary>
	/// Per-clip saved playback position. Lookups throw for any clip not listed in music or
	/// menuMusic.
	/// </summary>
	private Dictionary<AudioClip, MusicData> musicData = new Dictionary<AudioClip, MusicData>();
	
	/// <summary>
	/// Source time on the previous frame; a smaller time this frame means the looping clip wrapped.
	/// </summary>
	private float currentTrackLastPlayTimeS;
	private int currentTrackLoopCount;
	/// <summary>
	/// Index of the last chosen track in each list, or -1 before any pick; the random choice uses
	/// it to avoid repeating a track.
	/// </summary>
	private int currentTrack = -1;
	private int currentMenuTrack = -1;
	/// <summary>
	/// Real time at which the current track started; StopIfPlayedLong compares it with
	/// MUSIC_MIN_PLAY_TIME_S.
	/// </summary>
	private float currentTrackPlayStartTimeS;
	
	private const float MUSIC_MIN_PLAY_TIME_S = 60;
	
	/// <summary>
	/// Starts true so the first Update pushes the volume to the sources.
	/// </summary>
	private bool musicVolumeDirty = true;
	/// <summary>
	/// Volume change per second during fades. The MusicVolume setter makes it twice the volume, so
	/// a full fade always takes about half a second: volume 0.8 gives a rate of 1.6, and 0.8 / 1.6
	/// = 0.5 s.
	/// </summary>
	private float musicFadeRateS = 2.0f;
	
	/// <summary>
	/// Guards the play-request fields; the pause, stop and fade flags are set without it.
	/// </summary>
	private object musicLock = new object();
	
	private bool requestPlayMenuMusic;
	private bool requestPlay;
	/// <summary>
	/// -1, or any out-of-range index, means a random pick from the requested list.
	/// </summary>
	private int requestPlayTrack;
	private bool requestPlayForce;
	
	private bool requestPause;
	private bool requestStop;
	
	private bool requestFadeOut;
	private bool requestFadeOutForce;
	
	/// <summary>
	/// Holds !musicEnabled as of the last Update, so Update can detect a toggle.
	/// </summary>
	private bool systemPause;
	
	/// <summary>
	/// Decides which list loop rotation draws from, and whether a non-forced request switches
	/// lists.
	/// </summary>
	private bool playingMenuMusic;
	#endregion
	
	#region properties
	public bool MusicEnabled {
		get {
			return musicEnabled;
		}
		set {
			musicEnabled = value;
		}
	}
	
	public float MusicVolume {
		get {
			return musicVolume;
		}
		set {
			// The dirty check compares the unclamped value, before clamping.
			musicVolumeDirty = musicVolumeDirty || !(musicVolume == value);
			musicVolume = Mathf.Clamp01( value );
			musicFadeRateS = musicVolume * 2;
		}
	}
	
	private bool musicEnabled = true;
	private float musicVolume = 1;
	#endregion
	
	#region public methods
	/// <summary>
	/// Convenience method for playing a random game music track without forcing it if a game music
	/// track is currently playing.
	/// </summary>
	public void PlayTrack()
	{
		PlayTrack( -1, false );
	}
	
	/// <summary>
	/// Convenience method for playing a specific game music track without forcing it if a game music
	/// track is currently playing.
	/// </summary>
	/// <param name='index'>
	/// Track index.
	/// </param>
	public void PlayTrack( int index )
	{
		PlayTrack( index, false );
	}
	
	/// <summary>
	/// Convenience method for playing a random game music track.
	/// </summary>
	/// <param name='force'>
	/// Force overriding of current track.
	/// </param>
	public void PlayTrack( bool force )
	{
		PlayTrack( -1, force );
	}
	
	/// <summary>
	/// Attempts to play the specified game music track.
	/// </summary>
	/// <param name='index'>
	/// The track to play, a track is randomly selected if -1.
	/// </param>
	/// <param name='force'>
	/// Whether or not to force (interrupt & crossfade) any currently playing track.
	/// </param>
	public void PlayTrack( int index, bool force )
	{
		lock ( musicLock ) {
			// A later request in the same frame replaces an earlier one; game and menu requests
			// clear each other.
			requestPlay = true;
			requestPlayMenuMusic = false;
			
			requestPlayTrack = index;
			requestPlayForce = force;
		}
	}
	
	/// <summary>
	/// Convenience method for playing a random menu music track without forcing it if any music
	/// track is currently playing.
	/// </summary>
	public void PlayMenuTrack()
	{
		PlayMenuTrack( -1, false );
	}
	
	/// <summary>
	/// Convenience method for playing a specific menu music track without forcing it if a any music
	/// track is currently playing.
	/// </summary>
	/// <param name='index'>
	/// Track index.
	/// </param>
	public void PlayMenuTrack( int index )
	{
		PlayMenuTrack( index, false );
	}
	
	/// <summary>
	/// Convenience method for playing a random menu music track.
	/// </summary>
	/// <param name='force'>
	/// Force overriding of current track.
	/// </param>
	public void PlayMenuTrack( bool force )
	{
		PlayMenuTrack( -1, force );
	}
	
	/// <summary>
	/// Attempts to play the specified menu music track.
	/// </summary>
	/// <param name='index'>
	/// The track to play, a track is randomly selected if -1.
	/// </param>
	/// <param name='force'>
	/// Whether or not to force (interrupt & crossfade) any currently playing track.
	/// </param>
	public void PlayMenuTrack( int index, bool force )
	{
		lock ( musicLock ) {
			requestPlay = false;
			requestPlayMenuMusic = true;
			
			requestPlayTrack = index;
			requestPlayForce = force;
		}
	}
	
	/// <summary>
	/// Pauses the music. Game will continue if paused.
	/// </summary>
	public void Pause()
	{
		// Update treats this flag as a toggle: Playing or Crossfading becomes Paused, Paused
		// resumes, and FadingOut stops.
		requestPause = true;
	}
	
	/// <summary>
	/// Resumes the music. Game will continue if paused.
	/// </summary>
	public void Resume()
	{
		requestPause = true;
	}
	
	/// <summary>
	/// Convenience method for stopping the music with a fade out.
	/// </summary>
	public void Stop()
	{
		Stop( false );
	}
	
	/// <summary>
	/// Stops the music and resets the position.
	/// </summary>
	/// <param name='immediate'>
	/// Immediate flag, stops music immediately if true.
	/// </param>
	public void Stop( bool immediate )
	{
		// Immediate stop also resets saved positions to 0. A forced fade-out keeps them, so the
		// track later resumes where the fade ended.
		if ( immediate ) {
			requestStop = true;
		} else {
			requestFadeOut = true;
			requestFadeOutForce = true;
		}
	}
	
	public void StopIfPlayedLong()
	{
		// Fades out only if the current track has played more than MUSIC_MIN_PLAY_TIME_S;
		// otherwise the next Update drops the request.
		requestFadeOut = true;
		requestFadeOutForce = false;
	}
	#endregion
	
	#region private methods
	private void Start()
	{
		foreach ( AudioClip clip in music ) {
			musicData.Add( clip, new MusicData( 0 ) );
		}
		
		foreach ( AudioClip clip in menuMusic ) {
			musicData.Add( clip, new MusicData( 0 ) );
		}
		
		// Both clones are parented to this object. Source 0 starts at full volume and source 1
		// starts silent.
		musicAudioSources[0] = Instantiate( musicAudioSource, Vector3.zero, Quaternion.identity ) as AudioSource;
		musicAudioSources[1] = Instantiate( musicAudioSource, Vector3.zero, Quaternion.identity ) as AudioSource;
		
		musicAudioSources[0].transform.parent = transform;
		musicAudioSources[1].transform.parent = transform;
		
		musicAudioSources[0].playOnAwake = false;
		musicAudioSources[1].playOnAwake = false;
		
		musicAudioSources[0].volume = musicVolume;
		musicAudioSources[1].volume = 0;
		
		musicAudioSources[0].loop = true;
		musicAudioSources[1].loop = true;
		
		// Set to match musicEnabled so the first Update sees no toggle.
		systemPause = !musicEnabled;
	}
	
	private void Update()
	{
		// systemPause was set to !musicEnabled last frame, so equality means musicEnabled has
		// flipped since then. Example: enabled last frame gives systemPause false; disabled now
		// makes false == false, so pauseToggled is true.
		bool pauseToggled = ( systemPause == musicEnabled );
		systemPause = !musicEnabled;
		
		if ( currentMusicState == MusicState.Playing ) {
			// Rotation applies only when the active list has more than one track.
			if ( ( playingMenuMusic && menuMusic.Length > 1 ) || ( !playingMenuMusic && music.Length > 1 ) ) {
				float currentTrackNewSampleTimeS = musicAudioSources[currentAudioSource].time;
				
				// The clip loops, so a drop in source time marks one completed loop.
				if ( currentTrackNewSampleTimeS < currentTrackLastPlayTimeS ) {
					++currentTrackLoopCount;
					
					// Switch chance per wrap: after the 1st loop never, the 2nd 1 in 4, the 3rd 1
					// in 2, the 4th 3 in 4, the 5th and later always. These are forced requests,
					// picked up by the play step later in this same Update.
					if ( currentTrackLoopCount > 4 ) {
						if ( playingMenuMusic ) {
							PlayMenuTrack( true );
						} else {
							PlayTrack( true );
						}
					} else if ( currentTrackLoopCount > 3 ) {
						if ( UnityEngine.Random.Range( 0, 4 ) < 3 ) {
							if ( playingMenuMusic ) {
								PlayMenuTrack( true );
							} else {
								PlayTrack( true );
							}
						}
					} else if ( currentTrackLoopCount > 2 ) {
						if ( UnityEngine.Random.Range( 0, 2 ) < 1 ) {
							if ( playingMenuMusic ) {
								PlayMenuTrack( true );
							} else {
								PlayTrack( true );
							}
						}
					} else if ( currentTrackLoopCount > 1 ) {
						if ( UnityEngine.Random.Range( 0, 4 ) < 1 ) {
							if ( playingMenuMusic ) {
								PlayMenuTrack( true );
							} else {
								PlayTrack( true );
							}
						}
					}
					
				}
				
				currentTrackLastPlayTimeS = currentTrackNewSampleTimeS;
			}
		}
		
		// Checked before the pause and fade requests, so a stop that arrives in the same frame
		// wins.
		if ( requestStop ) {
			requestStop = false;
			
			if ( currentMusicState != MusicState.Stopped ) {
				currentMusicState = MusicState.Stopped;
				
				for ( int musicAudioSourceIndex = 0; musicAudioSourceIndex < musicAudioSources.Length; ++musicAudioSourceIndex ) {
					musicAudioSources[musicAudioSourceIndex].Stop();
					musicAudioSources[musicAudioSourceIndex].time = 0;
					
					if ( musicAudioSources[musicAudioSourceIndex].clip != null ) {
						musicData[musicAudioSources[musicAudioSourceIndex].clip].lastTimeS = 0;
					}
				}
			}
		}
		
		if ( requestPause ) {
			requestPause = false;
			
			switch ( currentMusicState ) {
			case MusicState.Playing:
				// The state becomes Paused either way. The source itself is paused here only when
				// no system pause is active and none toggled this frame.
				if ( !systemPause && !pauseToggled ) {
					musicAudioSources[currentAudioSource].Pause();
					
					if ( musicAudioSources[currentAudioSource].clip != null ) {
						musicData[musicAudioSources[currentAudioSource].clip].lastTimeS = musicAudioSources[currentAudioSource].time;
					}
				}
				
				currentMusicState = MusicState.Paused;
				break;
			
			case MusicState.Crossfading:
				// Ends the crossfade at once. Only the incoming source is kept, paused at full
				// volume; the outgoing one is stopped and silenced.
				for ( int musicAudioSourceIndex = 0; musicAudioSourceIndex < musicAudioSources.Length; ++musicAudioSourceIndex ) {
					if ( musicAudioSources[musicAudioSourceIndex].clip != null ) {
						musicData[musicAudioSources[musicAudioSourceIndex].clip].lastTimeS = musicAudioSources[musicAudioSourceIndex].time;
					}
					
					if ( musicAudioSourceIndex == currentAudioSource ) {
						musicAudioSources[musicAudioSourceIndex].Pause();
						
						musicAudioSources[musicAudioSourceIndex].volume = musicVolume;
					} else {
						musicAudioSources[musicAudioSourceIndex].Stop();
						
						musicAudioSources[musicAudioSourceIndex].volume = 0;
					}
				}
				
				currentMusicState = MusicState.Paused;
				break;
			
			case MusicState.FadingOut:
				// Pausing during a fade-out just finishes it as a stop, with positions saved.
				currentMusicState = MusicState.Stopped;
				
				for ( int musicAudioSourceIndex = 0; musicAudioSourceIndex < musicAudioSources.Length; ++musicAudioSourceIndex ) {
					if ( musicAudioSources[musicAudioSourceIndex].clip != null ) {
						musicData[musicAudioSources[musicAudioSourceIndex].clip].lastTimeS = musicAudioSources[musicAudioSourceIndex].time;
					}
					
					musicAudioSources[musicAudioSourceIndex].Stop();
				}
				break;
				
			case MusicState.Paused:
				// While system-paused, the request is consumed but the state stays Paused. On
				// resume the saved position is restored if the source has drifted from it.
				if ( !systemPause ) {
					float currentAudioSourceTime = musicAudioSources[currentAudioSource].time;
					
					if ( musicAudioSources[currentAudioSource].clip != null && currentAudioSourceTime != musicData[musicAudioSources[currentAudioSource].clip].lastTimeS ) {
						musicAudioSources[currentAudioSource].time = musicData[musicAudioSources[currentAudioSource].clip].lastTimeS;
					}
					
					musicAudioSources[currentAudioSource].Play();
					
					currentMusicState = MusicState.Playing;
				}
				break;
			}
		}
		
		if ( requestFadeOut ) {
			// Example: a track started at 100 s and a non-forced request at 150 s gives no fade,
			// and the request is dropped.
			bool fade = ( requestFadeOutForce || ( Time.realtimeSinceStartup > ( currentTrackPlayStartTimeS + MUSIC_MIN_PLAY_TIME_S ) ) );
			
			requestFadeOut = false;
			requestFadeOutForce = false;
			
			if ( fade ) {
				switch ( currentMusicState ) {
				case MusicState.Playing:
					currentMusicState = MusicState.FadingOut;
					break;
				
				case MusicState.Paused:
					// A paused track is silent, so it is stopped directly instead of faded.
					currentMusicState = MusicState.Stopped;
					
					for ( int musicAudioSourceIndex = 0; musicAudioSourceIndex < musicAudioSources.Length; ++musicAudioSourceIndex ) {
						musicAudioSources[musicAudioSourceIndex].Stop();
					}
					break;
				
				case MusicState.Crossfading:
					currentMusicState = MusicState.FadingOut;
					break;
				}
			}
		}
		
		if ( currentMusicState == MusicState.Playing ) {
			// A system pause leaves the state at Playing and only pauses the source. Re-enabling
			// restores the saved time and plays.
			if ( pauseToggled ) {
				if ( systemPause ) {
					musicAudioSources[currentAudioSource].Pause();
					
					if ( musicAudioSources[currentAudioSource].clip != null ) {
						musicData[musicAudioSources[currentAudioSource].clip].lastTimeS = musicAudioSources[currentAudioSource].time;
					}
				} else {
					float currentAudioSourceTime = musicAudioSources[currentAudioSource].time;
					
					if ( musicAudioSources[currentAudioSource].clip != null && currentAudioSourceTime != musicData[musicAudioSources[currentAudioSource].clip].lastTimeS ) {
						musicAudioSources[currentAudioSource].time = musicData[musicAudioSources[currentAudioSource].clip].lastTimeS;
					}
					
					musicAudioSources[currentAudioSource].Play();
				}
			}
		} else if ( currentMusicState == MusicState.Crossfading ) {
			if ( pauseToggled ) {
				// A system pause mid-crossfade collapses to the incoming source and sets the state
				// to Playing, so the Playing branch handles the later resume.
				if ( systemPause ) {
					for ( int musicAudioSourceIndex = 0; musicAudioSourceIndex < musicAudioSources.Length; ++musicAudioSourceIndex ) {
						if ( musicAudioSources[musicAudioSourceIndex].clip != null ) {
							musicData[musicAudioSources[musicAudioSourceIndex].clip].lastTimeS = musicAudioSources[musicAudioSourceIndex].time;
						}
						
						if ( musicAudioSourceIndex == currentAudioSource ) {
							musicAudioSources[musicAudioSourceIndex].Pause();
							
							musicAudioSources[musicAudioSourceIndex].volume = musicVolume;
						} else {
							musicAudioSources[musicAudioSourceIndex].Stop();
							
							musicAudioSources[musicAudioSourceIndex].volume = 0;
						}
					}
					
					currentMusicState = MusicState.Playing;
				}
			}
			
			if ( !systemPause ) {
				#region crossfade music
				bool fading = false;
				
				for ( int musicAudioSourceIndex = 0; musicAudioSourceIndex < musicAudioSources.Length; ++musicAudioSourceIndex ) {
					AudioSource activeMusicAudioSource = musicAudioSources[musicAudioSourceIndex];
					
					float musicAudioSourceVolume = activeMusicAudioSource.volume;
					
					if ( musicAudioSourceIndex == currentAudioSource ) {
						// Uses unscaled time so fades continue when Time.timeScale is 0. At volume
						// 1 and rate 2, each 60 fps frame adds about 0.033.
						musicAudioSourceVolume += musicFadeRateS * Time.unscaledDeltaTime;
						
						if ( musicAudioSourceVolume >= musicVolume ) {
							musicAudioSourceVolume = musicVolume;
						} else {
							// fading is set while a source has not yet reached its target, so the
							// crossfade ends only when it stays false.
							fading = true;	
						}
						
						activeMusicAudioSource.volume = musicAudioSourceVolume;

					} else {
						// Only a source that is still playing is faded. At zero it is stopped and
						// its position is saved for a later resume.
						if ( activeMusicAudioSource.isPlaying ) {
							musicAudioSourceVolume -= musicFadeRateS * Time.unscaledDeltaTime;
							
							if ( musicAudioSourceVolume <= 0.0f ) {
								musicAudioSourceVolume = 0.0f;
								
								if ( activeMusicAudioSource.clip != null ) {
									musicData[activeMusicAudioSource.clip].lastTimeS = activeMusicAudioSource.time;
								}
								
								activeMusicAudioSource.Stop();
							} else {
								fading = true;
							}
							
							activeMusicAudioSource.volume = musicAudioSourceVolume;
						}
					}
				}
				
				if ( fading == false ) {					
					currentMusicState = MusicState.Playing;
				}
				#endregion
			}
		} else if ( currentMusicState == MusicState.FadingOut ) {
			if ( pauseToggled ) {
				// A system pause during a fade-out stops everything immediately.
				if ( systemPause ) {
					currentMusicState = MusicState.Stopped;
					
					for ( int musicAudioSourceIndex = 0; musicAudioSourceIndex < musicAudioSources.Length; ++musicAudioSourceIndex ) {
						if ( musicAudioSources[musicAudioSourceIndex].clip != null ) {
							musicData[musicAudioSources[musicAudioSourceIndex].clip].lastTimeS = musicAudioSources[musicAudioSourceIndex].time;
						}
						
						musicAudioSources[musicAudioSourceIndex].Stop();
					}
				}
			}
			
			if ( !systemPause ) {
				#region fade out
				bool fading = false;
				
				for ( int musicAudioSourceIndex = 0; musicAudioSourceIndex < musicAudioSources.Length; ++musicAudioSourceIndex ) {
					AudioSource activeMusicAudioSource = musicAudioSources[musicAudioSourceIndex];
					
					if ( activeMusicAudioSource.isPlaying ) {
						float musicAudioSourceVolume = activeMusicAudioSource.volume;
						
						musicAudioSourceVolume -= musicFadeRateS * Time.unscaledDeltaTime;
						
						if ( musicAudioSourceVolume <= 0.0f ) {
							musicAudioSourceVolume = 0.0f;
							
							if ( activeMusicAudioSource.clip != null ) {
								musicData[activeMusicAudioSource.clip].lastTimeS = activeMusicAudioSource.time;
							}
							
							activeMusicAudioSource.Stop();
						} else {
							fading = true;
						}
						
						activeMusicAudioSource.volume = musicAudioSourceVolume;
					}
				}
				
				if ( fading == false ) {					
					// Stopped only once every source has reached zero.
					currentMusicState = MusicState.Stopped;
				}
				#endregion
			}
		}
		
		bool playNewMusic = false;
		bool playNewMenuMusic = false;
		lock ( musicLock ) {
			if ( requestPlay || requestPlayMenuMusic ) {
				// A request is kept, not cleared, while system-paused or crossfading, so it
				// applies on a later frame.
				if ( !systemPause && currentMusicState != MusicState.Crossfading ) {
					if ( requestPlayMenuMusic ) {
						// Without force, a menu request starts new music only when nothing is
						// audible or game music is playing; the game branch mirrors this the other
						// way.
						if ( currentMusicState == MusicState.Stopped || currentMusicState == MusicState.FadingOut || playingMenuMusic == false ) {
							playNewMenuMusic = true;
						} else {
							playNewMenuMusic = requestPlayForce;
						}
					} else {
						if ( currentMusicState == MusicState.Stopped || currentMusicState == MusicState.FadingOut || playingMenuMusic == true ) {
							playNewMusic = true;
						} else {
							playNewMusic = requestPlayForce;
						}
					}
					
					requestPlay = false;
					requestPlayMenuMusic = false;
					requestPlayForce = false;
				}
			}
		}
		
		if ( playNewMusic || playNewMenuMusic ) {
			AudioClip newTrack = null;
			
			if ( playNewMusic ) {
				if ( requestPlayTrack < 0 || requestPlayTrack > ( music.Length - 1 ) ) {
					if ( music.Length > 0 ) {
						if ( currentTrack == -1 ) {
							requestPlayTrack = UnityEngine.Random.Range( 0, music.Length );
						} else if ( music.Length > 1 ) {
							// Picks from one fewer slot and skips over the current index so the
							// same track never repeats: with 4 tracks and current 2, rolls 0..2
							// map to 0, 1, 3.
							requestPlayTrack = UnityEngine.Random.Range( 0, music.Length - 1 );
							
							if ( requestPlayTrack >= currentTrack ) {
								++requestPlayTrack;
							}
						} else {
							requestPlayTrack = 0;
						}
					} else {
						// An empty list leaves newTrack null; the request is already consumed, so
						// nothing changes.
						requestPlayTrack = -1;
					}
				}

				if ( requestPlayTrack > -1 ) {					
					newTrack = music[requestPlayTrack];
				}
			} else {
				if ( requestPlayTrack < 0 || requestPlayTrack > ( menuMusic.Length - 1 ) ) {
					if ( menuMusic.Length > 0 ) {
						if ( currentMenuTrack == -1 ) {
							requestPlayTrack = UnityEngine.Random.Range( 0, menuMusic.Length );
						} else if ( menuMusic.Length > 1 ) {
							requestPlayTrack = UnityEngine.Random.Range( 0, menuMusic.Length - 1 );
							
							if ( requestPlayTrack >= currentMenuTrack ) {
								++requestPlayTrack;
							}
						} else {
							requestPlayTrack = 0;
						}
					} else {
						requestPlayTrack = -1;
					}
				}

				if ( requestPlayTrack > -1 ) {					
					newTrack = menuMusic[requestPlayTrack];
				}
			}
			
			if ( newTrack != null ) {
				switch ( currentMusicState ) {
				case MusicState.Stopped:
					// From Stopped, the track starts at volume 0 on the current source, and
					// Crossfading then fades it up.
					AudioSource audioSource = musicAudioSources[currentAudioSource];
					
					audioSource.clip = newTrack;
					audioSource.time = musicData[newTrack].lastTimeS;
					
					audioSource.volume = 0;
					
					audioSource.Play();
					
					if ( requestPlayTrack > -1 ) {
						if ( playNewMusic ) {
							currentTrack = requestPlayTrack;
						} else {
							currentMenuTrack = requestPlayTrack;
						}
						
						currentTrackLoopCount = 0;
						currentTrackLastPlayTimeS = 0;
						currentTrackPlayStartTimeS = Time.realtimeSinceStartup;
					}
					
					currentMusicState = MusicState.Crossfading;
					playingMenuMusic = playNewMenuMusic;
					break;
				
				case MusicState.Paused:
					// From Paused, the clip is swapped on the paused source without playing. The
					// next resume starts the new track at its saved position.
					AudioSource pausedAudioSource = musicAudioSources[currentAudioSource];
					
					pausedAudioSource.Stop();
					
					pausedAudioSource.clip = newTrack;
					pausedAudioSource.time = musicData[newTrack].lastTimeS;
					
					pausedAudioSource.volume = musicVolume;
				
					if ( requestPlayTrack > -1 ) {
						if ( playNewMusic ) {
							currentTrack = requestPlayTrack;
						} else {
							currentMenuTrack = requestPlayTrack;
						}
						
						currentTrackLoopCount = 0;
						currentTrackLastPlayTimeS = 0;
						currentTrackPlayStartTimeS = Time.realtimeSinceStartup;
					}
				
					playingMenuMusic = playNewMenuMusic;
					break;
				
				case MusicState.Playing:
				case MusicState.FadingOut:
					// Switches to the other source, so the old one keeps playing and the
					// Crossfading branch fades it out; from FadingOut, its fade simply continues.
					currentAudioSource = ( currentAudioSource + 1 ) % musicAudioSources.Length;
					
					AudioSource crossfadeTargetMusicAudioSource = musicAudioSources[currentAudioSource];
					
					crossfadeTargetMusicAudioSource.Stop();
					
					crossfadeTargetMusicAudioSource.clip = newTrack;
					crossfadeTargetMusicAudioSource.time = musicData[newTrack].lastTimeS;
					
					crossfadeTargetMusicAudioSource.volume = 0;
					
					crossfadeTargetMusicAudioSource.Play();
					
					if ( requestPlayTrack > -1 ) {
						if ( playNewMusic ) {
							currentTrack = requestPlayTrack;
						} else {
							currentMenuTrack = requestPlayTrack;
						}
						
						currentTrackLoopCount = 0;
						currentTrackLastPlayTimeS = 0;
						currentTrackPlayStartTimeS = Time.realtimeSinceStartup;
					}
					
					currentMusicState = MusicState.Crossfading;
					playingMenuMusic = playNewMenuMusic;
					break;
				}
			}
		}
		
		if ( musicVolumeDirty ) {
			musicVolumeDirty = false;
			
			// During fades, volumes are only capped at the new level and the fade loops finish the
			// rest. Steady states set the current source directly. In Stopped nothing is changed,
			// yet the flag is still cleared.
			if ( currentMusicState == MusicState.Crossfading || currentMusicState == MusicState.FadingOut ) {
				for ( int musicAudioSourceIndex = 0; musicAudioSourceIndex < musicAudioSources.Length; ++musicAudioSourceIndex ) {
					float currentVolume = musicAudioSources[musicAudioSourceIndex].volume;
					
					if ( currentVolume > musicVolume ) {
						musicAudioSources[musicAudioSourceIndex].volume = musicVolume;
					}
				}
			} else if ( currentMusicState == MusicState.Playing || currentMusicState == MusicState.Paused ) {
				musicAudioSources[currentAudioSource].volume = musicVolume;
			}
		}
	}
	
	/// <summary>
	/// A class, so entries in musicData are updated in place without re-inserting.
	/// </summary>
	private class MusicData
	{
		public float lastTimeS;
		
		public MusicData( float lastTimeS ) {
			this.lastTimeS = lastTimeS;
		}
	}
	
	private enum MusicState
	{
		Stopped,
		Paused,
		Playing,
		Crossfading,
		FadingOut
	}
	#endregion
}
