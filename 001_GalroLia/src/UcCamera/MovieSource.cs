using UnityEngine;
using System;

namespace UcCamera
{
	[RequireComponent(typeof(ARBackground))]
	public class MovieSource : MonoBehaviour 
	{
		[Tooltip("How fast the movie is played\n0.5: half as fast, 2: twice as fast")]
		[Range(0,10)]
		public float moviePlayingSpeed = 1; //has to be > 0
		[Tooltip("Movie starts playing when the scene is loaded")]
		public bool playOnStart = true;
		public bool loopMovie = true;

		public MovieTexture movieTexture;

		public static MovieSource instance(bool createIfNull)
		{
			if (!createIfNull)
			{
				if (!UserHead.hasArBackgroundCreated())
					return null;
				else
					return UserHead.arBackground.GetComponent<MovieSource>();
			}

			return UserHead.arBackground.aEx_GetOrAddComponent<MovieSource>();
		}

		void OnEnable()
		{
			gameObject.AddComponent<AudioSource>();
			GameObject renderCam = new GameObject("RenderCam");
			renderCam.transform.parent = this.transform;
			renderCam.AddComponent<Camera>();
			renderCam.AddComponent<CameraCapture>();
		}

		void Start() 
		{
			initMovieBackground();
		}

		void initMovieBackground()
		{
			ARBackground.instance(true).setBackgroundTexture(movieTexture);
			if (playOnStart)
				startMoviewTextureIfNeeded();
		}

		void applyMoviePlayingSpeed()
		{
			try
			{
				// to fix soundsync issue while pitch playing: https://forum.unity3d.com/threads/changing-playback-speed-s-pitch-of-playing-sounds.324668/
				AudioSource audio = GetComponent<AudioSource>();
				audio.clip = movieTexture.audioClip;
				audio.pitch = moviePlayingSpeed;
				audio.Play();
			}
			catch (Exception ex)
			{
				Log.e(ex);
			}
		}

		public void startMoviewTextureIfNeeded()
		{
			if (movieTexture != null && !movieTexture.isPlaying && movieTexture.isReadyToPlay)
			{
				movieTexture.loop = loopMovie;
				movieTexture.Play();
				applyMoviePlayingSpeed();
			}
		}

		public void stopMovieTextureIfNeeded()
		{
			if (movieTexture != null && movieTexture.isPlaying)
			{
				movieTexture.Stop();
			}
		}

		public void pauseMovieTextureIfNeeded()
		{
			if (movieTexture != null && movieTexture.isPlaying)
			{
				movieTexture.Pause();
			}
		}
	}
}
