/*
 * Round-trips a string list through XMLSerialize at a temporary path, and checks that saving or
 * loading before a path is set, or loading from a file that does not exist, throws
 * ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CoreLibrary.Serialization;
using Xunit;

namespace Tests
{
    public class SerializationTests
    {
        [Fact]
        public void SavedObjectgraphLoadsBack()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            var serializer = new XMLSerialize();
            serializer.SetPath(path);
            serializer.SaveObjectgraph(new List<string> { "one", "two" });
            Assert.Equal(new List<string> { "one", "two" }, serializer.LoadObjectgraph<List<string>>());
            File.Delete(path);
        }

        [Fact]
        public void MissingPathOrFileIsRejected()
        {
            var serializer = new XMLSerialize();
            Assert.Throws<ArgumentException>(() => serializer.SaveObjectgraph("text"));
            Assert.Throws<ArgumentException>(() => serializer.LoadObjectgraph<string>());
            // The path is set, but no file is ever written there, so the load fails because the
            // file is missing.
            serializer.SetPath(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml"));
            Assert.Throws<ArgumentException>(() => serializer.LoadObjectgraph<string>());
        }
    }
}
