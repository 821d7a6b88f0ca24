// Stand-in for the UI library's controls: visibility, position and texts only; nothing is drawn.
// A button's click is a call of the method bound to it (the host's `call` command).
using UnityEngine;

public class dfControl : MonoBehaviour
{
	bool isVisible = true;

	/// <summary>Visible while shown and while its object is active.</summary>
	public bool IsVisible { get { return isVisible && gameObject.activeSelf; } set { isVisible = value; } }
	public Vector3 Position { get; set; }
	public void Show() { IsVisible = true; }
	public void Hide() { IsVisible = false; }
}

public class dfPanel : dfControl { }

public class dfButton : dfControl
{
	public enum ButtonState { Default, Pressed }

	public string Text { get; set; } = string.Empty;
	public string BackgroundSprite { get; set; }
	public ButtonState State { get; set; }
}

public class dfLabel : dfControl
{
	public string Text { get; set; } = string.Empty;
}

public class dfRichTextLabel : dfControl
{
	public string Text { get; set; } = string.Empty;
}

public class dfGUIManager : MonoBehaviour
{
	public int FixedHeight { get { return 640; } }
}
