/*
 * Draws an immediate-mode debug table of evaluation results with a details panel to its right. The
 * table has one row per evaluated element showing its final interest, and each row can expand into
 * one row per output with raw, utility, context and interest values. The list overload of OnGUI
 * lets the user pick one entry from a combo box and passes it to the single-entry overload, which
 * calls ElementEvaluationDataOnGUI. That method measures the table, reserves a layout rect, and
 * draws the header, element rows and OutputResultsOnGUI inside a GUI group. Every cell goes
 * through TestSelection, which stores the clicked cell in instance fields, and DetailsWindowOnGUI
 * reads those fields to pick a detail view. Selection, combo box and scroll state live on the
 * instance and carry over between frames, so one instance should be kept for each panel.
 */
#define UNITY_EDITOR

using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Cyrotor.Extensions;
using Cyrotor.Unity.AI.Decision;



namespace Cyrotor.Unity.AI.Evaluation.Diagnostics
{
	/// <summary>
	/// TElement is shown only through ToString(). TContext is the decision context type shared with
	/// the evaluation data and output results.
	/// </summary>
	public class ElementEvaluationGUILayoutDebugger<TElement, TContext> where TContext : IDecisionMakerContext
	{
		/// <summary>
		/// Identifies the column of the clicked cell. DetailsWindowOnGUI acts only on
		/// GlobalInterest for element rows and on RawValue, UtilityValue, ContextValue and
		/// InterestValue for output rows. Every other column records the selection but shows no
		/// details.
		/// </summary>
		private enum ColumnId
		{
			None = 0,

			ElementName,
			
			GlobalInterest,

			OutputName,

			RawValue,

			UtilityValue,

			ContextValue,

			InterestValue,
		}



		/// <summary>
		/// Header is 0, which is the field default, and it also means that no detail view is shown.
		/// </summary>
		private enum RowId
		{
			Header = 0,

			ElementRow,

			OutputRow,
		}



		/// <summary>
		/// Used as the padding of the background styles and as the inset of the details panel text.
		/// </summary>
		private const int Margin = 4;

		/// <summary>
		/// Includes the RowHeight-wide foldout column, so the name cell is 210 - 25 = 185 px wide.
		/// </summary>
		private const float ElementColumnWidth = 210f;

		private const float ScoreColumnWidth = 60f;

		private const float RowHeight = 25f;

		/// <summary>
		/// Equals the element column plus four score columns: 210 + 4 * 60 = 450.
		/// </summary>
		private const float TableWidth = 450f;

		/// <summary>
		/// Width of the details panel to the right of the table, so the reserved rect is 450 + 900
		/// = 1350 px wide.
		/// </summary>
		private const float DetailsWidth = 900f;



		GUIContent toggleOffContent;
		GUIContent toggleOnContent;
		/// <summary>
		/// Indices 0 to 3 are background styles: 0 for element rows, 1 for output rows, and 2 for
		/// the bold header and the details panel background. Indices 4 to 6 are the title, detail
		/// and secondary detail text styles.
		/// </summary>
		GUIStyle[] guiStyle = new GUIStyle[7];


		bool isFancyLayoutMode;

		/// <summary>
		/// -1 means no element is selected. DetailsWindowOnGUI clamps this index to the current
		/// list.
		/// </summary>
		int selectedRowElementIndex = -1;

		/// <summary>
		/// Index into the full OutputResults list, including outputs hidden by IsOutputDisplayable,
		/// so it can index that list directly.
		/// </summary>
		int selectedRowOutputIndex = -1;

		ColumnId selectedColumnId;

		RowId selectedRowId;

		Vector2 comboBoxScrollPosition;

		/// <summary>
		/// Index into the list passed to the list overload of OnGUI. It is kept even when out of
		/// range, and then nothing is drawn.
		/// </summary>
		int selectedDataIndex;

		bool isExpanded;

		/// <summary>
		/// One scroll position is shared by every detail view, so the offset is kept when the
		/// selection changes.
		/// </summary>
		Vector2 detailsScrollPosition;



