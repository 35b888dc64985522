/*
 * Shows the faction description, name and color of the one major empire passed as the only show
 * parameter; any other parameter count closes the panel at once. The faction description is bound
 * on show and unbound on hide, so each show rebinds it to the empire that was passed.
 */
namespace Cyrotor.Unity.Gui
{
    using Cyrotor.Unity.Localization;
    using System.Collections;
    using Cyrotor.Unity;
    using Cyrotor.Unity.Game;
    using Cyrotor.Unity.Gui;

    public class EmpireInformationModalPanel : GuiPlayerControllerModalPanel
    {
        public FactionGuiDescription FactionGuiDescription;
        public AgePrimitiveLabel LeaderName;

        protected override IEnumerator OnHide(bool instant)
        {
            this.FactionGuiDescription.Unbind();
            yield return base.OnHide(instant);
        }

        protected override IEnumerator OnShow(params object[] parameters)
        {
            yield return base.OnShow(parameters);

            if (parameters.Length == 1)
            {
                MajorEmpire empire = parameters[0] as MajorEmpire;
                this.FactionGuiDescription.Bind(empire.Faction, false);
                this.FactionGuiDescription.RefreshContent();

                // The leader label shows the empire's localized name, tinted in the empire's
                // color.
                this.LeaderName.Text = empire.LocalizedName;
                this.LeaderName.TintColor = empire.Color;
            }
            else
            {
                this.Hide(false);
            }
        }

        private void OnCloseCB(UnityEngine.GameObject obj)
        {
            this.HandleCancelRequest();
        }
    }
}
