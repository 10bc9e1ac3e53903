using System;
using System.Collections.Generic;
using System.IO;
using JALVANEX_MiniJSON;
using Windows.Storage;

namespace ValsaVia
{
    /// <summary>
    /// Reads, writes and deletes the game's files and dictionaries (kept as JSON) in the folder of
    /// each storage class. Results reach the caller on the app thread.
    /// </summary>
    public sealed class Serialization
    {
        public static Serialization Instance { get; private set; }

        public void Initialize()
        {
            Instance = this;
            JALVANEXMetroBridge._DeleteFile = (string name) => DeleteFile( name, eStorageClass.Local );
        }

        static string FolderPath( eStorageClass storage )
        {
            switch (storage)
            {
                case eStorageClass.Roaming:
                    return ApplicationData.Current.RoamingFolder.Path;
                case eStorageClass.Temp:
                    return ApplicationData.Current.TemporaryFolder.Path;
                case eStorageClass.XBLive:
                    return Directory.CreateDirectory( Path.Combine( ApplicationData.Current.LocalFolder.Path, "XBLive" ) ).FullName;
                default:
                    return ApplicationData.Current.LocalFolder.Path;
            }
        }

        public string FilePath( string fn, eStorageClass storage )
        {
            return Path.Combine( FolderPath( storage ), fn );
        }

        /// <summary>The file's text, or null when it cannot be read.</summary>
        public void ReadFile( string fn, eStorageClass storage, OnReadComplete onComplete )
        {
            string result = null;
            try
            {
                result = File.ReadAllText( FilePath( fn, storage ) );
            }
            catch (IOException)
            {
            }
            WindowsPlugin.RunOnAppThread( () => onComplete( result ) );
        }

        /// <summary>Returns the file's path at once; the result is 0 when written, -1 when not.</summary>
        public string WriteFile( string fn, string data, eStorageClass storage, OnWriteComplete onComplete )
        {
            string path = FilePath( fn, storage );
            int result = 0;
            try
            {
                File.WriteAllText( path, data );
            }
            catch (Exception)
            {
                result = -1;
            }
            if (onComplete != null)
            {
                WindowsPlugin.RunOnAppThread( () => onComplete( result ) );
            }
            return path;
        }

        /// <summary>The dictionary stored in the file, or null when there is none.</summary>
        public void ReadFileDictionary( string fn, eStorageClass storage, OnReadDictionaryComplete onComplete )
        {
            ReadFile( fn, storage, (string text) => onComplete( Json.Deserialize( text ) as Dictionary<string, object> ) );
        }

        public string WriteFileDictionary( string fn, object dict, eStorageClass storage, OnWriteComplete onComplete )
        {
            return WriteFile( fn, Json.Serialize( dict ), storage, onComplete );
        }

        public void DeleteFile( string fn, eStorageClass storage )
        {
            File.Delete( FilePath( fn, storage ) );
        }
    }
}
