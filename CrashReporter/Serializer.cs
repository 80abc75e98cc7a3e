using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Xml;
using System.Xml.Serialization;

namespace Intuit.FenriVex.QBOWinClient.CrashReporter
{
    /// <summary>
    /// Implementations take any object; a null object throws at GetType.
    /// </summary>
    public abstract class Serializer
    {
        /// <summary>
        /// Serialize the Serializable Data.
        /// </summary>
        /// <param name="obj">serializable object</param>
        /// <param name="FilePath">file path to write the XML Data</param>
        public abstract void SerializeData(object obj, string FilePath);
    }

    /// <summary>
    /// JSON serializing
    /// </summary>
    internal class JSONSerializer : Serializer
    {
        /// <summary>
        /// Serializes the data.
        /// </summary>
        /// <param name="obj">The serializable object.</param>
        /// <param name="FilePath">The file path.</param>       
        public override void SerializeData(object obj, string FilePath)
        {
            //http://msdn.microsoft.com/en-us/library/bb412179.aspx

            DataContractJsonSerializer ser = new DataContractJsonSerializer(obj.GetType());
            // FileMode.Create truncates existing files. Exceptions propagate here, unlike in the
            // XML serializer.
            using (Stream stream = File.Open(FilePath, FileMode.Create))
            {
                ser.WriteObject(stream, obj);
            }
        }
    }

    /// <summary>
    /// To Serialize the Serializable XML Data.
    /// </summary>
    internal class XMLSerializer : Serializer
    {
        /// <summary>
        /// Serializes the data.
        /// </summary>
        /// <param name="obj">The Serializable object.</param>
        /// <param name="FilePath">The file path.</param>        
        public override void SerializeData(object obj, string FilePath)
        {
            // All failures are swallowed, including a null obj, so a missing file is the only sign
            // of an error.
            try
            {
                var serializer = new System.Xml.Serialization.XmlSerializer(obj.GetType());

                // Create truncates a file already at the path, so no stale bytes are left.
                using (var stream = System.IO.File.Create(FilePath))
                {
                    serializer.Serialize(stream, obj);
                }
            }
            catch (Exception)
            {
                // Some failure in serialization.
            }
        }
    }
}
