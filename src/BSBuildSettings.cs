/*
 * Groups per-build configuration into one serializable object: platform quality settings, release
 * frame rate, save handling, boolean feature switches, an analytics agent prefab and key, and a
 * graph manager prefab with its server type. It is exposed as a field on a
 * SyberioBuildSettingsContainer subclass.
 */
using UnityEngine;

public class BsBuildSettingsContainer : SyberioBuildSettingsContainer
{
    [System.Serializable]
    public class BSBuildSettings
    {
        public PlatformQualitySettings PlatformSettings;
        public int ReleaseFPS;
        public bool NoSavesBetweenSessions;
        public bool RestoreSaveFromDefault;
        public bool GodMode;
        public bool TutorialsEnabled;
        public bool ShowKillButton;
        public bool AllShards;
        public bool AlwaysPassGestures;
        public bool NoNotifications;

        public BSAnalyticsAgent AnalyticsAgentPrefab;
        public string KontagentApiKey;

        public GorillaGraphManager GGManagerPrefab;
        public GorillaGraphManager.ServerType GGServerType;
    }

    public BSBuildSettings BladeslingerBuildSettings = new BSBuildSettings();
}
