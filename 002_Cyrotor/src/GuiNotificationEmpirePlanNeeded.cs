/*
 * Opens the empire plan modal panel when an empire needs to pick a plan and keeps the notification
 * until a plan is chosen. LoadEvent looks up the empire's planning department and subscribes to
 * its plan queue changes, and ReleaseEvent unsubscribes and drops the department. When the queue
 * changes and a plan has been chosen, the notification destroys itself through the notification
 * service.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class GuiNotificationEmpirePlanNeeded : GuiNotification
{
   #region Constructor

   public GuiNotificationEmpirePlanNeeded()
   {
      // Lets end of turn be refused once while no plan is chosen; see CanProcessEndTurn.
      dismissCounter = 1;
      Priority = GuiNotificationPriority.Default;
      GuiNotificationPanelType = typeof(EmpirePlanModalPanel);
   }
   #endregion

   #region GuiNotification overrides

   /// <summary>
   /// Dismissable when nothing is loaded, when the empire has no cities, or once a plan has been
   /// chosen.
   /// </summary>
   public override bool CanDismiss()
   {
      if (departmentOfPlanificationAndDevelopment == null)
      {
         return true;
      }

      Diagnostics.Assert(departmentOfPlanificationAndDevelopment.Empire != null);
      return (departmentOfPlanificationAndDevelopment.Empire.GetAgency<DepartmentOfTheInterior>().Cities.Count <= 0 || departmentOfPlanificationAndDevelopment.IsEmpirePlanChoiced);
   }

   public override bool CanProcessEndTurn()
   {
      if (departmentOfPlanificationAndDevelopment != null)
      {
         if (departmentOfPlanificationAndDevelopment.Empire.GetAgency<DepartmentOfTheInterior>().Cities.Count > 0)
         {
            if (departmentOfPlanificationAndDevelopment.IsEmpirePlanChoiced)
            {
               return true;
            }
            else
            {
              // Example: with dismissCounter at 1, the first end-turn attempt without a chosen
              // plan lowers it to 0 and is blocked; the next attempt returns true.
              if (dismissCounter > 0)
               {
                  dismissCounter--;
                  return false;
               }
               return true;
               
            }
         }
         return true;
      }
      return true;
   }

   public override bool LoadEvent(Cyrotor.Unity.Event.Event raisedEvent)
   {
      if ((raisedEvent is EventEmpirePlanNeeded) && base.LoadEvent(raisedEvent))
      {
         EventEmpirePlanNeeded eventEmpirePlanNeeded = raisedEvent as EventEmpirePlanNeeded;

         // The subscription made here must be undone in ReleaseEvent, which also clears the field
         // so that the Can* checks see the released state.
         departmentOfPlanificationAndDevelopment = eventEmpirePlanNeeded.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
         departmentOfPlanificationAndDevelopment.EmpirePlanQueueChanged += DepartmentOfPlanificationAndDevelopment_EmpirePlanQueueChanged;
         return true;
      }

      return false;
   }

   public override void ReleaseEvent()
   {
      base.ReleaseEvent();

      if (departmentOfPlanificationAndDevelopment != null)
      {
         departmentOfPlanificationAndDevelopment.EmpirePlanQueueChanged -= DepartmentOfPlanificationAndDevelopment_EmpirePlanQueueChanged;
         departmentOfPlanificationAndDevelopment = null;
      }
   }
   #endregion

   #region Private methods

   private void DepartmentOfPlanificationAndDevelopment_EmpirePlanQueueChanged(object sender, ConstructionChangeEventArgs e)
   {
      Diagnostics.Assert(departmentOfPlanificationAndDevelopment != null);
      // Queue changes that leave no plan chosen keep the notification alive.
      if (departmentOfPlanificationAndDevelopment.IsEmpirePlanChoiced)
      {
         this.GuiNotificationService.DestroyNotification(this);
      }
   }
   
   #endregion

   #region Private fields
   private int dismissCounter;
   private DepartmentOfPlanificationAndDevelopment departmentOfPlanificationAndDevelopment;
   #endregion
}
