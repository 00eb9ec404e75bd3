/*
 * Internal generic contract that writes a T through GameStateBinaryWriter and reads it back from a
 * BinaryReader.
 */
using Boardgame;
using System.IO;

namespace SerializerHelpers
{
    interface ISerializer<T>
    {
        void Serialize( GameStateBinaryWriter binaryWriter, T value );
        T Deserialize( BinaryReader binaryReader );
    }
}
