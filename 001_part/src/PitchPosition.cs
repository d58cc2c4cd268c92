using System;
using UnityEngine;

/// <summary>
/// A player's marker on the formation pitch.
/// </summary>
public class PitchPosition : MonoBehaviour
{
    public void SetNumber(int kitNumber) { throw new NotImplementedException("#10"); }
}
