/*
 * Cursor target base whose overridable flags default to highlighting only visible entities, with
 * no detection needed to highlight or select.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public abstract class AbstractEntityWorldCursorTarget : CursorTarget
{
	public virtual bool HighlightRequiresDetection
	{
		get { return false; }
	}

	public virtual bool HighlightRequiresVisibility
	{
		get { return true; }
	}

	public virtual bool SelectionRequiresDetection
	{
		get { return false; }
	}
}
