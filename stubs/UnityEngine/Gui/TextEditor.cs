// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.TextEditor, the text
// being edited in a text field; Copy puts the selection on the clipboard (GUIUtility.systemCopyBuffer).
namespace UnityEngine
{
	public class TextEditor
	{
		public TextEditor()
		{
			this.text = string.Empty;
		}

		public string text { get; set; }

		public int cursorIndex { get; set; }

		public int selectIndex { get; set; }

		public string SelectedText
		{
			get
			{
				int start = Mathf.Clamp(Mathf.Min(this.cursorIndex, this.selectIndex), 0, this.text.Length);
				int end = Mathf.Clamp(Mathf.Max(this.cursorIndex, this.selectIndex), 0, this.text.Length);
				return this.text.Substring(start, end - start);
			}
		}

		public void SelectAll()
		{
			this.selectIndex = 0;
			this.cursorIndex = this.text.Length;
		}

		public void Copy()
		{
			if (this.cursorIndex != this.selectIndex)
			{
				GUIUtility.systemCopyBuffer = this.SelectedText;
			}
		}

		public bool Paste()
		{
			string pasted = GUIUtility.systemCopyBuffer;
			if (string.IsNullOrEmpty(pasted))
			{
				return false;
			}

			int start = Mathf.Clamp(Mathf.Min(this.cursorIndex, this.selectIndex), 0, this.text.Length);
			int end = Mathf.Clamp(Mathf.Max(this.cursorIndex, this.selectIndex), 0, this.text.Length);
			this.text = this.text.Substring(0, start) + pasted + this.text.Substring(end);
			this.cursorIndex = this.selectIndex = start + pasted.Length;
			return true;
		}
	}

	public static class GUIUtility
	{
		/// <summary>The clipboard (this process's own: no system clipboard is reached here).</summary>
		public static string systemCopyBuffer { get; set; } = string.Empty;

		public static int hotControl { get; set; }

		public static int keyboardControl { get; set; }
	}
}
