/*
 * Component whose ContactType(int) method does nothing with its argument.
 */
using UnityEngine;

public class UAnimMessageHandler : MonoBehaviour
{
    public void ContactType(int i)
    {
        
    }
}