		/// <summary>
		/// Each background style gets its own new 2x2 texture, coloured through the SetColor
		/// extension. The toggle icons are not loaded here but on first draw in LoadResources.
		/// </summary>
		public ElementEvaluationGUILayoutDebugger(string name, bool fancyLayout)
		{
			this.Name = name;
			this.isFancyLayoutMode = fancyLayout;


			var rectOffset = new RectOffset(Margin, Margin, Margin, Margin);

			var texture = new Texture2D(2, 2);
			texture.SetColor(new Color(0.1882353f, 0.1882353f, 0.1882353f));
			guiStyle[0] = new GUIStyle();
			guiStyle[0].normal.background = texture;
			guiStyle[0].normal.textColor = new Color(.8f, .8f, .8f);
			guiStyle[0].padding = rectOffset;

			texture = new Texture2D(2, 2);
			texture.SetColor(new Color(0.2509804f, 0.2509804f, 0.2509804f, 0.85f));
			guiStyle[1] = new GUIStyle();
			guiStyle[1].normal.background = texture;
			guiStyle[1].normal.textColor = new Color(.8f, .8f, .8f);
			guiStyle[1].padding = rectOffset;

			texture = new Texture2D(2, 2);
			texture.SetColor(new Color(0.14117648f, 0.14117648f, 0.14117648f, 0.85f));
			guiStyle[2] = new GUIStyle();
			guiStyle[2].normal.background = texture;
			guiStyle[2].normal.textColor = new Color(.8f, .8f, .8f);
			guiStyle[2].padding = rectOffset;
			guiStyle[2].fontStyle = FontStyle.Bold;

			texture = new Texture2D(2, 2);
			texture.SetColor(new Color(0.7529412f, 0.7529412f, 0.7529412f, 0.3f));
			guiStyle[3] = new GUIStyle();
			guiStyle[3].normal.background = texture;
			guiStyle[3].normal.textColor = new Color(.8f, .8f, .8f);
			guiStyle[3].padding = rectOffset;

			guiStyle[4] = new GUIStyle();		// Title style
			guiStyle[4].normal.textColor = new Color(.8f, .8f, .8f);
			guiStyle[4].fontStyle = FontStyle.Bold;

			guiStyle[5] = new GUIStyle();        // Details style
			guiStyle[5].normal.textColor = new Color(.8f, .8f, .8f);

			guiStyle[6] = new GUIStyle();        // Secondary details style
			guiStyle[6].normal.textColor = new Color(0.5688889f, 0.5688889f, 0.5688889f);
		}



		public string Name { get; private set; }

		private GUIStyle DetailStyle
		{
			get { return this.guiStyle[5]; }
		}

		private GUIStyle DetailSecondaryStyle
		{
			get { return this.guiStyle[6]; }
		}

		private GUIStyle TitleStyle
		{
			get { return this.guiStyle[4]; }
		}



		public void OnGUI(IList<EvaluationData<TElement, TContext>> decisionMakerEvaluationData, bool displayTitle = true)
		{
			if (displayTitle)
			{
				if (TitleStyle != null)
				{
					GUILayout.Label(this.Name, TitleStyle);
				}
				else
				{
					GUILayout.Label(this.isFancyLayoutMode ? string.Format("<b>{0}</b>", this.Name) : this.Name);
				}
			}

			if (decisionMakerEvaluationData == null)
			{
				GUILayout.Label("No evaluation data");
				return;
			}

			// The combo box returns the chosen index. The expanded flag and the scroll position
			// are passed by ref so that they persist across frames.
			selectedDataIndex = Cyrotor.Unity.UI.GUILayout.ComboBox(selectedDataIndex, "Choice an evaluation data:", decisionMakerEvaluationData, ref isExpanded, ref comboBoxScrollPosition, 100f, GUILayout.Width(400));
			// Covers an empty list or a list that has shrunk below the stored index.
			if (selectedDataIndex < 0 || selectedDataIndex >= decisionMakerEvaluationData.Count)
			{
				return;
			}

			// Passes false so the title is not drawn a second time.
			OnGUI(decisionMakerEvaluationData[selectedDataIndex], false);
		}



		public void OnGUI(EvaluationData<TElement, TContext> decisionMakerEvaluationData, bool displayTitle = true)
		{
			if (displayTitle)
			{
				if (TitleStyle != null)
				{
					GUILayout.Label(this.Name, TitleStyle);
				}
				else
				{
					GUILayout.Label(this.isFancyLayoutMode ? string.Format("<b>{0}</b>", this.Name) : this.Name);
				}
			}

			if (decisionMakerEvaluationData == null)
			{
				return;
			}

			// A null ElementEvaluationData list makes the callee throw ArgumentNullException.
			ElementEvaluationDataOnGUI(decisionMakerEvaluationData.ElementEvaluationData);
		}



