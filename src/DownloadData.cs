/*
 * Plain state holders for a download and a compression step; the compression one derives its
 * application path from its directory path.
 */
using UnityEngine;

public class DownloadData
{
    // ===============================================
    // Public

    public string path = string.Empty;
    public float progress = 0.0f;
    public bool verified = false;

}

public class CompressionData
{
    // ===============================================
    // Public

    public string directoryPath = string.Empty;
    public string applicationPath = string.Empty;
    /// <summary>
    /// A one-element array, so every holder of this array reference sees counts written through it.
    /// </summary>
    public int[] progress = new int[1];

    // ===============================================

// Remember to call this before querying application path
public void SetApplicationPath()
    {
        // Reads directoryPath, so assign that field first; the result is stored, not recomputed.
        applicationPath = DownloadManager.GetApplicationPathInDirectory(directoryPath);
    }
}
