// Stand-in for Microsoft.Xna.Framework.Storage (the Xbox storage device), which MonoGame does not have.
// A container is a real folder: under the user's local data folder, or under IONBALL_STORAGE when that is set.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        public bool IsConnected
        {
            get { return true; }
        }

        public StorageContainer OpenContainer(string titleName)
        {
            return new StorageContainer(titleName);
        }
    }

    public class StorageContainer
    {
        private string m_Path;

        internal StorageContainer(string titleName)
        {
            string root = Environment.GetEnvironmentVariable("IONBALL_STORAGE");
            if (string.IsNullOrEmpty(root))
            {
                root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            }
            m_Path = Directory.CreateDirectory(System.IO.Path.Combine(root, titleName)).FullName;
        }

        /// <summary>
        /// The folder that holds this title's files.
        /// </summary>
        public string Path
        {
            get { return m_Path; }
        }
    }
}
