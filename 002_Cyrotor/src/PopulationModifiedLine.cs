/*
 * Fills one notification line about a city's population change, and wires its button to the client
 * with the city as data.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

    public class PopulationModifiedLine : UnityEngine.MonoBehaviour
    {
        public AgeControlButton SelectButton;
        public AgePrimitiveLabel EvolutionLabel;
        
        public void RefreshContent(City city, float oldPopulation, float newPopulation, GameObject client)
        {
            IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
            Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");

            this.SelectButton.OnActivateObject = client;
            this.SelectButton.OnActivateDataObject = city;

            // The message depends only on the direction of the change, and both messages show the
            // new population rounded to a whole number. Equal values fall to the decreased
            // message, e.g. old 5 and new 5 read as a decrease.
            if (newPopulation > oldPopulation)
                this.EvolutionLabel.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%NotificationPopulationIncreased"), new object[]
                {
                    city.LocalizedName, Mathf.RoundToInt(newPopulation) 
                });
            else
                this.EvolutionLabel.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%NotificationPopulationDecreased"), new object[]
                {
                    city.LocalizedName, Mathf.RoundToInt(newPopulation) 
                });
        }
    }
