using UnityEngine;

/// <summary>
/// Keeps the spawn point and whether the player arrived from an interior.
/// </summary>
public class PlayerStartPositionManager : SyberioExplicitSingletonComponent<PlayerStartPositionManager> 
{
    bool loadedFromInterior = false;

    void Start() 
    {
        loadedFromInterior = false;
    }

    /// <summary>
    /// Position for player start
    /// </summary>
    public Vector3 StartPosition { get; set; }

    /// <summary>
    /// Euler angles for player start rotation
    /// </summary>
    public Vector3 StartRotate { get; set; }

    /// <summary>
    /// Has the player arrived at this location from an interior?
    /// </summary>
    public bool LoadedFromInterior 
    {
        get { return loadedFromInterior; }
        set { loadedFromInterior = value; }
    }

    public void ResetForNewGame()
    {
        // Start rotation is left as it was; only position and the interior flag are reset.
        StartPosition = Vector3.zero;
        LoadedFromInterior = false;
    }
}
