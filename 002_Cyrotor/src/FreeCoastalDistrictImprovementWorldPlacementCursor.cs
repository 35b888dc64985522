/*
 * A coastal district improvement placement cursor that also implements the caption interface,
 * adding no behaviour of its own.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;

public class FreeCoastalDistrictImprovementWorldPlacementCursor : CoastalDistrictImprovementWorldPlacementCursor, IWorldPlacementCursorWithCaption
	{
        public FreeCoastalDistrictImprovementWorldPlacementCursor()
        {
        }
    }
