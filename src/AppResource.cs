/*
 * Holds built-in thumbnails, application folder paths and local id helpers. All static fields
 * initialize in textual order on first access to any member, so reading AppRootDir alone also
 * loads the textures and creates the data folder. SharedDir relies on DataDir being assigned above
 * it.
 */
using System;
using Dravinor.Base;
using Dravinor.IO;
using Dravinor.Models;
using UnityEngine;

namespace Dravinor {
    public static class AppResource {
        /// <summary>
        /// Resources.Load returns null when no asset exists at the path, so these fields can be
        /// null.
        /// </summary>
        public static readonly Texture2D DefaultUserThumbnail = Resources.Load<Texture2D>("UI/Icons/Info/username");
        public static readonly Texture2D DefaultWorkspaceThumbnail = Resources.Load<Texture2D>("UI/Thumbnails/workspace-thumbnail");
        public static readonly Texture2D DefaultProjectThumbnail = Resources.Load<Texture2D>("UI/Thumbnails/heart-thumbnail");
        public static readonly Texture2D DefaultAssetThumbnail = Resources.Load<Texture2D>("UI/Thumbnails/heart-thumbnail");

        private const string LOCAL_ID_PREFIX = "_local_";

        public static readonly string AppRootDir = GetAppRootDir(); // app root folder (installation or repo folder)
        public static readonly string DataDir = GetDataDir(); // user data folder containing user data (workspace, projects, assets)
        public static readonly string SharedDir = GetSharedDir(); // for sharing
        public static readonly string TemporaryDir = GetTemporaryDir(); // for temporary files downloaded or created

        #region Folder Resolver

        static string GetAppRootDir() {
            return Application.dataPath;
        }
        static string GetTemporaryDir() {
            return Application.temporaryCachePath;
        }
        static string GetDataDir() {
            // get user data dir depending on platform
            string path = Application.persistentDataPath;

            // append suffix if a file with the same name already exists
            while (File.Exists(path)) path += ".d";

            // With the loop above, if a file already sits at the data path the folder becomes
            // path.d, or path.d.d if that name is taken too.
            Directory.Create(path);
            return path;
        }
        static string GetSharedDir() {
            return Path.Combine(DataDir, "share");
        }

        /// <summary>
        /// Falls back to the session's current user and returns null when neither is set, so
        /// callers must handle null. Otherwise the result is DataDir/usr/&lt;user Id&gt;.
        /// </summary>
        public static string GetUserDir(UserModel user = null) {

            if (user == null)
                user = AppSession.CurrentUser;

            if (user == null)
                return null;

            return Path.Combine(DataDir, "usr", user.Id);
        }

        /// <summary>
        /// Ids are the prefix followed by a Guid in its hyphenated 36-character form, which is what
        /// IsLocalId checks for.
        /// </summary>
        public static string GenerateLocalId() {
            return LOCAL_ID_PREFIX + Guid.NewGuid();
        }
        public static bool IsLocalId(this string id) {
            return !string.IsNullOrEmpty(id) && id.StartsWith(LOCAL_ID_PREFIX);
        }
        public static bool IsLocalData(this IHasId obj) {
            return IsLocalId(obj.Id);
        }

        /// <summary>
        /// Builds a unique path in the temporary folder without creating the file. "png" and ".png"
        /// both give &lt;temp&gt;/&lt;guid&gt;.png, and a null or empty extension adds none.
        /// </summary>
        public static string GenerateTempFilePath(string extension = null) {
            string fileName = Guid.NewGuid().ToString();
            string filePath = Path.Combine(AppResource.TemporaryDir, fileName);
            if (!string.IsNullOrEmpty(extension)) {
                if (extension.StartsWith("."))
                    filePath = filePath + extension;
                else
                    filePath = filePath + "." + extension;
            }
            return filePath;
        }

        #endregion
    }
}
