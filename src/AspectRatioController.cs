/*
 * Sets the attached camera's aspect to X divided by Y once at Start, 16/9 by default.
 */
using UnityEngine;

public class AspectRatioController : MonoBehaviour
{
    private Camera Cam;
    public float X = 16.0f;
    public float Y = 9.0f;


    public void Start()
    {
        Cam = GetComponent<Camera>();
        Cam.aspect = X / Y;
    }
}
