using System;
using System.IO;
using System.Runtime.Serialization.Json;

namespace CALRERA
{
    //  a simple class to support JSON serialization through the REST service
    class JSONHelper
    {
        // A generic method to serialize an object to JSON
        // Call it like this: String JSONString = SerializeToJSON(typeof(Object), objectToSerialize);
        internal static string SerializeToJSON(Type objType, Object objToSerialize)
        {
            MemoryStream mStream = new MemoryStream();
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(objType);
            // objType decides which data contract is written, so it should be the object's own
            // type.
            serializer.WriteObject(mStream, objToSerialize);
            // Rewinds so the reader starts at the first byte written rather than at the end.
            mStream.Position = 0;
            // StreamReader defaults to UTF-8, matching the serializer's default output encoding.
            StreamReader streamReader = new StreamReader(mStream);
            return (streamReader.ReadToEnd());
        }

    }
}
