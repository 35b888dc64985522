using System;

namespace Cyrotor.Unity.AI.Amas
{
    /// <summary>
    /// Finds a value in [min, max] from feedback alone: each feedback moves the value by the
    /// current step, which doubles while the feedbacks keep the same direction and is divided by
    /// three when the direction turns; a Good feedback only narrows the step.
    /// </summary>
    public class AdaptiveValueTracker
    {
        private const float StepIncrease = 2f;

        private const float StepDecrease = 1f / 3f;

        private Feedback lastFeedback = Feedback.Good;

        public AdaptiveValueTracker(float value, float minimum, float maximum, float step)
        {
            if (minimum > maximum)
            {
                throw new ArgumentException("The minimum is above the maximum.");
            }

            this.Minimum = minimum;
            this.Maximum = maximum;
            this.Value = System.Math.Min(System.Math.Max(value, minimum), maximum);
            this.Step = System.Math.Abs(step);
        }

        public enum Feedback
        {
            Good,
            Increase,
            Decrease,
        }

        public float Minimum { get; private set; }

        public float Maximum { get; private set; }

        public float Value { get; private set; }

        public float Step { get; private set; }

        public void Adjust(Feedback feedback)
        {
            if (feedback == Feedback.Good)
            {
                this.Step *= StepDecrease;
                this.lastFeedback = feedback;
                return;
            }

            if (this.lastFeedback != Feedback.Good)
            {
                this.Step *= (feedback == this.lastFeedback) ? StepIncrease : StepDecrease;
            }

            float value = (feedback == Feedback.Increase) ? this.Value + this.Step : this.Value - this.Step;
            this.Value = System.Math.Min(System.Math.Max(value, this.Minimum), this.Maximum);
            this.lastFeedback = feedback;
        }
    }
}
