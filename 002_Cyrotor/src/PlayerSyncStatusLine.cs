/*
 * Shows one player's name with a tinted sync icon and a tooltip key that match that player's
 * synchronization state. Synchronized is green; Unset and TurnMismatch are gray; ChecksumMismatch
 * and PlayerMismatch are red; MethodMismatch is yellow.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

    public class PlayerSyncStatusLine : UnityEngine.MonoBehaviour
    {
        public AgeTransform AgeTransform;
		public AgePrimitiveImage SyncStatusImage;
        public AgePrimitiveLabel PlayerNameLabel;
        
        /// <summary>
        /// The name label is set before the switch, so it is already updated even when an unknown
        /// state throws.
        /// </summary>
        public virtual void RefreshContent(string playerName, SynchronizationState status)
        {
            this.PlayerNameLabel.Text = playerName;
			switch (status)
			{
			case SynchronizationState.Synchronized:
        	    AgeTransform.AgeTooltip.Content = "%MultiplayerSyncPlayerSynchronized";
				this.SyncStatusImage.TintColor = Color.green;
				break;

			case SynchronizationState.Unset:
        	    AgeTransform.AgeTooltip.Content = "%MultiplayerSyncPlayerUnset";
				this.SyncStatusImage.TintColor = Color.gray;
				break;

			case SynchronizationState.TurnMismatch:
        	    AgeTransform.AgeTooltip.Content = "%MultiplayerSyncPlayerTurnMismatch";
				this.SyncStatusImage.TintColor = Color.gray;
				break;

			case SynchronizationState.ChecksumMismatch:
        	    AgeTransform.AgeTooltip.Content = "%MultiplayerSyncPlayerDesync";
				this.SyncStatusImage.TintColor = Color.red;
				break;

			case SynchronizationState.PlayerMismatch:
        	    AgeTransform.AgeTooltip.Content = "%MultiplayerSyncPlayerPlayerMismatch";
				this.SyncStatusImage.TintColor = Color.red;
				break;

			case SynchronizationState.MethodMismatch:
        	    AgeTransform.AgeTooltip.Content = "%MultiplayerSyncPlayerMethodMismatch";
				this.SyncStatusImage.TintColor = Color.yellow;
				break;
			// Any state without a case throws ArgumentOutOfRangeException, so a new enum value
			// needs its own tooltip and color here.
			default:
					throw new ArgumentOutOfRangeException("status");
			}
        }
    }