		private void ElementEvaluationDataOnGUI(List<ElementEvaluationData<TElement, TContext>> elementEvaluationData)
		{
			if (elementEvaluationData == null)
			{
				throw new ArgumentNullException("elementEvaluationData");
			}

			// Must run before the toggle buttons below, which use the lazily created contents.
			LoadResources();

			// The tint is forced to opaque white for the table and restored at the end.
			Color previousColor = GUI.color;
			GUI.color = new Color(1f, 1f, 1f, 1f);

			// Pre-pass for the reserved height: one header row, one row per element, plus the
			// displayable outputs of expanded elements. For example, 3 elements with one expanded
			// element that has 2 displayable outputs give (1 + 3 + 2) * 25 = 150.
			float tableHeight = ElementEvaluationGUILayoutDebugger<TElement, TContext>.RowHeight;
			for (int i = 0; i < elementEvaluationData.Count; i++)
			{
				ElementEvaluationData<TElement, TContext> evaluationData = elementEvaluationData[i];
				int rowsCount = 1 + (evaluationData.FoldoutState ? evaluationData.OutputResults.Count(IsOutputDisplayable) : 0);
				tableHeight += rowsCount * ElementEvaluationGUILayoutDebugger<TElement, TContext>.RowHeight;
			}

			// After the layout rect is reserved, every cell is placed with absolute GUI calls
			// relative to the group origins.
			var groupRect = GUILayoutUtility.GetRect(DetailsWidth + TableWidth, tableHeight);
			// Cell rects are relative to the group, so the mouse position is made relative to the
			// group origin before hit-testing.
			var relativeMousePosition = UnityEngine.Event.current.mousePosition - groupRect.position;
			// Only a left-button mouse-down changes the selection. Layout and repaint passes only
			// draw.
			bool selectionInProgress = UnityEngine.Event.current.type == EventType.MouseDown && UnityEngine.Event.current.button == 0;
			GUI.BeginGroup(new Rect(groupRect.x, groupRect.y, TableWidth, groupRect.height));
			float rowY = 0f;
			// From here on, tableHeight holds the height of one row, not the height of the table.
			tableHeight = ElementEvaluationGUILayoutDebugger<TElement, TContext>.RowHeight;
			float columnX = 0f;
			float columnWidth;
			var guiStyle = this.guiStyle[2];






			// The first header cell is an empty spacer above the foldout buttons. Clicking it
			// selects the Header row and clears the details.
			columnWidth = ElementEvaluationGUILayoutDebugger<TElement, TContext>.RowHeight;
			GUI.Label(new Rect(columnX, rowY, columnWidth, tableHeight), string.Empty, guiStyle);
			TestSelection(new Rect(columnX, rowY, columnWidth, tableHeight), -1, -1, RowId.Header, ColumnId.None, selectionInProgress, relativeMousePosition);
			columnX += columnWidth;

			// 210 - 25 = 185 px, which is the part of the element column left after the foldout
			// column.
			columnWidth = ElementEvaluationGUILayoutDebugger<TElement, TContext>.ElementColumnWidth - columnWidth;
			GUI.Label(new Rect(columnX, rowY, columnWidth, tableHeight), "Element name", guiStyle);
			TestSelection(new Rect(columnX, rowY, columnWidth, tableHeight), -1, -1, RowId.Header, ColumnId.ElementName, selectionInProgress, relativeMousePosition);
			columnX += columnWidth;

			columnWidth = ElementEvaluationGUILayoutDebugger<TElement, TContext>.ScoreColumnWidth;
			GUI.Label(new Rect(columnX, rowY, columnWidth, tableHeight), "Raw", guiStyle);
			TestSelection(new Rect(columnX, rowY, columnWidth, tableHeight), -1, -1, RowId.Header, ColumnId.RawValue, selectionInProgress, relativeMousePosition);
			columnX += columnWidth;

			columnWidth = ElementEvaluationGUILayoutDebugger<TElement, TContext>.ScoreColumnWidth;
			GUI.Label(new Rect(columnX, rowY, columnWidth, tableHeight), "Utility", guiStyle);
			TestSelection(new Rect(columnX, rowY, columnWidth, tableHeight), -1, -1, RowId.Header, ColumnId.UtilityValue, selectionInProgress, relativeMousePosition);
			columnX += columnWidth;

			columnWidth = ElementEvaluationGUILayoutDebugger<TElement, TContext>.ScoreColumnWidth;
			GUI.Label(new Rect(columnX, rowY, columnWidth, tableHeight), "Context", guiStyle);
			TestSelection(new Rect(columnX, rowY, columnWidth, tableHeight), -1, -1, RowId.Header, ColumnId.ContextValue, selectionInProgress, relativeMousePosition);
			columnX += columnWidth;

			columnWidth = ElementEvaluationGUILayoutDebugger<TElement, TContext>.ScoreColumnWidth;
			GUI.Label(new Rect(columnX, rowY, columnWidth, tableHeight), "Interest", guiStyle);
			TestSelection(new Rect(columnX, rowY, columnWidth, tableHeight), -1, -1, RowId.Header, ColumnId.InterestValue, selectionInProgress, relativeMousePosition);
			columnX += columnWidth;

			rowY += tableHeight;
			for (int i = 0; i < elementEvaluationData.Count; i++)
			{
				ElementEvaluationData<TElement, TContext> evaluationData = elementEvaluationData[i];

				// element background
				var titleStyle = this.guiStyle[0];
				columnX = 0f;
				columnWidth = ElementEvaluationGUILayoutDebugger<TElement, TContext>.RowHeight;
				// FoldoutState is stored on the data object, not on the debugger. A click made on
				// this frame changes it after the height pre-pass has already run with the old
				// state.
				if (GUI.Button(new Rect(columnX, rowY, columnWidth, tableHeight), evaluationData.FoldoutState ? toggleOnContent : toggleOffContent, titleStyle))
				{
					evaluationData.FoldoutState = !evaluationData.FoldoutState;
				}
				columnX += columnWidth;

				// 450 - 60 - 25 = 365 px, so the final interest lands in the last 60 px, under the
				// Interest header.
				columnWidth = ElementEvaluationGUILayoutDebugger<TElement, TContext>.TableWidth - ElementEvaluationGUILayoutDebugger<TElement, TContext>.ScoreColumnWidth - columnWidth;
				GUI.Label(new Rect(columnX, rowY, columnWidth, tableHeight), evaluationData.Element.ToString(), titleStyle);
				TestSelection(new Rect(columnX, rowY, columnWidth, tableHeight), i, -1, RowId.ElementRow, ColumnId.ElementName, selectionInProgress, relativeMousePosition);
				columnX += columnWidth;

				columnWidth = ElementEvaluationGUILayoutDebugger<TElement, TContext>.ScoreColumnWidth;
				GUI.Label(new Rect(columnX, rowY, columnWidth, tableHeight), evaluationData.FinalInterest.ToString("0.00"), titleStyle);
				TestSelection(new Rect(columnX, rowY, columnWidth, tableHeight), i, -1, RowId.ElementRow, ColumnId.GlobalInterest, selectionInProgress, relativeMousePosition);
				columnX += columnWidth;

				rowY += tableHeight;

				// A collapsed element skips its output group entirely.
				if (!evaluationData.FoldoutState)
				{
					continue;
				}

				float evaluationHeight = evaluationData.OutputResults.Count(IsOutputDisplayable) * ElementEvaluationGUILayoutDebugger<TElement, TContext>.RowHeight;
				// The nested group moves the origin down to rowY, so the mouse position is shifted
				// by the same amount before hit-testing.
				GUI.BeginGroup(new Rect(0f, rowY, ElementEvaluationGUILayoutDebugger<TElement, TContext>.TableWidth, evaluationHeight));
				var inGroupRelativeMousePosition = relativeMousePosition - new Vector2(0, rowY);
				OutputResultsOnGUI(evaluationData.OutputResults, i, selectionInProgress, inGroupRelativeMousePosition);
				GUI.EndGroup();
				rowY += evaluationHeight;
			}

			GUI.EndGroup();

			// The details panel sits right of the table and has the table's height, with style 2
			// as its background.
			GUI.BeginGroup(new Rect(groupRect.x + TableWidth, groupRect.y, DetailsWidth, groupRect.height), this.guiStyle[2]);
			DetailsWindowOnGUI(elementEvaluationData, groupRect.height);
			GUI.EndGroup();

			GUI.color = previousColor;
		}



