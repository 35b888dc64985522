/*
 * Moves each instance of a closed instanced mesh block up or down by rewriting a 16-bit Y value.
 * The value sits in the blue (low byte) and alpha (high byte) channels of the instance's first
 * color pixel. The first Animate call after OnAnimationStart reads every instance's current Y,
 * computes a sunken Y below the ground line, and caches the pair in startEndy. Later calls
 * interpolate between the two over the duration. With dieAnimation the instances sink from their
 * current Y; otherwise they rise from the sunken Y to it.
 */
using Cyrotor;
using Hx.Geometry;
using System;
using UnityEngine;

public class InstanciedMeshBlockAnimatorGOT : InstanciedMeshBlockAnimator
{
    /// <summary>
    /// Holds two ints per instance: [i*2] is the Y to animate from and [i*2+1] is the Y to reach.
    /// It is null until the first Animate call, and null again after the end, interrupt or forget
    /// callbacks.
    /// </summary>
    private int[] startEndy = null;
    private InstanciedMeshHolders instanciedMeshHolders;
    private float duration;
    private bool dieAnimation;
    private int groundY;
    private float animationStartTime;

    public InstanciedMeshBlockAnimatorGOT( InstanciedMeshHolders instanciedMeshHolders, float duration, int groundY, bool dieAnimation )
    {
        Diagnostics.Assert(duration > 0f);
        Diagnostics.Assert(groundY >= 0);

        this.instanciedMeshHolders = instanciedMeshHolders;
        this.duration = duration;
        this.dieAnimation = dieAnimation;
        this.groundY = groundY;
        // A negative start time means OnAnimationStart has not run yet, which Animate asserts
        // against.
        this.animationStartTime = -1f;
    }

    #region InstanciedMeshBlockAnimator members

    public override void OnAnimationStart( InstanciedMeshBlock instanciedMeshBlock, float unityTime )
    {
        Diagnostics.Assert(instanciedMeshBlock.Closed);

        this.animationStartTime = unityTime;
    }

    public override float Animate( InstanciedMeshBlock instanciedMeshBlock, float unityTime )
    {
        Diagnostics.Assert(this.animationStartTime >= 0f);

        // The time at which the animation is finished; every path returns it.
        float result = this.animationStartTime + this.duration;

        // Past the end with nothing cached means no pass was ever computed, so the colors are left
        // untouched.
        if( unityTime >= result && startEndy == null )
        {
            return result;
        }
        else if( startEndy == null )
        {
            InitStartEndy( instanciedMeshBlock );
        }

        Diagnostics.Assert(instanciedMeshBlock.PixelsPerInstance > 0);
        Diagnostics.Assert(this.duration > 0f);

        float animationT = unityTime - this.animationStartTime;
        // The extra 0.001 keeps the fraction just under 1 before the end time, where the branch
        // below sets it to exactly 1 so the final Y is the stored end.
        float interpolatorValue = Math.Max( 0f, Math.Min( 1f, animationT / (this.duration + 0.001f) ) );

        int maxInstances = instanciedMeshBlock.MeshColors.Count / instanciedMeshBlock.PixelsPerInstance;

        if( unityTime >= result )
        {
            interpolatorValue = 1f;
        }

        int lowBitsMask = (1 << 8) - 1;
        int highBitsMask = lowBitsMask << 8;

        for( int i = 0; i < maxInstances; ++i )
        {
            // Two pixels are read per instance, so this needs at least two pixels per instance.
            Color32 c0 = instanciedMeshBlock.MeshColors[i * instanciedMeshBlock.PixelsPerInstance];
            Color32 c1 = instanciedMeshBlock.MeshColors[i * instanciedMeshBlock.PixelsPerInstance + 1];

            int p = ((c0.r << 8) + c0.g);
            int q = ((c1.r << 8) + c1.g);

            // Derives a per-instance value in 0..40 from the red and green channels so instances
            // don't move in lockstep. Example: p = 20 and q = 30 give 3 * 7 % 41 = 21, so mutator
            // is 0.525 and variation is about 0.131. At interpolatorValue 0.5 this instance is
            // then at 0.566, ahead of an instance whose mutator is 0.
            int preMutator = (p % 17) * (q % 23) % 41;
            float mutator = preMutator / 40f;
            float maxBoundFactor = 0.25f;
            float variation = maxBoundFactor * mutator;
            float interpolatorCapped = Math.Min(1f, (1f + variation) * interpolatorValue);

            float startYFloat = this.startEndy[i * 2];
            float endYfloat = this.startEndy[i * 2 + 1];

            int animationY = (int)(startYFloat * (1f - interpolatorCapped) + endYfloat * interpolatorCapped);


            // Splits the Y back into the blue and alpha bytes that InitStartEndy reads.
            int y = animationY & lowBitsMask;
            int yHighBits = ((animationY & highBitsMask) >> 8);

            c0.b = (byte)y;
            c0.a = (byte)yHighBits;
            instanciedMeshBlock.MeshColors[i * instanciedMeshBlock.PixelsPerInstance] = c0;
        }

        return result;
    }

