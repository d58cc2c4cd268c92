/*
 * A labelled bar for one stat. SetValue writes the title, puts the value on the bar's Slider and
 * renames the object; SetColor colors the text and bar alike and the tip separately.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerStatBar : MonoBehaviour
{    
    public Text label;
    public Image bar;
    public Image tip;

    public void SetColor(Color mainColor, Color secondaryColor)
    {
        label.color = mainColor;
        bar.color = mainColor;
        tip.color = secondaryColor;
    }

    public virtual void SetValue(PlayerStatVal stat)
    {
        label.text = stat.title;
        bar.GetComponent<Slider>().value = stat.value;
        gameObject.name = stat.title;
    }
}
