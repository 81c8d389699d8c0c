/*
 * Deactivates its own GameObject in Start, so it begins hidden after Awake.
 */
using UnityEngine;

public class DeactiveWhenStart : MonoBehaviour
{
    private void Start()
    {
        gameObject.SetActive(false);
    }
}
