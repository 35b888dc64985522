/*
 * Fills a notification row for a finished construction. It shows the city's region name, the
 * completed item, and the item now at the head of the city's construction queue, or an empty-queue
 * title when there is none. The title, icon and tooltip come from the shared base-class helper.
 */
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class ConstructionCompleteLine : ConstructionStatusLine
{
    public AgeControlButton SelectButton;

    public AgePrimitiveLabel CityTitle;

    public AgePrimitiveImage CompletedIcon;

    public AgePrimitiveLabel CompletedTitle;

    public AgePrimitiveImage NextIcon;

    public AgePrimitiveLabel NextTitle;

    public AgePrimitiveLabel NextEmptyTitle;

    public ConstructionCompleteLine()
    {
    }

    public void RefreshContent(City city, ConstructibleElement constructible, GameObject client)
    {
        Construction construction = null;
        this.SelectButton.OnActivateObject = client;
        this.SelectButton.OnActivateDataObject = city;
        this.CityTitle.Text = city.Region.LocalizedName;
        base.RefreshConstructible(constructible, city, this.CompletedTitle, this.CompletedIcon);
        DepartmentOfIndustry agency = city.Empire.GetAgency<DepartmentOfIndustry>();
        // Peek reads the next construction without removing it, and a missing queue is treated
        // like an empty one.
        ConstructionQueue constructionQueue = agency.GetConstructionQueue(city);
        if (constructionQueue != null)
        {
            construction = constructionQueue.Peek();
        }
        if (construction == null)
        {
            // The icon and title for the next item are hidden, and the empty title is shown
            // instead.
            this.NextIcon.AgeTransform.Visible = false;
            this.NextTitle.AgeTransform.Visible = false;
            this.NextEmptyTitle.AgeTransform.Visible = true;
            return;
        }
        base.RefreshConstructible(construction.ConstructibleElement, city, this.NextTitle, this.NextIcon);
        this.NextIcon.AgeTransform.Visible = true;
        this.NextTitle.AgeTransform.Visible = true;
        this.NextEmptyTitle.AgeTransform.Visible = false;
    }
}
