/*
 * Base panel for medal notifications. OnShow sets the header and then calls LoadQuest,
 * LoadMedalImage, LoadSummary and LoadStep in that order. A subclass must set MedalQuest in its
 * LoadQuest override before LoadMedalImage reads it. LoadSummary and LoadStep do nothing here and
 * are meant to be overridden; LoadMedalImage stores questGuiElement for them to use. OnHide clears
 * the quest, empire and department references.
 */
using System.Collections;
using System.Text;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;
using Diagnostics = Cyrotor.Diagnostics;

public class NotificationPanelMedal : NotificationPanelBase
{
    #region Editor properties
    public QuestSummary MedalDescription;
    public QuestStepItem MedalStepItem;
    #endregion


    #region Private members
    protected Game game;
    protected Empire empire;
    protected DepartmentOfForeignAffairs departmentOfForeignAffairs;
    protected QuestGuiElement questGuiElement;
    protected StringBuilder temp;
    #endregion

    protected Quest MedalQuest { get; set; }

    /// <summary>
    /// Looks up the GuiElement named after the quest definition and uses its victory-size icon as
    /// the background. If no element is found, it logs a warning and clears the image.
    /// questGuiElement is null unless the element is a QuestGuiElement.
    /// </summary>
    protected void LoadMedalImage()
    {
        GuiElement guiElement;
        if (this.GuiService.GuiPanelHelper.TryGetGuiElement(this.MedalQuest.QuestDefinition.Name, out guiElement))
        {
            Texture2D texture;
            if (this.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.MoodVictory, out texture))
            {
                this.ImmersiveImage.Image = texture;
            }
        }
        else
        {
            Diagnostics.LogWarning("Could not find GuiElement for quest: {0}", new object[]
            {
                this.MedalQuest.QuestDefinition.Name
            });
            this.ImmersiveImage.Image = null;
        }
        this.questGuiElement = (guiElement as QuestGuiElement);
    }

    /// <summary>
    /// Takes the empire from the raised event and caches its foreign affairs department. A missing
    /// empire logs an error and hides the panel.
    /// </summary>
    protected virtual void LoadQuest()
    {
        GameEvent gameEvent = (GameEvent)this.guiNotification.RaisedEvent;
        this.empire = (gameEvent.Empire as Empire);
        if (this.empire == null)
        {
            Diagnostics.LogError("Missing Empire", new object[0]);
            this.Hide(true);
            return;
        }
        this.departmentOfForeignAffairs = this.empire.GetAgency<DepartmentOfForeignAffairs>();
    }

    protected virtual void LoadStep()
    {
    }

    protected virtual void LoadSummary()
    {
    }

    protected override IEnumerator OnHide(bool instant)
    {
        this.game = null;
        this.MedalQuest = null;
        this.empire = null;
        this.departmentOfForeignAffairs = null;
        yield return base.OnHide(instant);
    }

    /// <summary>
    /// The four load steps run in a fixed order because each later step reads state set by an
    /// earlier one.
    /// </summary>
    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        if (this.guiNotification == null || this.notificationItem == null)
        {
            yield break;
        }
        this.SetHeader();
        this.LoadQuest();
        this.LoadMedalImage();
        this.LoadSummary();
        this.LoadStep();
    }
}
