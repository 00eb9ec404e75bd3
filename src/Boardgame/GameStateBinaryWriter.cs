/*
 * Serializes game state into a binary stream. Each IGameStateSerializable's SerializeTo calls back
 * into Serialize and the Write overloads here, and every value goes to a BinaryWriter. With debug
 * true, a nested DebugStateRecorder copies each value into an indented text trace, adding one
 * indent level per object, array or list, so the trace's nesting follows the nesting of
 * SerializeTo calls. The public constructor owns a MemoryStream whose bytes ToArray returns, while
 * GetDecoratedWriter wraps a caller's BinaryWriter instead. ToArray and GetDebugStringBuilder both
 * dispose the BinaryWriter, so each ends writing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Boardgame
{
    public class GameStateBinaryWriter
    {
        private bool recordStateData;

        /// <summary>
        /// Gets a log call before every write. When disabled, each of its methods returns at once,
        /// so the bytes written are the same either way.
        /// </summary>
        private DebugStateRecorder stateRecorder;

        /// <summary>
        /// Target of every Write: the MemoryStream below when built by the public constructor, or
        /// the caller's writer for a decorated instance.
        /// </summary>
        private BinaryWriter binaryWriter;

        /// <summary>
        /// Holds the serialized bytes; null for decorated instances, so Length and ToArray only
        /// work on instances from the public constructor.
        /// </summary>
        private MemoryStream outStream;

        private byte[] bytes;


        /// <summary>
        /// Serializes rootObject at once when it is not null. Passing null gives an empty writer
        /// that the caller fills through Serialize and Write before reading the bytes.
        /// </summary>
        public GameStateBinaryWriter(IGameStateSerializable rootObject, bool debug = false)
        {
            this.outStream = new MemoryStream();
            this.binaryWriter = new BinaryWriter(this.outStream);
            this.stateRecorder = new DebugStateRecorder(debug);

            this.recordStateData = true;

            if (rootObject != null)
            {
                this.Serialize(rootObject);
            }

            if (debug)
            {
                // Length is read here before any dispose, because once ToArray or
                // GetDebugStringBuilder closes the MemoryStream it no longer reports a length.
                this.stateRecorder.AddDebugLine("State saved: size: " + this.Length);
            }
        }

        /// <summary>
        /// Wraps an existing BinaryWriter so SerializeTo code can write into a stream the caller
        /// controls; tracing is always off for these.
        /// </summary>
        public static GameStateBinaryWriter GetDecoratedWriter(BinaryWriter writer)
        {
            return new GameStateBinaryWriter(writer);
        }

        private GameStateBinaryWriter(BinaryWriter writer)
        {
            this.outStream = null;
            this.binaryWriter = writer;
            this.recordStateData = false;

            this.stateRecorder = new DebugStateRecorder(false);
        }

        /// <summary>
        /// Disposing the BinaryWriter also closes the stream under it. MemoryStream.ToArray still
        /// returns the bytes after that, but any later Write throws.
        /// </summary>
        void DisposeBinaryStream()
        {
            try
            {
                this.binaryWriter.Dispose();
            }
            catch (Exception)
            {
                //catch protecting for if already disposed
            }
        }




        #region Debug Stuff

        /// <summary>
        /// Ends writing as ToArray does, then returns the trace, or null when debug was off at
        /// construction.
        /// </summary>
        public StringBuilder GetDebugStringBuilder()
        {
            DisposeBinaryStream();
            if (this.stateRecorder.Enabled)
            {
                return this.stateRecorder.GetStringBuilder();
            }
            else
            {
                return null;
            }

        }
        #endregion

        /// <summary>
        /// Valid only before ToArray or GetDebugStringBuilder, and only on instances that own a
        /// MemoryStream.
        /// </summary>
        public long Length => this.outStream.Length;


        /// <summary>
        /// Call once writing is finished: the dispose flushes and closes the writer, and the array
        /// returned is a copy of everything written.
        /// </summary>
        public byte[] ToArray()
        {
            DisposeBinaryStream();
            return outStream.ToArray();
        }


        /// <summary>
        /// Re-entrant: SerializeTo may call Serialize again for child objects, and each start/done
        /// pair in the trace adds and removes one indent level around them.
        /// </summary>
        public void Serialize(IGameStateSerializable nestedObject)
        {
            stateRecorder.LogSerializeObjectStart(nestedObject);
            nestedObject.SerializeTo(this);
            stateRecorder.LogSerializeObjectDone();
        }

        /// <summary>
        /// No element count is written, and a null or empty array writes nothing, so the reading
        /// side must already know how many elements to read. The early return also keeps
        /// LogArrayStart from reading element 0 of an empty array.
        /// </summary>
        public void Write(IGameStateSerializable[] arr)
        {
            if (arr == null || arr.Length == 0)
            {
                return;
            }
            stateRecorder.LogArrayStart(arr);
            int len = arr.Length;
            for (int i = 0; i < len; i++)
            {
                stateRecorder.LogArrayIterate(i);
                Serialize(arr[i]);
            }
            stateRecorder.LogArrayDone();
        }

        /// <summary>
        /// Same layout as the array overload: elements back to back with no count, and nothing at
        /// all for a null or empty list.
        /// </summary>
        public void Write<T>(List<T> listOfSerializedObjects) where T : IGameStateSerializable
        {
            if (listOfSerializedObjects == null || listOfSerializedObjects.Count == 0)
            {
                return;
            }
            int len = listOfSerializedObjects.Count;
            stateRecorder.LogListStart(listOfSerializedObjects);
            for (int i = 0; i < len; i++)
            {
                stateRecorder.LogListIterate(i);
                Serialize(listOfSerializedObjects[i]);
            }
            stateRecorder.LogListDone();
        }


        #region Write Implementations

        public void Write(bool boolValue)
        {
            stateRecorder.Log(boolValue);
            this.binaryWriter.Write(boolValue);
        }

        public void Write(int intValue)
        {
            stateRecorder.Log(intValue);
            this.binaryWriter.Write(intValue);
        }

        public void Write(float floatValue)
        {
            stateRecorder.Log(floatValue);
            this.binaryWriter.Write(floatValue);
        }

        /// <summary>
        /// BinaryWriter prefixes the string with its encoded byte length, so strings delimit
        /// themselves, unlike byte and char arrays.
        /// </summary>
        public void Write(string strValue)
        {
            stateRecorder.Log(strValue);
            this.binaryWriter.Write(strValue);
        }

        public void Write(long longValue)
        {
            stateRecorder.Log(longValue);
            this.binaryWriter.Write(longValue);
        }

        public void Write(ulong ulongValue)
        {
            stateRecorder.Log(ulongValue);
            this.binaryWriter.Write(ulongValue);
        }

        public void Write(uint uiValue)
        {
            stateRecorder.Log(uiValue);
            this.binaryWriter.Write(uiValue);
        }

        public void Write(byte byteValue)
        {
            stateRecorder.Log(byteValue);
            this.binaryWriter.Write(byteValue);
        }

        /// <summary>
        /// BinaryWriter writes the bytes with no length prefix, so the reader needs the length from
        /// elsewhere, for example a preceding Write(int).
        /// </summary>
        public void Write(byte[] byteArr)
        {
            stateRecorder.Log(byteArr);
            this.binaryWriter.Write(byteArr);
        }

        public void Write(char charValue)
        {
            stateRecorder.Log(charValue);
            this.binaryWriter.Write(charValue);
        }

        /// <summary>
        /// Characters are encoded with the writer's encoding and no count is written, so the byte
        /// array rule applies here too.
        /// </summary>
        public void Write(char[] charArr)
        {
            stateRecorder.Log(charArr);
            this.binaryWriter.Write(charArr);
        }

        public void Write(decimal decValue)
        {
            stateRecorder.Log(decValue);
            this.binaryWriter.Write(decValue);
        }

        public void Write(double doubleValue)
        {
            stateRecorder.Log(doubleValue);
            this.binaryWriter.Write(doubleValue);
        }

        public void Write(short shorValue)
        {
            stateRecorder.Log(shorValue);
            this.binaryWriter.Write(shorValue);
        }

        public void Write(ushort usValue)
        {
            stateRecorder.Log(usValue);
            this.binaryWriter.Write(usValue);
        }

        #endregion


        /// <summary>
        /// Bytes written directly through this skip the trace, so they appear in the debug output
        /// with no matching entry.
        /// </summary>
        public BinaryWriter GetUnderlyingBinaryWriter()
        {
            return this.binaryWriter;
        }

        public void Debug(string s)
        {
            stateRecorder.AddDebugLine(s);
        }

        /// <summary>
        /// Appends an inline label such as "(health): " ahead of the next logged value, so call it
        /// just before the Write it names.
        /// </summary>
        public void DebugDescribe(string s)
        {
            stateRecorder.AddDebugHint(s);
        }

        /// <summary>
        /// Builds the text trace. Every method checks enabled first, and sb exists only when
        /// enabled, so a disabled recorder never touches sb.
        /// </summary>
        private class DebugStateRecorder
        {
            private bool enabled;

            private StringBuilder sb;

            /// <summary>
            /// Current nesting prefix, three spaces per level.
            /// </summary>
            private string indent = "";

            public bool Enabled => enabled;

            public DebugStateRecorder(bool enabled)
            {
                this.enabled = enabled;
                if (enabled)
                {
                    sb = new StringBuilder();
                    sb.AppendLine("=== Start serialize gamestate ===");
                }
            }

            public StringBuilder GetStringBuilder()
            {
                return sb;
            }


            #region Debug

            public void AddIndent()
            {
                if (!this.enabled) { return; }
                this.indent += "   ";
            }

            /// <summary>
            /// Stops at zero levels, so an unmatched remove cannot fail.
            /// </summary>
            public void RemoveIndent()
            {
                if (!this.enabled) { return; }
                if (this.indent.Length < 3)
                {
                    return;
                }
                this.indent = this.indent.Remove(0, 3);
            }

            public void AddNewLineWithIndent()
            {
                if (!this.enabled) { return; }
                sb.Append("\n");
                sb.Append(this.indent);
            }

            /// <summary>
            /// Frames the text between dashes on its own line and leaves the builder at the start
            /// of a new indented line. For example, an indent of three spaces and s "saved" give
            /// "\n   ----- saved -----\n   ".
            /// </summary>
            public void AddDebugLine(string s)
            {
                if (!this.enabled) { return; }
                s = s.Replace("\n", this.indent + "\n");

                sb.AppendFormat("\n{0}----- {1} -----\n{2}", this.indent, s, this.indent);
            }

            public void AddDebugHint(string s)
            {
                if (!this.enabled) { return; }

                this.sb.AppendFormat("({0}): ", s);
            }

            public void Log(bool b)
            {
                if (this.enabled)
                {
                    sb.AppendFormat("{0}, ", b ? "true" : "false");
                }
            }

            /// <summary>
            /// Scalars are appended inline with a short type suffix and a trailing comma: 5 becomes
            /// "5i, " here and "5ui, " for a uint.
            /// </summary>
            public void Log(int i)
            {
                if (this.enabled)
                {
                    sb.AppendFormat("{0}i, ", i);
                }
            }

            public void Log(uint ui)
            {
                if (this.enabled)
                {
                    sb.AppendFormat("{0}ui, ", ui);
                }
            }

            public void Log(float f)
            {
                if (this.enabled)
                {
                    sb.AppendFormat("{0}f, ", f);
                }
            }

            public void Log(string s)
            {
                if (this.enabled)
                {
                    sb.AppendFormat("{0}, ", s);
                }
            }

            public void Log(ulong ul)
            {
                if (this.enabled)
                {
                    sb.AppendFormat("{0}ul, ", ul);
                }
            }

            public void Log(long ul)
            {
                if (this.enabled)
                {
                    sb.AppendFormat("{0}ul, ", ul);
                }
            }

            public void Log(byte b)
            {
                if (this.enabled)
                {
                    sb.AppendFormat("{0}b, ", b);
                }
            }

            public void Log(byte[] ba)
            {
                if (this.enabled)
                {
                    sb.AppendFormat("{0}b[], ", ba);
                }
            }

            public void Log(char c)
            {
                if (this.enabled)
                {
                    sb.AppendFormat("{0}c, ", c);
                }
            }

            public void Log(char[] ca)
            {
                if (this.enabled)
                {
                    sb.AppendFormat("{0}c[], ", ca);
                }
            }

            public void Log(decimal d)
            {
                if (this.enabled)
                {
                    sb.AppendFormat("{0}dec, ", d);
                }
            }

            public void Log(double d)
            {
                if (this.enabled)
                {
                    sb.AppendFormat("{0}dbl, ", d);
                }
            }

            public void Log(short s)
            {
                if (this.enabled)
                {
                    sb.AppendFormat("{0}s, ", s);
                }
            }

            public void Log(ushort us)
            {
                if (this.enabled)
                {
                    sb.AppendFormat("{0}us, ", us);
                }
            }

            /// <summary>
            /// Needs a non-empty array, since it reads the runtime type name of element 0; the
            /// header shows the length and that type.
            /// </summary>
            public void LogArrayStart(IGameStateSerializable[] arr)
            {
                if (!this.enabled) { return; }
                AddNewLineWithIndent();
                this.sb.AppendFormat("Serialize Array of objects len:{0}, type:{1}", arr.Length, arr[0].GetType().Name);
                AddIndent();
            }

            public void LogArrayIterate(int i)
            {
                if (!this.enabled) { return; }
                AddNewLineWithIndent();
                this.sb.AppendFormat("array[{0}]", i);
            }

            public void LogArrayDone()
            {
                if (!this.enabled) { return; }

                RemoveIndent();
                this.sb.Append("End of array");
                AddNewLineWithIndent();
            }

            /// <summary>
            /// Like LogArrayStart, it reads element 0, so the list must not be empty.
            /// </summary>
            public void LogListStart<T>(List<T> list) where T : IGameStateSerializable
            {
                if (!this.enabled) { return; }

                AddNewLineWithIndent();
                this.sb.AppendFormat("Serialize List of objects len:{0}, type:{1}", list.Count, list[0].GetType().Name);
                AddIndent();
            }

            public void LogListIterate(int i)
            {
                if (!this.enabled) { return; }

                this.sb.AppendFormat("\n{0}List[{1}]", this.indent, i);
            }

            public void LogListDone()
            {
                if (!this.enabled) { return; }

                RemoveIndent();
                AddNewLineWithIndent();
                this.sb.Append("End of list");
                AddNewLineWithIndent();
            }



            /// <summary>
            /// The header uses obj.ToString(), then opens an indent level that
            /// LogSerializeObjectDone closes; the two must stay paired for the nesting to read
            /// correctly.
            /// </summary>
            public void LogSerializeObjectStart(IGameStateSerializable obj)
            {
                if (!this.enabled) { return; }
                AddNewLineWithIndent();
                this.sb.AppendFormat("Serialize object: {0}", obj.ToString());
                AddIndent();
                AddNewLineWithIndent();
            }

            /// <summary>
            /// Closes the level opened by LogSerializeObjectStart and leaves a blank line between
            /// sibling objects.
            /// </summary>
            public void LogSerializeObjectDone()
            {
                if (!this.enabled) { return; }

                RemoveIndent();
                AddNewLineWithIndent();
                AddNewLineWithIndent();
            }
            #endregion
        }

    }
}
