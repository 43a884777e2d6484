/*
 * Holds three keyframe lists of Float4 values, for position, rotation and scale, and treats two
 * instances as equal when all three lists match pairwise via SequenceEqualV2.
 */
using System;
using System.Collections.Generic;
using RenraVo.SimpleUi.Util;

[System.Serializable]
public class AnimationKeyFrames : IEquatable<AnimationKeyFrames>
{
    public List<Float4> position;

    public List<Float4> rotation;

    public List<Float4> scale;

    public bool Equals(AnimationKeyFrames other)
    {
        return other != null
               && other.position.SequenceEqualV2(this.position)
               && other.rotation.SequenceEqualV2(this.rotation)
               && other.scale.SequenceEqualV2(this.scale);
    }
}
