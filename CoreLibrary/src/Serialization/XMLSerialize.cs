/*
 * Implements ISerializeObject with DataContractSerializer and one file path. SetPath must be
 * called before SaveObjectgraph or LoadObjectgraph, because each of them checks for a missing path
 * first. Saving writes indented XML for the graph under the type T. Loading checks that the file
 * exists and reads it back as T.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace CoreLibrary.Serialization
{
    public class XMLSerialize : ISerializeObject
    {
        private string _path;
        private const string pathInvalidExceptionMessage = "Path variable is empty.Object can't be saved";
        public string Path
        {
            get { return _path; }
        }

        public XMLSerialize()
        {
        }

        private void CheckPathExistence()
        {
            // Only null is rejected here. Whatever else SetPath stored is passed on to the file
            // APIs as is.
            if (_path == null)
            {
                throw new ArgumentException(pathInvalidExceptionMessage);
            }
        }
        private void CheckFileExistence()
        {
            if (!File.Exists(_path))
            {
                throw new ArgumentException("XML file: " + _path + " does not exist");
            }
        }
        public void SetPath(string newPath)
        {
            this._path = newPath;
        }
        public void SaveObjectgraph<T>(T rootObjekt)
        {
            CheckPathExistence();

            XmlWriter writeFile = null;

            try
            {
                // FileMode.Create overwrites an existing file. CloseOutput makes closing the
                // writer also close the FileStream.
                writeFile = XmlWriter.Create(new FileStream(this._path, FileMode.Create),
                    new XmlWriterSettings { Indent = true, IndentChars = "    ", CloseOutput = true });
                var serializer = new DataContractSerializer(typeof(T));
                serializer.WriteObject(writeFile, rootObjekt);
            }
            finally
            {
                // Runs even when WriteObject throws, so the writer and its stream are released,
                // although a partly written file may remain.
                writeFile?.Close();
            }
        }
        public T LoadObjectgraph<T>()
        {
            CheckPathExistence();
            // Fails early with the path in the message instead of letting XmlReader.Create fail on
            // a missing file.
            CheckFileExistence();

            XmlReader readFile = null;
            try
            {
                readFile = XmlReader.Create(Path);
                var deserializer = new DataContractSerializer(typeof(T));
                // The serializer is built for typeof(T), so the cast matches the root type written
                // by SaveObjectgraph with the same T.
                return (T)deserializer.ReadObject(readFile);
            }
            finally
            {
                readFile?.Close();
            }
        }
    }
}
