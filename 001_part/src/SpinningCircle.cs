using System;
using UnityEngine;

public class SpinningCircle : MonoBehaviour
{
    public void Play() { throw new NotImplementedException("#10"); }

    public void Stop(bool instant) { throw new NotImplementedException("#10"); }
}
