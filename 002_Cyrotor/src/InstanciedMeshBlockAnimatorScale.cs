/*
 * Grows or shrinks each instance of a closed instanced mesh block by rewriting a 16-bit world
 * scale. The value sits in the red (low byte) and green (high byte) channels of the instance's
 * third color pixel. The first Animate call after OnAnimationStart reads each instance's current
 * scale as its full size and pairs it with zero in startEndWorldScale. Later calls interpolate
 * between the two, either linearly or along an exponential ease-out. With dieAnimation the scale
 * falls from the current value to zero; otherwise it climbs from zero up to it.
 */
using Cyrotor;
using System;
using UnityEngine;

public class InstanciedMeshBlockAnimatorScale : InstanciedMeshBlockAnimator
{
    /// <summary>
    /// The scale pixel's offset within an instance's pixels, which is why the pixel layout is
    /// asserted in OnAnimationStart.
    /// </summary>
    private static readonly int IndexOfPixelThatContainsWorldScale = 2;

    /// <summary>
    /// Holds two ints per instance: [i*2] is the scale to animate from and [i*2+1] is the scale to
    /// reach. It is null until the first Animate call, and null again after the end, interrupt or
    /// forget callbacks.
    /// </summary>
    private int[] startEndWorldScale = null;
    private float duration;
    private bool dieAnimation;
    private float animationStartTime;
    private bool nonLinearAnimation;
    private float expKFactor;

    public InstanciedMeshBlockAnimatorScale(float duration, bool nonLinearAnimation, bool dieAnimation )
    {
        Diagnostics.Assert(duration > 0f);

        this.duration = duration;
        this.dieAnimation = dieAnimation;
        this.nonLinearAnimation = nonLinearAnimation;
        this.animationStartTime = -1f;
        // Sets the rate for the non-linear curve so that exp(expKFactor * duration) is 0.01,
        // putting the curve at 0.99 when the duration ends. Example: duration 2 gives about
        // -2.303, so at 1 second the curve is 1 - exp(-2.303) = 0.9.
        this.expKFactor = (float)Math.Log( 0.01 ) / duration;
    }


    #region InstanciedMeshBlockAnimator members

    public override void OnAnimationStart(InstanciedMeshBlock instanciedMeshBlock, float unityTime)
    {
        Diagnostics.Assert(instanciedMeshBlock.Closed);
        Diagnostics.Assert(instanciedMeshBlock.PixelsPerInstance == InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance);
        
        this.animationStartTime = unityTime;
    }

    public override float Animate(InstanciedMeshBlock instanciedMeshBlock, float unityTime)
    {
        Diagnostics.Assert(this.animationStartTime >= 0f);
        Diagnostics.Assert(instanciedMeshBlock.PixelsPerInstance == InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance);

        float result = this.animationStartTime + this.duration;

        // Past the end with nothing cached, no pass was computed, so the colors are left as they
        // are.
        if ( unityTime >= result && startEndWorldScale == null)
        {
            return result;
        }
        else if (startEndWorldScale == null)
        {
            InitStartWorldScale(instanciedMeshBlock);
        }

        Diagnostics.Assert(instanciedMeshBlock.PixelsPerInstance > 0);
        Diagnostics.Assert(this.duration > 0f);

        float animationT = unityTime - this.animationStartTime;

        // The exponential branch is not clamped and keeps climbing toward 1 after the end. The
        // linear branch is clamped to 0..1 and stays just under 1 at the end time because of the
        // added 0.001.
        float interpolatorValue = this.nonLinearAnimation
            ? 1f - (float)Math.Exp(expKFactor * animationT)
            : Math.Max(0f, Math.Min(1f, animationT / (this.duration + 0.001f)));

        int maxInstances = instanciedMeshBlock.MeshColors.Count / instanciedMeshBlock.PixelsPerInstance;

        int lowBitsMask = (1 << 8) - 1;
        int highBitsMask = lowBitsMask << 8;

        for (int i = 0; i < maxInstances; ++i)
        {
            Color32 scalePixel = instanciedMeshBlock.MeshColors[i * instanciedMeshBlock.PixelsPerInstance + IndexOfPixelThatContainsWorldScale];

            float startFloat = this.startEndWorldScale[i * 2];
            float endFloat = this.startEndWorldScale[i * 2 + 1];


            // Blends the stored pair and truncates it to an int, which is then split into the low
            // and high bytes written back to red and green.
            int animationVal = (int)(startFloat * (1f - interpolatorValue) + endFloat * interpolatorValue);


            int y = animationVal & lowBitsMask;
            int yHighBits = ((animationVal & highBitsMask) >> 8);

            scalePixel.r = (byte)y;
            scalePixel.g = (byte)yHighBits;
            instanciedMeshBlock.MeshColors[i * instanciedMeshBlock.PixelsPerInstance + IndexOfPixelThatContainsWorldScale] = scalePixel;
        }

        return result;
    }

    public override bool OnAnimationEnd(InstanciedMeshBlock instanciedMeshBlock)
    {
        this.startEndWorldScale = null;

        // Returns the stored flag to the caller of the end callback.
        return this.dieAnimation;
    }

    public override void OnAnimatorInterrupted(InstanciedMeshBlock instanciedMeshBlock, float unityTime)
    {
        base.OnAnimatorInterrupted(instanciedMeshBlock, unityTime);

        // A final pass at the interruption time leaves each scale where it stopped, and only then
        // is the cache dropped.
        Animate(instanciedMeshBlock, unityTime);

        this.startEndWorldScale = null;
    }

    public override void OnAnimatorForgotten(InstanciedMeshBlock instanciedMeshBlock)
    {
        base.OnAnimatorForgotten(instanciedMeshBlock);

        this.startEndWorldScale = null;
    }

    #endregion

    private void InitStartWorldScale(InstanciedMeshBlock instanciedMeshBlock)
    {
        Diagnostics.Assert(instanciedMeshBlock.PixelsPerInstance == InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance);

        int maxInstances = instanciedMeshBlock.MeshColors.Count / instanciedMeshBlock.PixelsPerInstance;
        this.startEndWorldScale = new int[maxInstances * 2];

        int lastObjectInfosIndex = -1;
        int lastPartIndex = -1;

        for (int instanceIndex = 0; instanceIndex < maxInstances; ++instanceIndex)
        {
            int currentObjectIndex = instanciedMeshBlock.MeshIndices[instanceIndex];
            if (currentObjectIndex != lastObjectInfosIndex)
            {
                lastPartIndex = 0;
                lastObjectInfosIndex = currentObjectIndex;
            }
            else
            {
                lastPartIndex++;
            }

            Color32 scalePixel = instanciedMeshBlock.MeshColors[instanceIndex * instanciedMeshBlock.PixelsPerInstance + IndexOfPixelThatContainsWorldScale];

            // Reads the current encoded scale as the full size, with the low byte from red and the
            // high byte from green.
            int encodedY = scalePixel.r;
            int zeroIsLowBitsOneIsHighBits = scalePixel.g;
            int end = (zeroIsLowBitsOneIsHighBits << 8) + encodedY;

            int dieAnimationAsInt = this.dieAnimation ? 1 : 0;
            int invDieAnimationAsInt = 1 - dieAnimationAsInt;
            
            const int start = 0;

            // With dieAnimation, zero goes in the second slot so the scale shrinks to nothing;
            // otherwise zero comes first and the instance grows to its current scale.
            this.startEndWorldScale[instanceIndex * 2 + dieAnimationAsInt] = start;
            this.startEndWorldScale[instanceIndex * 2 + invDieAnimationAsInt] = end;
        }
    }
}
