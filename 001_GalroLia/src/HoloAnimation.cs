/*
 * Turns a node's animation keyframes into a looping tween flow on this object's transform, and
 * lets every such flow's playback speed be changed at once. createAnimationFromNode builds one
 * chain of tweens each for position, rotation and scale, and inserts them all at time 0 so they
 * run side by side. Start plays the flow and OnDestroy destroys it, so createAnimationFromNode
 * must run before Start or flow is still null. The static time scale is shared by all instances:
 * setTimeScale clamps it, pushes it to every tween with id 1, and forwards it to the network
 * handler when one exists.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UcHoloplayer;

    public class HoloAnimation : MonoBehaviour
    {
        private GoTweenFlow flow;
        /// <summary>
        /// Multiplies each keyframe's x position, mirroring the x axis.
        /// </summary>
        private static float flipAxisFix = -1;
        /// <summary>
        /// Shared by all instances: 1 is normal speed and 0 is paused.
        /// </summary>
        private static float timeScale = 1;

        public HoloAnimation () {
        }

        public void Start( ) {
            // flow is only assigned in createAnimationFromNode.
            flow.play ();
        }

        public void OnDestroy() {
            flow.destroy ();
        }

        public void createAnimationFromNode(Node n, float durationInSec) {
            /* ****************************
             * *  WRITING CAUTION!!
             * ****************************
             * Please keep in mind the timestamps of animation frames are in milliseconds, but the Tween objects need frameTimes in seconds 
             * Therefore divide everything by 1000 !!!
             * Also, Tween objects cannot handle a time scale of 0, have to set to minimum of float.Epsilon
             * ********************************
             * */

            flow = new GoTweenFlow (new GoTweenCollectionConfig ().setIterations (-1).setId(1));

            // With no keyframe data the flow stays empty and plays nothing.
            AnimationKeyFrames aKfs = n.animationKeyFrames;
            if (aKfs != null) {
                // A channel needs at least two keyframes to get a chain; a single keyframe adds no
                // tween.
                if (aKfs.position.Count > 1) {
                    GoTweenChain chain = new GoTweenChain (new GoTweenCollectionConfig ().setIterations (1));
                    for (int i = 0; i < aKfs.position.Count; ++i) {
                        Float4 pos = aKfs.position [i];
                        float pTime;
                        if (i != 0) {
                            // Each tween lasts from the previous keyframe to this one, and the
                            // first lasts from 0 to its own time. For keys at 0, 500 and 1500 ms
                            // the durations are float.Epsilon (0 clamped), 0.5 s and 1.0 s.
                            pTime = pos.t - aKfs.position [i - 1].t;
                        } else {
                            pTime = aKfs.position [0].t;
                        }

                        pTime /= 1000;
                        if (pTime < float.Epsilon) {
                            pTime = float.Epsilon;
                        }
                        // Keyframe (2, 1, 3) with node scale (2, 2, 2) becomes (-2, 1, 3) after
                        // the flip and then (-4, 2, 6) after Scale.
                        var posVec = new Vector3 (flipAxisFix * pos.x, pos.y, pos.z);
                        posVec.Scale (new Vector3 (n.scale.x, n.scale.y, n.scale.z));
                        GoTween t = new GoTween (gameObject.transform, pTime, new GoTweenConfig ()
                            .localPosition (posVec));
                        chain.append (t);
                    }
                    // Inserting at 0 instead of appending makes the position, rotation and scale
                    // chains play at the same time.
                    flow.insert (0, chain);
                }

                if (aKfs.rotation.Count > 1) {
                    GoTweenChain chain = new GoTweenChain (new GoTweenCollectionConfig ().setIterations (1));
                    for (int i = 0; i < aKfs.rotation.Count; ++i) {
                        Float4 rot = aKfs.rotation [i];
                        // Rotation keys pass through the coordinate-system conversion, while
                        // position keys only get the x flip.
                        var rotQuat = CoordSysConvMath.fromWebToUnityAnimQuat (rot);
                        float rotTime;
                        if (i != 0) {
                            rotTime = rot.t - aKfs.rotation [i - 1].t;
                        } else {
                            rotTime = aKfs.rotation [0].t;
                        }
                        rotTime /= 1000;
                        if (rotTime < float.Epsilon) {
                            rotTime = float.Epsilon;
                        }
                        GoTween t = new GoTween (gameObject.transform, rotTime, new GoTweenConfig ()
                                   .localRotation (rotQuat, false));
                        chain.append (t);
                    }
                    flow.insert (0, chain);
                }

                if (aKfs.scale.Count > 1) {
                    GoTweenChain chain = new GoTweenChain (new GoTweenCollectionConfig ().setIterations (1));
                    for (int i = 0; i < aKfs.scale.Count; ++i) {
                        Float4 scl = aKfs.scale [i];
                        Float4 sclVec = scl;
                        float sclTime;
                        if (i != 0) {
                            sclTime = scl.t - aKfs.scale [i - 1].t;
                        } else {
                            sclTime = aKfs.scale [0].t;
                        }
                        sclTime /= 1000;
                        if (sclTime < float.Epsilon) {
                            sclTime = float.Epsilon;
                        }
                        // Scale keys are used as absolute scales and are not multiplied by the
                        // node's scale, unlike position keys.
                        Vector3 scaleVec = new Vector3 (sclVec.x, sclVec.y, sclVec.z);
                        GoTween t = new GoTween (gameObject.transform, sclTime, new GoTweenConfig ()
                                   .scale (scaleVec, false));

                        chain.append (t);
                    }
                     flow.insert (0, chain);
                }
            }
        }

    /// <summary>
    /// The result passes through setTimeScale, so 0.5 plus -1 ends at 0 and not at -0.5.
    /// </summary>
    public static void changeAnimationTimeScaleBy(float value){
                    setTimeScale (timeScale + value);
                }

                public static void setAnimationOnOff() {
                    // Any non-zero speed pauses, and resuming always returns to 1, so an earlier
                    // speed such as 2 is not restored.
                    if (timeScale != 0 ){
                        setTimeScale (0);
                    }else{
                        setTimeScale (1);
                    }
                }

                public static void setTimeScale(float newTimeScale) {
                    if (newTimeScale < 0) {
                        newTimeScale = 0;
                    } 
                    timeScale = newTimeScale;

                    // Reaches the flows made by createAnimationFromNode because their config sets
                    // id 1.
                    applyToAllTweens (
                    delegate(AbstractGoTween flow)
                    {
                        flow.timeScale = timeScale;                                                                   
                    });
			
						// Runs after the local tweens are updated, and is skipped when no handler
						// instance is returned.
						ZenterioNetworkFactory handler = ZenterioNetworkFactory.instance(false);
						if (handler != null){
							handler.sendNewTimeScale(timeScale);
						}
					}

				    private static void applyToAllTweens(Action<AbstractGoTween> action){
						// When the lookup returns null, the action is skipped and only a warning
						// is logged.
						List<AbstractGoTween> tweens = Go.tweensWithId(1);
						if (tweens != null){
							tweens.ForEach(action);
						} else {
							Debug.LogWarning("No animations found, will ignore the triggered action "+action);
						}
					}

    }
