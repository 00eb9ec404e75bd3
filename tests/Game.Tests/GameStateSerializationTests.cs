/*
 * Round-trips saved game state: a writer built from a root whose int list goes through
 * ListSerializer, followed by a plain string, then read back with a BinaryReader over the writer's
 * bytes in the same order, with the debug log checked as well.
 */
using System.Collections.Generic;
using System.IO;
using Boardgame;
using SerializerHelpers;
using Xunit;

namespace Game.Tests
{
    public class GameStateSerializationTests
    {
        private class Root : IGameStateSerializable
        {
            public List<int> Values;
            public void SerializeTo(GameStateBinaryWriter writer) =>
                new ListSerializer<int>(IntSerializer.Instance).Serialize(writer, Values);
        }

        [Fact]
        public void SavedStateReadsBackInTheOrderItWasWritten()
        {
            var writer = new GameStateBinaryWriter(new Root { Values = new List<int> { 3, -7, 42 } }, debug: true);
            writer.Write("tail");

            var reader = new BinaryReader(new MemoryStream(writer.ToArray()));
            // The list has to be read first, because the string only starts where the list's bytes
            // end.
            Assert.Equal(new List<int> { 3, -7, 42 }, new ListSerializer<int>(IntSerializer.Instance).Deserialize(reader));
            Assert.Equal("tail", reader.ReadString());
            Assert.Contains("State saved", writer.GetDebugStringBuilder().ToString());
        }
    }
}