		/// <summary>
		/// An output is hidden only when both its raw value and its interest are exactly zero. The
		/// height pre-pass and the drawing loop both use this test, and they must agree or rows
		/// spill past the reserved rect.
		/// </summary>
		private bool IsOutputDisplayable(OutputResult<TContext> outputResult)
		{
			return outputResult.RawValue != 0f || outputResult.InterestValue != 0f;
		}



		/// <summary>
		/// rowY advances only for displayed outputs, while i stays the index into the full list. It
		/// is passed to TestSelection as that index.
		/// </summary>
		private void OutputResultsOnGUI(List<OutputResult<TContext>> outputResults, int elementIndex, bool selectionInProgress, Vector2 relativeMousePosition)
		{
			float rowY = 0f;
			float tableHeight = ElementEvaluationGUILayoutDebugger<TElement, TContext>.RowHeight;
			for (int i = 0; i < outputResults.Count; i++)
			{
				var outputResult = outputResults[i];
				if (!IsOutputDisplayable(outputResult))
				{
					continue;
				}

				GUIStyle guiStyle = this.guiStyle[1];
				float columnX = 0f;
				float columnWidth;

				// element background
				columnWidth = ElementEvaluationGUILayoutDebugger<TElement, TContext>.RowHeight;
				// This indent cell is drawn but never hit-tested, so clicking it changes nothing.
				GUI.Label(new Rect(columnX, rowY, columnWidth, tableHeight), string.Empty, guiStyle);
				columnX += columnWidth;

				columnWidth = ElementEvaluationGUILayoutDebugger<TElement, TContext>.ElementColumnWidth - columnWidth;
				GUI.Label(new Rect(columnX, rowY, columnWidth, tableHeight), (string)outputResult.Name, guiStyle);
				TestSelection(new Rect(columnX, rowY, columnWidth, tableHeight), elementIndex, i, RowId.OutputRow, ColumnId.OutputName, selectionInProgress, relativeMousePosition);
				columnX += columnWidth;

				columnWidth = ElementEvaluationGUILayoutDebugger<TElement, TContext>.ScoreColumnWidth;
				GUI.Label(new Rect(columnX, rowY, columnWidth, tableHeight), outputResult.RawValue.ToString("0.00"), guiStyle);
				TestSelection(new Rect(columnX, rowY, columnWidth, tableHeight), elementIndex, i, RowId.OutputRow, ColumnId.RawValue, selectionInProgress, relativeMousePosition);
				columnX += columnWidth;

				columnWidth = ElementEvaluationGUILayoutDebugger<TElement, TContext>.ScoreColumnWidth;
				GUI.Label(new Rect(columnX, rowY, columnWidth, tableHeight), outputResult.UtilityValue.ToString("0.00"), guiStyle);
				TestSelection(new Rect(columnX, rowY, columnWidth, tableHeight), elementIndex, i, RowId.OutputRow, ColumnId.UtilityValue, selectionInProgress, relativeMousePosition);
				columnX += columnWidth;

				columnWidth = ElementEvaluationGUILayoutDebugger<TElement, TContext>.ScoreColumnWidth;
				GUI.Label(new Rect(columnX, rowY, columnWidth, tableHeight), outputResult.ContextWeight.ToString("0.00"), guiStyle);
				TestSelection(new Rect(columnX, rowY, columnWidth, tableHeight), elementIndex, i, RowId.OutputRow, ColumnId.ContextValue, selectionInProgress, relativeMousePosition);
				columnX += columnWidth;

				columnWidth = ElementEvaluationGUILayoutDebugger<TElement, TContext>.ScoreColumnWidth;
				GUI.Label(new Rect(columnX, rowY, columnWidth, tableHeight), outputResult.InterestValue.ToString("0.00"), guiStyle);
				TestSelection(new Rect(columnX, rowY, columnWidth, tableHeight), elementIndex, i, RowId.OutputRow, ColumnId.InterestValue, selectionInProgress, relativeMousePosition);
				columnX += columnWidth;

				rowY += tableHeight;
			}
		}



