using System;
using UnityEngine;

public class FastHud : MonoBehaviour
{
    public static FastHud _;

    public void SetVisibility(bool visible) { throw new NotImplementedException("#7"); }

    public void ShowRecordIcon(bool show) { throw new NotImplementedException("#7"); }
}
