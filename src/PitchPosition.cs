using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A player's marker on the formation pitch, showing the kit number of the player placed there.
/// </summary>
public class PitchPosition : MonoBehaviour
{
    public Text numberLabel;

    public void SetNumber(int kitNumber)
    {
        if (numberLabel != null)
            numberLabel.text = kitNumber.ToString();
    }
}
