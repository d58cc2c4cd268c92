/*
 * Each frame, turns the LagTester image white while button C0B0 or C2B0 is held, and black
 * otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class LagTest : MonoBehaviour
{
    void Update()
    {
        if (Input.GetButton("C0B0") || Input.GetButton("C2B0"))
            GameObject.Find("LagTester").GetComponent<Image>().color = Color.white;
        else
            GameObject.Find("LagTester").GetComponent<Image>().color = Color.black;

    }
}