		/// <summary>
		/// Cells do not overlap, so at most one cell matches per mouse-down. Header cells store -1
		/// indices together with RowId.Header.
		/// </summary>
		private void TestSelection(Rect rect, int elementIndex, int outputIndex, RowId rowIndex, ColumnId columnId, bool selectionInProgress, Vector2 relativeMousePosition)
		{
			if (selectionInProgress && rect.Contains(relativeMousePosition))
			{
				this.selectedRowElementIndex = elementIndex;
				this.selectedRowId = rowIndex;
				this.selectedColumnId = columnId;
				this.selectedRowOutputIndex = outputIndex;
			}
		}



		private void DetailsWindowOnGUI(List<ElementEvaluationData<TElement, TContext>> elementEvaluationData, float detailsHeight)
		{
			// Clamping keeps a stale index valid when a different, shorter list is shown. The
			// output index is checked against the chosen element's OutputResults.
			this.selectedRowElementIndex = Mathf.Clamp(this.selectedRowElementIndex, -1, elementEvaluationData.Count - 1);
			// null when no element is selected.
			var selectedEvaluationData = selectedRowElementIndex >= 0 ? elementEvaluationData[this.selectedRowElementIndex] : null;
			OutputResult<TContext> selectedOutputResult = null;
			if (selectedEvaluationData != null)
			{
				// An out-of-range output index gives null rather than throwing.
				selectedOutputResult = selectedRowOutputIndex >= 0 && selectedRowOutputIndex < selectedEvaluationData.OutputResults.Count ? selectedEvaluationData.OutputResults[selectedRowOutputIndex] : null;
			}

			// A stale or missing selection falls back to Header, which shows nothing.
			// selectedColumnId is left unchanged.
			if (selectedEvaluationData == null || (this.selectedRowId == RowId.OutputRow && selectedOutputResult == null))
			{
				this.selectedRowId = RowId.Header;
			}

			switch (this.selectedRowId)
			{
				case RowId.Header:
					// No details
					break;

				case RowId.ElementRow:
					// Clicking the element name selects the row but shows no details. Only the
					// final interest cell has a detail view.
					switch (this.selectedColumnId)
					{
						case ColumnId.GlobalInterest:
							GlobalInterestOnGUI(selectedEvaluationData, detailsHeight);
							break;
					}
					break;

				case RowId.OutputRow:
					switch (this.selectedColumnId)
					{
						case ColumnId.RawValue:
							OutputRawValueOnGUI(selectedEvaluationData, selectedOutputResult, detailsHeight);
							break;

						case ColumnId.UtilityValue:
							OutputUtilityValueOnGUI(selectedEvaluationData, selectedOutputResult, detailsHeight);
							break;

						case ColumnId.ContextValue:
							OutputContextValueOnGUI(selectedEvaluationData, selectedOutputResult, detailsHeight);
							break;

						case ColumnId.InterestValue:
							OutputInterestValueOnGUI(selectedEvaluationData, selectedOutputResult, detailsHeight);
							break;
					}
					break;
			}
		}


