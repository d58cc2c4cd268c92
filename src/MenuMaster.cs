using UnityEngine;

/// <summary>
/// The menus' root object; it exists only in the menu scene.
/// </summary>
public class MenuMaster : MonoBehaviour
{
	public static MenuMaster _;
}
