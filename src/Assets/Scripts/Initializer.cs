/*
 * Loads the CreativeGolf scene as soon as this object wakes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Initializer : MonoBehaviour
{
    void Awake()
    {
        SceneManager.LoadScene("CreativeGolf");
    }


}
