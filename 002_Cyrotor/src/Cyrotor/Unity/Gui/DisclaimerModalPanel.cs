/*
 * Shows a sequence of disclaimers that must each be accepted, or a single informative notice. Show
 * stores three parallel arrays and steps through them one index per accept, writing an
 * acknowledgment flag to the registry for entries that have a key; declining quits the
 * application. ShowInformative swaps the accept and decline buttons for the more-info and next
 * buttons and does not touch the arrays.
 */
namespace Cyrotor.Unity.Gui
{
    using Cyrotor.Unity.Game;
    using Cyrotor.Unity.Framework;

    public class DisclaimerModalPanel : GuiModalPanel
    {
        public AgePrimitiveLabel Title;
        public AgeControlScrollView ContentSW;
        public AgePrimitiveLabel Content;
        public AgeControlButton AcceptButton;
        public AgeControlButton DeclineButton;
        public AgeControlButton MoreInfoButton;
        public AgeControlButton NextButton;

        private string[] titles;
        private string[] contents;
        private Cyrotor.StaticString[] disclaimerAcknowledgeds;
        /// <summary>
        /// This index points into all three arrays at once; Show resets it to 0.
        /// </summary>
        private int currentDisclaimerIndex;

        public void Show(string[] titles, string[] contents, Cyrotor.StaticString[] disclaimerAcknowledgeds)
        {
            // The three arrays must have equal lengths; an empty array would fail at the index-0
            // read below.
            Cyrotor.Diagnostics.Assert(titles.Length == contents.Length);
            Cyrotor.Diagnostics.Assert(titles.Length == disclaimerAcknowledgeds.Length);

            this.titles = titles;
            this.contents = contents;
            this.disclaimerAcknowledgeds = disclaimerAcknowledgeds;

            this.currentDisclaimerIndex = 0;
            this.Title.Text = titles[currentDisclaimerIndex];
            this.Content.Text = contents[currentDisclaimerIndex];
            this.ContentSW.ResetUp();

            this.AcceptButton.AgeTransform.Visible = true;
            this.DeclineButton.AgeTransform.Visible = true;
            this.MoreInfoButton.AgeTransform.Visible = false;
            this.NextButton.AgeTransform.Visible = false;
            this.Show(new object[0]);
        }

        public void ShowInformative(string title, string description)
        {
            this.Title.Text = title;
            this.Content.Text = description;
            this.AcceptButton.AgeTransform.Visible = false;
            this.DeclineButton.AgeTransform.Visible = false;
            this.MoreInfoButton.AgeTransform.Visible = true;
            this.NextButton.AgeTransform.Visible = true;
            this.Show(new object[0]);
        }

        public override bool HandleCancelRequest()
        {
            // Returns true without hiding or calling the base, so a cancel request leaves the
            // panel open.
            return true;
        }

        public void OnAcceptCB(UnityEngine.GameObject obj)
        {
            // A null key skips the registry write, but the sequence still advances.
            if (this.disclaimerAcknowledgeds[this.currentDisclaimerIndex] != null)
            {
                Cyrotor.Unity.Framework.Application.Registry.SetValue(this.disclaimerAcknowledgeds[this.currentDisclaimerIndex], true);
            }

            // With three disclaimers, accepting at index 2 gives 3, which is not less than 3, so
            // the panel hides.
            if (this.currentDisclaimerIndex + 1 < this.titles.Length)
            {
                this.currentDisclaimerIndex++;
                this.Title.Text = this.titles[this.currentDisclaimerIndex];
                this.Content.Text = this.contents[this.currentDisclaimerIndex];
            }
            else
            {
                this.Hide(false);
            }
        }

        private void OnDeclineCB(UnityEngine.GameObject obj)
        {
            Cyrotor.Unity.Framework.Application.Quit();
        }

        private void OnMoreInfoCB(UnityEngine.GameObject obj)
        {
            // Opens a fixed web page through the operating system's shell.
            System.Diagnostics.Process.Start("http://promo.gamepublisher.example/Free-Weekend/");
        }

        private void OnNextCB(UnityEngine.GameObject obj)
        {
            this.Hide(false);
        }
    }
}
