/*
 * Collects the path strings the client uses: relative folder names for bundled resources and asset
 * bundles, file URIs built from the persistent data folder, and server locations built from a root
 * that can be changed. The const fields are compile-time values. The readonly statics are computed
 * once, when the class is first used, from Unity's Application paths at that moment. The get-only
 * properties rebuild their string on every read, so they always reflect the current
 * targetFilePath.
 */
using UnityEngine;

namespace Assets.Plugins
{
    public class FilePath
    {
        /// <summary>
        /// These are const, so C# copies their values into every compiled caller; changing one
        /// means rebuilding the code that uses it.
        /// </summary>
        public const string SONGS_MIDI_PATH = "Songs/Midi";
        public const string SONGS_OGG_PATH = "Songs/Ogg";
        public const string SONGS_KEY_PATH = "Songs/Key";

        public const string CONFIG_PATH = "Scripts/Config/Data"; 
        public const string ANIMATION_PATH = @"Animation/";
        public const string PET_CONTROL_PATH = @"PetControl/";


        public const string LOCAL_SONGS_OGG_PATH = "Songs/SongResource/Ogg";
        public const string LOCAL_SONGS_MIDI_PATH = "Songs/SongResource/Midi";


        //系统路径
        public readonly static string dataPath = Application.streamingAssetsPath + "/";
        public readonly static string persistentDataPath = "file:///" + Application.persistentDataPath + "/";
        public readonly static string AssetPath = "Asset/";

       

        /// <summary>
        /// Settable root for the server bundle locations. serverPathRoot and serverSongPathRoot
        /// append their folder names directly, so a new root must keep its trailing slash: a root
        /// R/ yields R/OutSideAndroidStreamingAssets/.
        /// </summary>
        public static string targetFilePath = "http://resource.example/musicStar/game/";
        public static string serverPathRoot {
            get {
                return targetFilePath + "OutSideAndroidStreamingAssets/";
            }
        }
        public static string serverSongPathRoot
        {
            get
            {
                return targetFilePath + "OutSideAndroidSongAssets/";
            }
        }

        public readonly static string assetsMD5 = @"assetsmd5";
        public readonly static string assetsMD5XML = @"AssetsMD5.xml";
        public readonly static string gameVersionPath = "Config/GameVersion.txt";
        
        /// <summary>
        /// Joins localSongPath and the version file name, so the version file sits directly in the
        /// persistent data folder and not in a subfolder.
        /// </summary>
        public static string localSongVersionPath
        {
            get
            {
                return localSongPath + SongResourceVersion;
            }
        }

        public static string SongResourceVersion
        {
            get
            {
                return "SongResourceVersion.txt";
            }
        }

        /// <summary>
        /// Unlike serverPathRoot, this folder name carries no root and no trailing slash, so both
        /// have to be added when it is joined with targetFilePath and a file name.
        /// </summary>
        public static string ServerPianoPartnerPath = "OutSideAndroidPianoPartnerAssets";
        public static string PianoPartnerVersion
        {
            get
            {
                return "PianoPartnerVersion.txt";
            }
        }
        public static string PianoPartnerResourceMD5
        {
            get
            {
                return "PianoPartnerResourceMD5.xml";
            }
        }

        public static string ServerPianoSchoolBGMPath = "OutSideAndroidPianoSchoolBGMAssets";
        public static string PianoSchollBGMVersion
        {
            get
            {
                return "PianoSchoolBGMVersion.txt";
            }
        }
        public static string PianoSchoolBGMResourceMD5
        {
            get
            {
                return "PianoSchoolBGMResourceMD5.xml";
            }
        }

        public static string localSongMd5Path
        {
            get
            {
                return localSongPath + SongResourceMD5;
            }
        }
        public static string SongResourceMD5
        {
            get
            {
                return "SongResourceMD5.xml";
            }
        }
        public static string localSongPath
        {
            get
            {
                return "file:///" + Application.persistentDataPath + "/";
            }
        }
        /// <summary>
        /// These three are evaluated once at static initialisation and each ends with a slash, so a
        /// record file name can be appended directly.
        /// </summary>
        public static string SchoolRecordPath = "file:///" + Application.persistentDataPath + "/" + "SchoolRecord/";
        public static string MasterRecordPath = "file:///" + Application.persistentDataPath + "/" + "MasterRecord/";
        public static string PartnerRecordPath = "file:///" + Application.persistentDataPath + "/" + "PartnerRecord/";

        /// <summary>
        /// Backing value for ServerLoginPath; the public setter replaces it at runtime, and every
        /// later read returns the replacement.
        /// </summary>
        private static string _serverLoginPath = "https://203.0.113.10:8081/v1/user/";
        public static string ServerLoginPath
        {
            get { return _serverLoginPath; }
            set { _serverLoginPath = value; }
        }

        //工程文件路径
        public readonly static string UI_PATH = "Asset";
        public readonly static string TEXTURE_PATH = "Texture";
        public readonly static string CODE_PATH = "Code";


        //资源加载路径
        public readonly static string UI_RESOURCES_PATH = "Prefabs/UI";
        public readonly static string EFFECT_RESOURCES_PATH = "Prefabs/Effect";
        public readonly static string ANIMATION_RESOURCES_PATH = "Prefabs/Animation";
        public readonly static string SHADER_RESOURCES_PATH = "Shader";
        public readonly static string TEXTURE_RESOURCES_PATH = "Prefabs/Texture";
        public readonly static string CONFIG_RESOURCES_PATH = "Config";
    }
}
