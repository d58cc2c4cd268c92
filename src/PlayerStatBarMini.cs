/*
 * Snaps the bar to thirds: a value below 0.33 shows 0, below 0.66 shows 0.5, and anything else
 * shows 1; for example, 0.4 shows 0.5.
 */
using UnityEngine.UI;

public class PlayerStatBarMini : PlayerStatBar
{
    public override void SetValue(PlayerStatVal stat)
    {
        base.SetValue(stat);
        float val = 0f;
        if (stat.value < 0.33f)
            val = 0f;
        else
        if (stat.value < 0.66f)
            val = 0.5f;
        else
            val = 1f;
        bar.GetComponent<Slider>().value = val;
    }
}
