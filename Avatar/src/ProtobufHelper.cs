/*
 * Static wrappers that turn an object into protobuf-net bytes and back through an in-memory
 * stream.
 */
using System.IO;


    /// <summary>

    /// 解码器

    /// </summary>

    public class ProtobufHelper

    {

        public static byte[] Serialize(object t)

        {

            using (MemoryStream memory = new MemoryStream())

            {

                ProtoBuf.Serializer.Serialize(memory, t);

                return memory.ToArray();

            }

        }



        /// <summary>
        /// The caller supplies the target type, since the bytes carry no type name.
        /// </summary>
        public static object Deserialize(byte[] arr, System.Type type)

        {

            using (MemoryStream memory = new MemoryStream(arr))

            {

               return ProtoBuf.Serializer.Deserialize(type, memory);

            }

        }



    }
