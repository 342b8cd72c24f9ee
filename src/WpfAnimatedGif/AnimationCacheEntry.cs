/*
 * Immutable bundle of animation data: the object key frames, the total duration and the repeat
 * count passed in. All three are set once by the constructor and exposed as get-only properties.
 */
using System.Windows;
using System.Windows.Media.Animation;

namespace WpfAnimatedGif
{
    internal class AnimationCacheEntry
    {
        public AnimationCacheEntry(ObjectKeyFrameCollection keyFrames, Duration duration, int repeatCountFromMetadata)
        {
            KeyFrames = keyFrames;
            Duration = duration;
            RepeatCountFromMetadata = repeatCountFromMetadata;
        }

        public ObjectKeyFrameCollection KeyFrames { get; }
        public Duration Duration { get; }
        public int RepeatCountFromMetadata { get; }
    }
}
