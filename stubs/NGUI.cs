// Stand-in for NGUI, not the real library: only the widget members that this project and its example call.
using UnityEngine;

public class UIWidget : MonoBehaviour {
	public float alpha = 1;
}

public class UILabel : UIWidget {
	public string text = "";
}

public class TweenTransform : MonoBehaviour {
	public bool played;
	public void PlayForward() => played = true;
}
