/*
 * Writes a dictionary as its entry count followed by each key and value through the given key and
 * value serializers, and reads it back in the same order.
 */
using System.Collections.Generic;
using System.IO;
using Boardgame;

namespace SerializerHelpers
{
  internal class DictionarySerializer<TKey, TValue> : ISerializer<Dictionary<TKey, TValue>>
  {
    private readonly ISerializer<TKey> keySerializer;
    private readonly ISerializer<TValue> valueSerializer;

    public DictionarySerializer(ISerializer<TKey> keySerializer, ISerializer<TValue> valueSerializer)
    {
      this.keySerializer = keySerializer;
      this.valueSerializer = valueSerializer;
    }

    public void Serialize(GameStateBinaryWriter binaryWriter, Dictionary<TKey, TValue> values)
    {
      // The count comes first so Deserialize knows how many pairs to read, and it reads that count
      // back with ReadInt32.
      binaryWriter.Write(values.Count);
      // Pairs follow the dictionary's enumeration order, with each key directly followed by its
      // value.
      foreach (KeyValuePair<TKey, TValue> pair in values)
      {
        keySerializer.Serialize(binaryWriter, pair.Key);
        valueSerializer.Serialize(binaryWriter, pair.Value);
      }
    }

    public Dictionary<TKey, TValue> Deserialize(BinaryReader binaryReader)
    {
      int count = binaryReader.ReadInt32();
      // The count presizes the dictionary, and a negative count makes this constructor throw.
      var dictionary = new Dictionary<TKey, TValue>(count);
      for (int i = 0; i < count; i++)
      {
        TKey key = keySerializer.Deserialize(binaryReader);
        // The indexer is used, so a repeated key keeps its last value instead of throwing.
        dictionary[key] = valueSerializer.Deserialize(binaryReader);
      }

      return dictionary;
    }
  }
}