    public override bool OnAnimationEnd( InstanciedMeshBlock instanciedMeshBlock )
    {
        this.instanciedMeshHolders = null;
        this.startEndy = null;

        // Hands the stored flag back to the caller of the end callback.
        return this.dieAnimation;
    }

    public override void OnAnimatorInterrupted( InstanciedMeshBlock instanciedMeshBlock, float unityTime )
    {
        base.OnAnimatorInterrupted( instanciedMeshBlock, unityTime );

        // One last pass at the interruption time leaves the colors where the animation stopped,
        // and only then is the cache dropped.
        Animate( instanciedMeshBlock, unityTime );

        this.instanciedMeshHolders = null;
        this.startEndy = null;
    }

    public override void OnAnimatorForgotten( InstanciedMeshBlock instanciedMeshBlock )
    {
        base.OnAnimatorForgotten( instanciedMeshBlock );

        this.instanciedMeshHolders = null;
        this.startEndy = null;
    }

    #endregion

    private void InitStartEndy( InstanciedMeshBlock instanciedMeshBlock )
    {
        int maxInstances = instanciedMeshBlock.MeshColors.Count / instanciedMeshBlock.PixelsPerInstance;
        this.startEndy = new int[maxInstances * 2];

        int lastObjectInfosIndex = -1;
        int lastPartIndex = -1;
        int partCount = -1;

        for( int instanceIndex = 0; instanceIndex < maxInstances; ++instanceIndex )
        {
            // Consecutive instances with the same object index count as successive mesh parts of
            // that object when it has more than one part. A single-part object keeps part 0 for
            // every repeat.
            int currentObjectIndex = instanciedMeshBlock.MeshIndices[instanceIndex];
            if( currentObjectIndex != lastObjectInfosIndex )
            {
                lastPartIndex = 0;
                lastObjectInfosIndex = currentObjectIndex;
                partCount = instanciedMeshHolders.GetObjectInfosMeshCount( currentObjectIndex );
            }
            else if( partCount > 1 )
            {
                lastPartIndex++;
            }

            Bounds localBounds = instanciedMeshHolders.GetMeshBounds( lastObjectInfosIndex, lastPartIndex );

            Int3 encodedOrigin;
            Int3 encodedSize;
            InstanciedMeshHelpers.ConvertBoundsToEncodingValues( instanciedMeshHolders, localBounds, out encodedOrigin, out encodedSize );

            Color32 c0 = instanciedMeshBlock.MeshColors[instanceIndex * instanciedMeshBlock.PixelsPerInstance];

            int encodedY = c0.b;
            int zeroIsLowBitsOneIsHighBits = c0.a;
            int start = (zeroIsLowBitsOneIsHighBits << 8) + encodedY;

            int dieAnimationAsInt = this.dieAnimation ? 1 : 0;
            int invDieAnimationAsInt = 1 - dieAnimationAsInt;

            // Half the part's encoded height above its encoded origin is how far below the ground
            // line the instance goes. Example: start 300, groundY 200, origin Y 10 and size Y 40
            // give sinkUnder 30 and end 170; end never drops below 0.
            int sinkUnder = encodedOrigin.Y + encodedSize.Y / 2;
            int end = Math.Max( 0, Math.Min( start, this.groundY ) - sinkUnder );

            // With dieAnimation the pair is stored as start then end, so the instance sinks;
            // otherwise end comes first and the instance rises from the sunken Y to its current
            // one.
            this.startEndy[instanceIndex * 2 + dieAnimationAsInt] = end;
            this.startEndy[instanceIndex * 2 + invDieAnimationAsInt] = start;
        }
    }
}
