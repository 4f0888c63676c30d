/*
 * Stand-in for the game's fixed-point curves (AnimationCurveFixed, KeyFrameF) and its sprite
 * animation types (SpriteFrame, AnimationData, SpriteAnimator), written from the plug-in's callers.
 * No sprites are drawn: an animator only steps through the frames of its current animation, one
 * tick per step, holding each frame for its frame duration and looping at the end.
 * Methods the plug-in patches are marked NoInlining, so no caller skips its patches.
 */
using System.Runtime.CompilerServices;
using BoplFixedMath;
using UnityEngine;

public struct KeyFrameF
{
    public Fix time;
    public Fix value;
}

public class AnimationCurveFixed
{
    public KeyFrameF[] keys;

    // Straight lines between the keys, held flat before the first key and after the last.
    public Fix Evaluate(Fix time)
    {
        if (keys == null || keys.Length == 0) return Fix.Zero;
        if (time <= keys[0].time) return keys[0].value;
        for (int i = 1; i < keys.Length; i++)
        {
            if (time > keys[i].time) continue;
            KeyFrameF a = keys[i - 1], b = keys[i];
            if (b.time == a.time) return b.value;
            return a.value + (b.value - a.value) * ((time - a.time) / (b.time - a.time));
        }
        return keys[keys.Length - 1].value;
    }
}

public class SpriteFrame
{
    public Sprite sprite;
    // ticks the frame stays on screen
    private int frameDuration;

    internal SpriteFrame(int frameDuration)
    {
        this.frameDuration = frameDuration;
    }

    internal int Duration => frameDuration;
}

// A behaviour's named animations.
public class AnimationData
{
    public class Clip
    {
        public string name;
        public SpriteFrame[] animation;
    }

    private Clip[] animations;

    internal AnimationData(params Clip[] animations)
    {
        this.animations = animations;
    }

    // stand-in: a clip of frames of the given durations
    internal static Clip MakeClip(string name, params int[] frameDurations)
    {
        SpriteFrame[] frames = new SpriteFrame[frameDurations.Length];
        for (int i = 0; i < frames.Length; i++) frames[i] = new SpriteFrame(frameDurations[i]);
        return new Clip { name = name, animation = frames };
    }
}

public class SpriteAnimator : MonoBehaviour
{
    private SpriteFrame[] currentAnimation;
    // stand-in: the frame shown and the ticks it has been shown for
    public int frame;
    public int frameTime;

    public SpriteFrame[] GetCurrentAnimation()
    {
        return currentAnimation;
    }

    // stand-in: starts an animation from its first frame
    public void Play(SpriteFrame[] animation)
    {
        currentAnimation = animation;
        frame = 0;
        frameTime = 0;
    }

    // One tick: the frame moves on once it has been shown for its duration, back to the start after the last.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void loopedAnimation()
    {
        if (currentAnimation == null || currentAnimation.Length == 0) return;
        frameTime++;
        if (frameTime >= currentAnimation[frame].Duration)
        {
            frameTime = 0;
            frame = (frame + 1) % currentAnimation.Length;
        }
    }

    private void Update()
    {
        loopedAnimation();
    }
}
