using System;
using System.Runtime.Serialization;

namespace CALRERA
{
    //  a simple class to support Echo action through the REST service
    [DataContract]
    class Echo
    {
        [DataMember]
        internal string InputParameters;
        [DataMember]
        internal string TimeStamp;
        internal static string EchoParms(string inputParameters)
        {
            // The input is returned unchanged and is empty when the query had no calrera_val1
            // condition.
            Echo _Echo = new Echo() { InputParameters = inputParameters, TimeStamp = DateTime.Now.ToString("hh:mm:ss:fff") };
            return JSONHelper.SerializeToJSON(typeof(Echo), _Echo);
        }

    }
}