		/// <summary>
		/// Draws a title row, then hands the rest of the panel to AIHeuristicAnalyser.GUIDebugger
		/// for the final interest debug context. It stores the scroll position that the call
		/// returns.
		/// </summary>
		private void GlobalInterestOnGUI(ElementEvaluationData<TElement, TContext> evaluationData, float detailsHeight)
		{
			if(evaluationData == null)
			{
				throw new ArgumentNullException("evaluationData");
			}

			// 900 - 2 * 4 = 892 px of usable width inside the margins.
			float detailsWidth = ElementEvaluationGUILayoutDebugger<TElement, TContext>.DetailsWidth - (2 * ElementEvaluationGUILayoutDebugger<TElement, TContext>.Margin);
			float detailsRowHeight = ElementEvaluationGUILayoutDebugger<TElement, TContext>.RowHeight;

			float detailsY = ElementEvaluationGUILayoutDebugger<TElement, TContext>.Margin;
			float detailsX = ElementEvaluationGUILayoutDebugger<TElement, TContext>.Margin;
			GUI.Label(new Rect(detailsX, detailsY, detailsWidth, detailsRowHeight), string.Format("{0} final interest: {1}", evaluationData.Element.ToString(), evaluationData.FinalInterest.ToString("0.00")), this.TitleStyle);
			detailsY += detailsRowHeight;

			this.detailsScrollPosition = AIHeuristicAnalyser.GUIDebugger(new Rect(detailsX, detailsY, detailsWidth, detailsHeight - detailsRowHeight), evaluationData.FinalInterestDebugContext, this.detailsScrollPosition);
		}



