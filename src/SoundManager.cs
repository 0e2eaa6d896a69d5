using UnityEngine;

/// <summary>
/// Plays sound effects once each, while sound is enabled.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class SoundManager : MonoBehaviour
{
	private AudioSource audioSource;

	public bool SoundEnabled { get; set; }

	public void PlaySound(AudioClip clip)
	{
		if (SoundEnabled && null != clip)
		{
			audioSource.PlayOneShot(clip);
		}
	}

	private void Awake()
	{
		audioSource = GetComponent<AudioSource>();
	}
}
