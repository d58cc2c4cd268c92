/*
 * Singleton whose Show and Hide toggle the record icon on FastHud; a second instance destroys
 * itself on Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class RecordIcon : MonoBehaviour
{
    public static RecordIcon _ { get; private set; }

    private void Awake()
    {
        if (_ != null)
        {
            Destroy(gameObject);
            return;
        }
        _ = this;
    }

    public void Hide()
    {
        FastHud._.ShowRecordIcon(false);
    }

    public void Show()
    {
        FastHud._.ShowRecordIcon(true);
    }
}
