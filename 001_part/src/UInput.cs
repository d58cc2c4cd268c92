using System;
using System.Collections.Generic;
using UnityEngine;

public class UInput : MonoBehaviour
{
    public static UInput _;

    public List<MenuInput> menuInputs = new List<MenuInput>();

    public MenuInput GetMenuController(int index) { throw new NotImplementedException("#6"); }
}
