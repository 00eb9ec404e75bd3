/*
 * Writes and reads a single int of game state; Deserialize reads an Int32, so the writer must emit
 * exactly one.
 */
using System.IO;
using Boardgame;

namespace SerializerHelpers
{
  internal class IntSerializer : ISerializer<int>
  {
    public static readonly IntSerializer Instance = new IntSerializer();

    public void Serialize(GameStateBinaryWriter binaryWriter, int value)
    {
      binaryWriter.Write(value);
    }

    public int Deserialize(BinaryReader binaryReader)
    {
      return binaryReader.ReadInt32();
    }
  }
}
