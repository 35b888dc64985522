/*
 * Plays occasional alternative idle animations on the pawn animators found under a unit. Ignite
 * collects them and seeds one random penalty per pawn, or disables the component if there are
 * none. Each Update can first switch the animators off while the unit's position is outside the
 * camera viewport. Then, every IntervalInSecond, it picks one pawn and rolls whether that pawn
 * plays. Penalties rise on the pawn that played and on the pawns that saw it play, and they decay
 * when nobody plays, which makes repeats less likely. Update does nothing until Ignite has set
 * PawnAnimators.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using UnityEngine;

public class WorldUnitAnimatorConstraint : MonoBehaviour
{
    public float IntervalInSecond = 3.0f;
    /// <summary>
    /// Only the first entry is read. It is the threshold that a roll in [0,1] plus the chosen
    /// pawn's penalty must fall below.
    /// </summary>
    public float[] AlternativeIdleWeight = new float[] { 0.1f };
    public float RandomPenaltyWhenPlayed = 2.0f;
    public float RandomPenaltyWhenAnotherPlayed = 0.75f;
    /// <summary>
    /// Subtracted once per interval from each pawn when no pawn played; the result is floored at 0.
    /// </summary>
    public float RandomPenaltyRegainEachTurn = 0.05f;
    /// <summary>
    /// Upper multiplier of both penalty ranges. With the defaults, the pawn that played gains
    /// between 2 and 4.
    /// </summary>
    public float MaxPenaltyModifier = 2.0f;

    private float timer = 0;
    private float[] randomPenalty = null;
    private WorldPawnAnimatorConstraint[] PawnAnimators { get; set; }
    private bool canDeactivateAnimator = false;

    public IEnumerator Ignite(bool deactivateAnimator = true)
    {
        this.PawnAnimators = this.GetComponentsInChildren<WorldPawnAnimatorConstraint>();
        if ((this.PawnAnimators == null) || (this.PawnAnimators.Length == 0))
        {
            this.enabled = false;
        }
        else
        {
            this.randomPenalty = new float[this.PawnAnimators.Length];
            for (int i = 0; i < this.PawnAnimators.Length; i++)
            {
                // With the defaults a pawn starts with a penalty of up to 2. At 0.05 regained per
                // 3-second interval, a penalty of 2 needs about 38 quiet intervals to drop below
                // the 0.1 threshold.
                this.randomPenalty[i] = UnityEngine.Random.Range(0.0f, this.RandomPenaltyWhenPlayed);
            }
        }

        this.canDeactivateAnimator = deactivateAnimator;
        // The coroutine finishes on its first step without yielding a value.
        yield break;
    }

    protected virtual void Update()
    {
        if (this.PawnAnimators == null)
        {
            return;
        }

        if (this.canDeactivateAnimator)
        {
            ICameraService cameraService = Services.GetService<ICameraService>();
            if (cameraService != null)
            {
                // In viewport coordinates, x and y run from 0 to 1 across the screen and a
                // negative z means behind the camera. Only the unit's pivot is tested.
                Vector3 viewSpacePosition = cameraService.Camera.WorldToViewportPoint(this.transform.position);
                bool objectShouldBeActive = true;
                if ((viewSpacePosition.z < 0)
                    || (viewSpacePosition.x < 0) || (viewSpacePosition.x > 1)
                    || (viewSpacePosition.y < 0) || (viewSpacePosition.y > 1))
                {
                    objectShouldBeActive = false;
                }

                for (int index = 0; index < this.PawnAnimators.Length; index++)
                {
                    this.PawnAnimators[index].Animator.enabled = objectShouldBeActive;
                    // The pawn component is toggled along with its Animator because the loop below
                    // skips disabled pawns.
                    this.PawnAnimators[index].enabled = objectShouldBeActive;
                }

                if (objectShouldBeActive == false)
                {
                    // The timer does not advance while the unit is off screen.
                    return;
                }
            }
        }
        
        this.timer += Time.deltaTime;
        if (this.timer > this.IntervalInSecond)
        {
            // The timer is reset to zero, so time beyond the interval is discarded.
            this.timer = 0.0f;
            // The integer overload excludes the upper bound, so the pick is always a valid pawn
            // index.
            int playAnimation = UnityEngine.Random.Range(0, this.PawnAnimators.Length);

            // Index 0 selects both the threshold entry and the RandomIdle value sent to the
            // animator. Example: a penalty of 0.02 and a roll of 0.05 make 0.07, which is below
            // 0.1, so the pawn plays.
            int index = 0;

            // We select the animation only for one, if we stop when seeking
            bool playAnimationActivated = UnityEngine.Random.Range(0.0f, 1.0f) + this.randomPenalty[playAnimation] < this.AlternativeIdleWeight[index];

            for (int i = 0; i < this.PawnAnimators.Length; i++)
            {
                // Skipped pawns neither play nor change their penalty, even when one of them was
                // picked.
                if (this.PawnAnimators[i].enabled == false)
                {
                    continue;
                }

                if (this.PawnAnimators[i].Animator.gameObject.activeSelf == false)
                {
                    continue;
                }

                if (i == playAnimation && playAnimationActivated == true)
                {
                    this.PawnAnimators[i].Animator.SetInteger("RandomIdle", index);
                    this.randomPenalty[i] += UnityEngine.Random.Range(this.RandomPenaltyWhenPlayed, this.RandomPenaltyWhenPlayed * this.MaxPenaltyModifier);
                }
                else
                {
                    // -1 sends every pawn other than the one playing back to its normal idle.
                    this.PawnAnimators[i].Animator.SetInteger("RandomIdle", -1);

                    if (playAnimationActivated == true)
                    {
                        // With the defaults, each onlooker gains between 0.75 and 1.5.
                        this.randomPenalty[i] += UnityEngine.Random.Range(this.RandomPenaltyWhenAnotherPlayed, this.RandomPenaltyWhenAnotherPlayed * this.MaxPenaltyModifier);
                    }
                    else
                    {
                        this.randomPenalty[i] = Mathf.Max(0, this.randomPenalty[i] - this.RandomPenaltyRegainEachTurn);
                    }
                }
            }
        }
    }
}
