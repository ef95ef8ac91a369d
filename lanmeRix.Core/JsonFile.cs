using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Xml;

namespace lanmeRix.Core
{
    /// <summary>
    /// JSON files through DataContractJsonSerializer, written atomically.
    /// </summary>
    internal static class JsonFile
    {
        /// <summary>Malformed JSON throws SerializationException.</summary>
        public static T Read<T>(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                try
                {
                    return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
                }
                catch (TargetInvocationException e) when (e.InnerException is XmlException)
                {
                    // Mono's serializer lets a malformed value through wrapped like this.
                    throw new SerializationException(e.InnerException.Message, e.InnerException);
                }
            }
        }

        public static void Write<T>(string path, T value)
        {
            using (var buffer = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(buffer, value);
                WriteAtomically(path, buffer.ToArray());
            }
        }

        /// <summary>
        /// Writes a temporary file beside the target and then moves it over the target, so that
        /// no half-written file is ever left.
        /// </summary>
        public static void WriteAtomically(string path, byte[] content)
        {
            string temporary = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                File.WriteAllBytes(temporary, content);
                if (File.Exists(path))
                    File.Replace(temporary, path, null);
                else
                    File.Move(temporary, path);
            }
            finally
            {
                if (File.Exists(temporary))
                    File.Delete(temporary);
            }
        }
    }
}