		/// <summary>
		/// Draws only the title line with the interest value. No debug context is shown for this
		/// column.
		/// </summary>
		private void OutputInterestValueOnGUI(ElementEvaluationData<TElement, TContext> evaluationData, OutputResult<TContext> outputResult, float detailsHeight)
		{
			if(evaluationData == null)
			{
				throw new ArgumentNullException("evaluationData");
			}

			if(outputResult == null)
			{
				throw new ArgumentNullException("outputResult");
			}

			float detailsWidth = ElementEvaluationGUILayoutDebugger<TElement, TContext>.DetailsWidth - (2 * ElementEvaluationGUILayoutDebugger<TElement, TContext>.Margin);
			float detailsRowHeight = ElementEvaluationGUILayoutDebugger<TElement, TContext>.RowHeight;

			float detailsY = ElementEvaluationGUILayoutDebugger<TElement, TContext>.Margin;
			float detailsX = ElementEvaluationGUILayoutDebugger<TElement, TContext>.Margin;
			GUI.Label(new Rect(detailsX, detailsY, detailsWidth, detailsRowHeight), string.Format("{0} interest: {1}", outputResult.Name, outputResult.InterestValue.ToString("0.00")), this.TitleStyle);
			detailsY += detailsRowHeight;
		}



		/// <summary>
		/// Same layout as the utility view, but it shows the context weight and its
		/// ContextDebugContext.
		/// </summary>
		private void OutputContextValueOnGUI(ElementEvaluationData<TElement, TContext> evaluationData, OutputResult<TContext> outputResult, float detailsHeight)
		{
			if(evaluationData == null)
			{
				throw new ArgumentNullException("evaluationData");
			}

			if(outputResult == null)
			{
				throw new ArgumentNullException("outputResult");
			}

			float detailsWidth = ElementEvaluationGUILayoutDebugger<TElement, TContext>.DetailsWidth - (2 * ElementEvaluationGUILayoutDebugger<TElement, TContext>.Margin);
			float detailsRowHeight = ElementEvaluationGUILayoutDebugger<TElement, TContext>.RowHeight;

			float detailsY = ElementEvaluationGUILayoutDebugger<TElement, TContext>.Margin;
			float detailsX = ElementEvaluationGUILayoutDebugger<TElement, TContext>.Margin;
			GUI.Label(new Rect(detailsX, detailsY, detailsWidth, detailsRowHeight), string.Format("{0} context: {1}", outputResult.Name, outputResult.ContextWeight.ToString("0.00")), this.TitleStyle);
			detailsY += detailsRowHeight;

			this.detailsScrollPosition = AIHeuristicAnalyser.GUIDebugger(new Rect(detailsX, detailsY, detailsWidth, detailsHeight - detailsRowHeight), outputResult.ContextDebugContext, this.detailsScrollPosition);
		}



		/// <summary>
		/// Title row, then the utility debug context fills the remaining height through
		/// AIHeuristicAnalyser.GUIDebugger.
		/// </summary>
		private void OutputUtilityValueOnGUI(ElementEvaluationData<TElement, TContext> evaluationData, OutputResult<TContext> outputResult, float detailsHeight)
		{
			if(evaluationData == null)
			{
				throw new ArgumentNullException("evaluationData");
			}

			if(outputResult == null)
			{
				throw new ArgumentNullException("outputResult");
			}

			float detailsWidth = ElementEvaluationGUILayoutDebugger<TElement, TContext>.DetailsWidth - (2 * ElementEvaluationGUILayoutDebugger<TElement, TContext>.Margin);
			float detailsRowHeight = ElementEvaluationGUILayoutDebugger<TElement, TContext>.RowHeight;

			float detailsY = ElementEvaluationGUILayoutDebugger<TElement, TContext>.Margin;
			float detailsX = ElementEvaluationGUILayoutDebugger<TElement, TContext>.Margin;
			GUI.Label(new Rect(detailsX, detailsY, detailsWidth, detailsRowHeight), string.Format("{0} utility: {1}", outputResult.Name, outputResult.UtilityValue.ToString("0.00")), this.TitleStyle);
			detailsY += detailsRowHeight;

			this.detailsScrollPosition = AIHeuristicAnalyser.GUIDebugger(new Rect(detailsX, detailsY, detailsWidth, detailsHeight - detailsRowHeight), outputResult.UtilityDebugContext, this.detailsScrollPosition);
		}



