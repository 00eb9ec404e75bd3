/*
 * Serializes a list as an int count followed by each element through the element serializer, so
 * [7, 9] is written as 2, 7, 9.
 */
using System.Collections.Generic;
using System.IO;
using Boardgame;

namespace SerializerHelpers
{
  internal class ListSerializer<T> : ISerializer<List<T>>
  {
    private readonly ISerializer<T> serializer;

    public ListSerializer(ISerializer<T> serializer)
    {
      this.serializer = serializer;
    }

    public void Serialize(GameStateBinaryWriter binaryWriter, List<T> values)
    {
      binaryWriter.Write(values.Count);
      foreach (T value in values)
      {
        serializer.Serialize(binaryWriter, value);
      }
    }

    public List<T> Deserialize(BinaryReader binaryReader)
    {
      // A count of zero or less yields an empty list, and elements come back in the order they
      // were written.
      int count = binaryReader.ReadInt32();
      var items = new List<T>();
      for (int i = 0; i < count; i++)
      {
        items.Add(serializer.Deserialize(binaryReader));
      }

      return items;
    }
  }
}
