/*
 * Loads a remote audio file onto its GameObject and plays it. config stores the URL, folder and
 * file name; with autoplay it starts the load at once, otherwise the first playSound call does.
 * downloadFile streams from the URL when playback is wanted before a cached copy exists, and
 * always caches the file, building the clip from the local copy when it was not streamed. A clip
 * is decoded by trying auto-detection, then a fixed list of audio types, and lands on an
 * AudioSource that the play, stop and query methods use.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UcHttp;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Networking;

namespace UcHoloplayer
{
    class SoundPlayer : MonoBehaviour
    {
        private bool repeat;
        private bool autoplay;
        //------------To dynamically load the files
        private string url;
        private string fallbackFileName;
        private FileX folderToDownloadTo;
        private AudioSource audioSource;

        /// <summary>
        /// Must run before playSound, because downloadFile reads the URL, folder and file name set
        /// here.
        /// </summary>
        public void config(bool repeat, bool playDirectly, string url, FileX folderToDownloadTo, string fallbackFileName)
        {
            this.repeat = repeat;
            this.autoplay = playDirectly;

            //----------To dynamically load file
            this.url = url;
            this.folderToDownloadTo = folderToDownloadTo;
            this.fallbackFileName = fallbackFileName;

            if(playDirectly)
            {
                downloadFile(true);
            }
        }
        private void downloadFile(bool playDirectly = false)
        {
            var targetFile = folderToDownloadTo.getChild(fallbackFileName, false);
            // Streaming is chosen only when playback is wanted now and no cached file exists;
            // otherwise the clip comes from the local path.
            bool playAsapViaUrl = playDirectly && !targetFile.exists;
            if(playAsapViaUrl)
            {
                createAudioClipFor(url, playDirectly);
            }
            new Downloader().downloadToFolderIfNeededAsync(url, folderToDownloadTo, fallbackFileName, audioFile =>
            {
                if (!playAsapViaUrl)
                {
                    createAudioClipFor("file://" + audioFile, playDirectly);
                }
                //else file was downloaded on file-path it is already was played
            });
        }

        private void createAudioClipFor(string audioFilePathToPlay, bool playDirectly = false)
        {
            tryToLoadAutoClip(audioFilePathToPlay, generateListOfAllTypesToTry(), (c) =>
            {
                audioSource = gameObject.aEx_GetOrAddComponent<AudioSource>();
                audioSource.clip = c;
                audioSource.spatialBlend = 0.9f; //should cut down the yields on unity hololens so you can hear it close and from afar
                if(playDirectly) {
                    playSound();
                }
            });
        }

        /// <summary>
        /// Tries one loader per call and recurses on failure. A null queue means auto-detect
        /// through WWW; after that the full type queue is built and each call dequeues one type.
        /// Returns true once a clip reaches onRes, and false when the queue is empty. If all fail,
        /// call one is auto-detect, calls two to eight try MPEG through MOD, and the ninth returns
        /// false.
        /// </summary>
        private static bool tryToLoadAutoClip(string path, Queue<AudioType> audioTypesToTry, Action<AudioClip> onRes)
        {
            AudioClip ac = null;
            try
            {
                if (audioTypesToTry == null)
                {
                    //auto-type
                    ac = new WWW(path).GetAudioClip(true, true);
                    if (ac != null)
                    {
                        onRes.Invoke(ac);
                        return true;
                    }
                    Log.e("failed for auto-type ");
                }
                else
                {
                    if (audioTypesToTry.Count == 0)
                    {
                        return false;
                    }
                    var at = audioTypesToTry.Dequeue();
                    using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(path, at))
                    {
                    // Polls on the calling thread every 30 ms for at most 1000 ms, then reads the
                    // content anyway; a null or thrown result moves on to the next type.
                    DateTime currenttime = DateTime.Now;
                    var loadtimeout = 1000;// 1 second time out
                                           //Send request to get audioclip
                    www.Send();

                    //wait for callback for 1sec just to make sure its not flooding audiocliploader && make sure we have time out incase it doesnt load.
                    while (!www.isDone && (DateTime.Now - currenttime).TotalMilliseconds < loadtimeout)
                    {
                        Thread.Sleep(30);
                    }

                    ac = DownloadHandlerAudioClip.GetContent(www);
                    if (ac != null)
                    {
                        onRes.Invoke(ac);
                        return true;
                    }
                    else
                    {
                        Log.e("failed, t=" + at);
                    }
                    }
                }
            }
            catch (Exception e)
            {
                Log.e("try failed", e);
            }
            if (ac != null)
            {
                onRes.Invoke(ac);
                return true;
            }
            if (audioTypesToTry == null)
            {
                audioTypesToTry = generateListOfAllTypesToTry();
            }
            return tryToLoadAutoClip(path, audioTypesToTry, onRes);
        }

        /// <summary>
        /// A fresh queue is built per load because attempts consume it; its order is the fallback
        /// sequence after auto-detection.
        /// </summary>
        private static Queue<AudioType> generateListOfAllTypesToTry()
        {
            var tempTypes = new Queue<AudioType>();
            tempTypes.Enqueue(AudioType.MPEG);
            tempTypes.Enqueue(AudioType.OGGVORBIS);
            tempTypes.Enqueue(AudioType.WAV);
            tempTypes.Enqueue(AudioType.AIFF);
            tempTypes.Enqueue(AudioType.VAG);
            tempTypes.Enqueue(AudioType.XM);
            tempTypes.Enqueue(AudioType.MOD);
            return tempTypes;
        }
        public bool playSound()
        {
            try
            {
                if (audioSource == null)
                {
                    downloadFile(true);
                }
                else
                {
                    // With repeat the source loops until stopSound.
                    if (repeat)
                    {
                        audioSource.loop = true;
                    }
                    if (audioSource.clip.loadState == AudioDataLoadState.Unloaded) {
                        audioSource.clip.LoadAudioData();
                    }
                    audioSource.Play();
                }
                // Also true when only a download was started, so it does not mean sound is audible
                // yet.
                return true;
            }
            catch (Exception e)
            {
                Log.e("Failed to play sound, because: " + e + ". Now opening in external app.");
            }
            return false;
        }
        public bool isPlaying()
        {
            if (audioSource == null)
            {
                return false;
            }
            return audioSource.isPlaying;
        }
        public bool stopSound()
        {
            try
            {
                if (audioSource == null)
                {
                    // False both before any clip exists and when Stop throws.
                    return false;
                }
                audioSource.Stop();
                return true;
            }
            catch (Exception e)
            {
                Log.e(e);
            }
            return false;
        }
    }
}
