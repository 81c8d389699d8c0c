using UnityEngine;

public class ResolutionScaler : SingletonMonoBehaviour<ResolutionScaler>
{
    private float _dpi;
    private static int _width;
    private static int _height;

    void Start()
    {
        AdjustResolution();
    }

    /// <summary>
    /// Polls the DPI every frame and resizes only when it changes.
    /// </summary>
    void Update()
    {
        if (_dpi != Screen.dpi)
        {
            AdjustResolution();
        }
    }

    void AdjustResolution()
    {
        _dpi = Screen.dpi;
        Debug.Log($"Screen DPI: {_dpi}");
        float dpi = _dpi == 0 ? 96 : _dpi; // Fallback to a default DPI value

        // Calculate the scale factor based on the current DPI
        float scaleFactor = dpi / 96f; // Assuming 96 DPI is a common baseline
        // For example, at 144 DPI the scale is 1.5, so a base of 1280x720 becomes 1920x1080.
        int baseWidth = _width;
        int baseHeight = _height;

        // Calculate the new resolution
        int newWidth = Mathf.RoundToInt(baseWidth * scaleFactor);
        int newHeight = Mathf.RoundToInt(baseHeight * scaleFactor);

        Debug.Log($"Setting resolution to: {newWidth}x{newHeight}");

        // Set the new resolution with the same aspect ratio
        Screen.SetResolution(newWidth, newHeight, FullScreenMode.Windowed);
    }

    /// <summary>
    /// Stores the base size in static fields, then rescales it through the singleton instance.
    /// </summary>
    public static void SetResolution(int width, int height)
    {
        _width = width;
        _height = height;
        Instance.AdjustResolution();
    }
}