		/// <summary>
		/// Works in two passes. The first measures the widest info string and counts the info
		/// lines. The second draws each detail's signed value in a 50 px column, with its info
		/// lines in a scroll view sized from that pass.
		/// </summary>
		private void OutputRawValueOnGUI(ElementEvaluationData<TElement, TContext> evaluationData, OutputResult<TContext> outputResult, float detailsHeight)
		{
			if(evaluationData == null)
			{
				throw new ArgumentNullException("evaluationData");
			}

			if(outputResult == null)
			{
				throw new ArgumentNullException("outputResult");
			}

			float detailsWidth = ElementEvaluationGUILayoutDebugger<TElement, TContext>.DetailsWidth - (2 * ElementEvaluationGUILayoutDebugger<TElement, TContext>.Margin);
			float detailsRowHeight = ElementEvaluationGUILayoutDebugger<TElement, TContext>.RowHeight;

			float detailsY = ElementEvaluationGUILayoutDebugger<TElement, TContext>.Margin;
			float detailsX = ElementEvaluationGUILayoutDebugger<TElement, TContext>.Margin;
			GUI.Label(new Rect(detailsX, detailsY, detailsWidth, detailsRowHeight), string.Format("{0} raw value: {1}", outputResult.Name, outputResult.RawValue.ToString("0.00")), this.TitleStyle);
			detailsY += detailsRowHeight;

			float rightColumnWidth = 0f;
			int linesCount = 0;
			for(int i = 0; i < outputResult.Details.Count; i++)
			{
				var detail = outputResult.Details[i];
				foreach(var info in detail.Infos)
				{
					rightColumnWidth = Mathf.Max(rightColumnWidth, DetailStyle.CalcSize(new GUIContent(info)).x);
					linesCount++;
				}
			}

			// Adds 8 px of slack so the widest measured line is not clipped.
			rightColumnWidth += 8f;
			detailsX = 0f;
			// The scroll view starts at x 0 and fills the remaining height, with content 50 +
			// rightColumnWidth wide and linesCount * 25 tall. Inside it, coordinates are relative
			// to the content, so detailsY restarts at 0.
			this.detailsScrollPosition = GUI.BeginScrollView(new Rect(detailsX, detailsY, ElementEvaluationGUILayoutDebugger<TElement, TContext>.DetailsWidth, detailsHeight - detailsY), detailsScrollPosition, new Rect(0f, 0f, 50f + rightColumnWidth, linesCount * RowHeight));
			detailsY = 0f;
			for (int i = 0; i < outputResult.Details.Count; i++)
			{
				var detail = outputResult.Details[i];

				detailsX = 4f;
				detailsWidth = 50f;
				// The format always shows the sign: 0.5 gives "+0.50", -1.25 gives "-1.25", and 0
				// gives "+0.00".
				GUI.Label(new Rect(detailsX, detailsY, detailsWidth, detailsRowHeight), string.Format("{0}", detail.OutputValue.ToString("+0.00;-0.00")), DetailStyle);
				detailsX += detailsWidth;

				detailsWidth = rightColumnWidth;
				int j = 0;
				foreach (var info in detail.Infos)
				{
					// The first info line of a detail uses the normal detail style and later lines
					// use the dimmer secondary style. Each line takes a full row.
					GUI.Label(new Rect(detailsX, detailsY, detailsWidth, detailsRowHeight), info, j == 0 ? DetailStyle : DetailSecondaryStyle);
					j++;
					detailsY += detailsRowHeight;
				}
			}

			// Passing true lets the scroll view handle the mouse wheel.
			GUI.EndScrollView(true);
		}



		/// <summary>
		/// Each toggle icon is loaded from Resources only while its content is still null, so it is
		/// loaded once per instance.
		/// </summary>
		private void LoadResources()
		{
			if (toggleOnContent == null)
			{
				this.toggleOnContent = new GUIContent(UnityEngine.Resources.Load<Texture>("DebugUI/ToggleOn"));
			}

			if (toggleOffContent == null)
			{
				this.toggleOffContent = new GUIContent(UnityEngine.Resources.Load<Texture>("DebugUI/ToggleOff"));
			}
		}
	}
}
