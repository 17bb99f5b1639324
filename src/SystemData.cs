/*
 * Persistent save data, written to and read from an XML file in the storage container through
 * XmlSerializer, which maps its public fields to elements. Loading returns default values whenever
 * storage is unavailable or reading fails, and saving does nothing in those cases, so callers
 * always get an object and never see an exception.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework;

namespace IonBall
{
    [XmlRoot(ElementName = "SystemData", IsNullable = false), Serializable]
	public class SystemData
	{
		public bool GameHasBeenCompleted;
        public int LastLevel = 1;
        
        public int TipIndex;

        /// <summary>
        /// Ten slots, all zero until loaded data replaces them.
        /// </summary>
        public int[] MenuSubIndexes = new int[10];

        public int HighScore;
        public string HighScorePlayerName;

        public static SystemData FromFile()
		{
			SystemData data = null;

			try
			{
                if (Global.Container != null && Global.Storage.IsConnected)
                {
                    using (System.IO.FileStream stream = new FileStream(Path.Combine(Global.Container.Path, Global.StorageFile), FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(SystemData));
                        data = (SystemData)serializer.Deserialize(XmlReader.Create(stream));
                        stream.Close();
                    }
                }
            }
			catch 
			{

			}

			// A missing file, unreadable XML or disconnected storage all lead here and yield the
			// field defaults, with LastLevel at 1.
			if (data == null)
			{
				data = new SystemData();
			}

			return data;
		}

		public void SaveToFile()
		{
			try
			{
                if (Global.Container != null && Global.Storage.IsConnected)
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(SystemData));

                    using (XmlWriter writer = XmlWriter.Create(Path.Combine(Global.Container.Path, Global.StorageFile)))
                    {
                        serializer.Serialize(writer, this);
                        writer.Close();
                    }
                }
            }
			catch
			{

			}
		}
    }
}
