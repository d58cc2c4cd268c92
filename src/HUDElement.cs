using UnityEngine;

/// <summary>
/// One element of the match HUD, laid out in a -1 to 1 space: a text or a quad, with a tint, an
/// optional animated sprite sheet and an eased rotation.
/// </summary>
public class HUDElement : MonoBehaviour
{
	/// <summary>
	/// Size of the drawn element and the offset of its text baseline, in HUD units.
	/// </summary>
	public Vector2 normalizedSize;
	public Vector2 normalizedOffset;
	/// <summary>
	/// Steps that RotateTo takes to reach its rotation.
	/// </summary>
	public int rotateSteps = 20;

	public string text { get; set; }
	public Color color { get; set; } = Color.white;

	public Texture2D sheet { get; private set; }
	public int frame { get; private set; }
	int frames = 1;
	float frameRate;
	float animTime;
	bool playing;

	Quaternion targetRotation;
	int rotateStepsLeft;

	public void SetActive(bool active)
	{
		gameObject.SetActive(active);
	}

	public void RotateTo(Quaternion rotation)
	{
		// Of the two quaternions of a rotation, the one nearer the current one.
		Quaternion q = transform.rotation;
		targetRotation = q.x * rotation.x + q.y * rotation.y + q.z * rotation.z + q.w * rotation.w < 0f ? new Quaternion(-rotation.x, -rotation.y, -rotation.z, -rotation.w) : rotation;
		rotateStepsLeft = rotateSteps;
	}

	/// <summary>
	/// cols -1 cuts the sheet into square frames of its height, rows -1 takes one row, speed -1 plays
	/// 10 frames a second.
	/// </summary>
	public void SetAnimationSheet(Texture2D sheet, int cols = -1, int rows = -1, float speed = -1f)
	{
		this.sheet = sheet;
		if (cols < 0)
			cols = sheet == null || sheet.height == 0 ? 1 : Mathf.Max(1, sheet.width / sheet.height);
		frames = cols * Mathf.Max(1, rows);
		frameRate = speed < 0f ? 10f : speed;
		frame = 0;
		animTime = 0f;
	}

	public void Play()
	{
		playing = true;
	}

	void Update()
	{
		if (playing)
		{
			animTime += Time.deltaTime;
			frame = (int)(animTime * frameRate) % frames;
		}
		if (rotateStepsLeft > 0)
		{
			// Interpolates the quaternion a share of the way that grows to 1 on the last step.
			Quaternion q = transform.rotation;
			float k = 1f / rotateStepsLeft--;
			q = new Quaternion(q.x + (targetRotation.x - q.x) * k, q.y + (targetRotation.y - q.y) * k, q.z + (targetRotation.z - q.z) * k, q.w + (targetRotation.w - q.w) * k);
			float m = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
			transform.rotation = new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
		}
	}
}
