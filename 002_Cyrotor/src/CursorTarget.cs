/*
 * Cursor target whose tooltip class, content and context come from editable fields, and which
 * records each mouse cursor key it adds so they can all be removed later. Destruction removes
 * those keys and resets the tooltip fields.
 */
using System.Collections.Generic;

using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;


public class CursorTarget : Cyrotor.Unity.View.CursorTarget
{
	public string EditableTooltipClass = string.Empty;

	public string EditableTooltipContent = string.Empty;

	public object EditableTooltipContext;

	private List<StaticString> mouseKeyesAdded;

	#region IOnMouseEvent members

	public override StaticString TooltipClass
	{
		get { return this.EditableTooltipClass; }
	}

	public override string TooltipContent
	{
		get { return this.EditableTooltipContent; }
	}

	public override object TooltipContext
	{
		get { return this.EditableTooltipContext; }
	}

	#endregion

	public void AddMouseKey(StaticString key)
	{
		var mouseCursorService = Cyrotor.Unity.Framework.Services.GetService<IMouseCursorService>();
		Diagnostics.Assert(mouseCursorService != null);

		if (this.mouseKeyesAdded == null)
		{
			this.mouseKeyesAdded = new List<StaticString>();
		}
		// The key is recorded before being forwarded so RemoveMouseKeyAdded can undo it; the
		// service asserts against a key already present.
		this.mouseKeyesAdded.Add(key);
		mouseCursorService.AddKey(key);
	}

	protected void RemoveMouseKeyAdded()
	{
		if (this.mouseKeyesAdded != null)
		{
			var mouseCursorService = Cyrotor.Unity.Framework.Services.GetService<IMouseCursorService>();
			Diagnostics.Assert(mouseCursorService != null);

			for (int i = 0; i < this.mouseKeyesAdded.Count; i++)
			{
				mouseCursorService.RemoveKey(this.mouseKeyesAdded[i]);
			}

			// Clearing lets a second call remove nothing instead of removing the same keys again.
			this.mouseKeyesAdded.Clear();
		}
	}

	protected virtual void OnDestroy()
	{
		// Keys are removed on destroy so the cursor service does not keep keys from a destroyed
		// target.
		this.RemoveMouseKeyAdded();

		this.EditableTooltipClass = string.Empty;
		this.EditableTooltipContent = string.Empty;
		this.EditableTooltipContext = null;
	}
}
