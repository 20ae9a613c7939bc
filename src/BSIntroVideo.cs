/*
 * Plays a sequence of intro movies full screen and then loads the next scene. Start picks the
 * Tegra or Android list, and KickoffVideo copies each movie out of streaming assets into
 * persistent storage before handing it to Handheld.PlayFullScreenMovie. The videoPlaying flag and
 * curVideo index are shared: KickoffVideo sets the flag and advances the index, OnApplicationPause
 * clears the flag on resume, and Update then starts the next movie or, once the list is used up,
 * loads nextScene.
 */
using UnityEngine;
using System.IO;

public class BsIntroVideo : MonoBehaviour
{
    /// <summary>
    /// One playlist entry; skipable lets input cancel this movie even when AllMoviesSkipable is
    /// false.
    /// </summary>
    [System.Serializable]
    public class VideoInfo
    {
        public string filename;
        public bool skipable = false;
    }

    public const string VideoSubfolder = "Video/";
	
	public VideoInfo[] desktopVideos;
	public VideoInfo[] iOSVideos;
	public VideoInfo[] androidVideos;	
	public VideoInfo[] tegraVideos;

    public Renderer desktopVideoPlane;
    public string nextScene;
    public bool AllMoviesSkipable = false;

    private VideoInfo[] usedVideos;    

    private bool videoPlaying;
    /// <summary>
    /// Index of the next entry to play; KickoffVideo increments it before playback starts, so
    /// during a movie it already points past that movie.
    /// </summary>
    private int curVideo;
	
	void Start()
    {
        curVideo = 0;
        videoPlaying = false;

        usedVideos = null;
        // The Tegra list is used only when the quality-settings singleton exists and reports
        // Tegra; every other case uses the Android list.
        usedVideos = SyberioExplicitSingletonComponent<PlatformQualitySettings>.InstanceExists && SyberioExplicitSingletonComponent<PlatformQualitySettings>.Instance.IsTegra ? tegraVideos : androidVideos;        

        if (usedVideos != null && usedVideos.Length > 0)
            KickoffVideo(usedVideos[curVideo]);
    }

    void Update()
    {
        if (videoPlaying)
            return;
        
        // Starts the next entry once the previous movie has been flagged as finished.
        if (!videoPlaying && curVideo < usedVideos.Length)
            KickoffVideo(usedVideos[curVideo]);

        // Reached with videoPlaying still false only when no movie was started this frame, so the
        // scene loads after the last entry; async loading is forced off for this one call and the
        // previous setting restored afterwards.
        if (!videoPlaying
            && SyberioExplicitSingletonComponent<SyberioSceneLoader>.InstanceExists 
            && !SyberioExplicitSingletonComponent<SyberioSceneLoader>.Instance.Loading 
            && !string.IsNullOrEmpty(nextScene))
        {
            bool bOldValue = SyberioExplicitSingletonComponent<SyberioSceneLoader>.Instance.AllowAsyncLoading;
            SyberioExplicitSingletonComponent<SyberioSceneLoader>.Instance.AllowAsyncLoading = false;
            SyberioExplicitSingletonComponent<SyberioSceneLoader>.Instance.LoadSceneImmediate(nextScene);
            SyberioExplicitSingletonComponent<SyberioSceneLoader>.Instance.AllowAsyncLoading = bOldValue;
        }
    }

    void OnApplicationPause(bool paused)
    {
        // A resume while a movie is flagged as playing is taken as that movie having ended, which
        // lets Update move on to the next entry.
        if (!paused && videoPlaying)
            videoPlaying = false;
    }

    void KickoffVideo(VideoInfo video)
    {
        if (!string.IsNullOrEmpty(video.filename))
        {
            // Advanced only for entries with a filename, and before playback, so Update never
            // restarts the same movie.
            curVideo++;

            videoPlaying = true;
            
            string path = Path.Combine(VideoSubfolder, video.filename);
            // The copy keeps only the filename, so a file named "a.mp4" is read from "Video/a.mp4"
            // and written to "a.mp4" directly under persistent data.
            string outpath = Path.Combine(Application.persistentDataPath, video.filename);

            WWW videoWWW = SyberioUtils.LoadStreamingAssetsFileWWW(path);

            // Playback below is attempted from outpath whether or not this copy took place.
            if (videoWWW != null && videoWWW.error == null)
            {
                
                try
                {
                    using (Stream filestream = File.Open(outpath, FileMode.Create, FileAccess.Write))
                    {                        
                        filestream.Write(videoWWW.bytes, 0, videoWWW.size);
                        filestream.Close();
                    }
                }
                catch (IOException e)
                {
                    Debug.LogWarning("Failed to copy " + video.filename + " to filesystem with error: " + e.Message );
                }
            }

            // Input cancels the movie when either the global flag or the entry's own flag is set;
            // otherwise no controls are shown.
            FullScreenMovieControlMode controlMode = AllMoviesSkipable || video.skipable ?
                FullScreenMovieControlMode.CancelOnInput : FullScreenMovieControlMode.Hidden;


            Handheld.PlayFullScreenMovie("file:///" + outpath,  Color.black, controlMode, FullScreenMovieScalingMode.AspectFit );
        }
    }
}
