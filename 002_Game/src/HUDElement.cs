using System;
using UnityEngine;

/// <summary>
/// One element of the match HUD, laid out in a -1 to 1 space.
/// </summary>
public class HUDElement : MonoBehaviour
{
	public string text { get { throw new NotImplementedException("#7"); } set { throw new NotImplementedException("#7"); } }
	public Color color { set { throw new NotImplementedException("#7"); } }
	public Vector2 normalizedSize { get { throw new NotImplementedException("#7"); } }
	public Vector2 normalizedOffset { get { throw new NotImplementedException("#7"); } }

	public void SetActive(bool active) { throw new NotImplementedException("#7"); }
	public void RotateTo(Quaternion rotation) { throw new NotImplementedException("#7"); }
	public void SetAnimationSheet(Texture2D sheet, int cols = -1, int rows = -1, float speed = -1f) { throw new NotImplementedException("#7"); }
	public void Play() { throw new NotImplementedException("#7"); }
}
