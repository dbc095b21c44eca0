using System;
using System.Runtime.Serialization;

namespace CALRERA
{
    //  a simple class to support Ping action through the REST service
    [DataContract]
    class Ping
    {
        [DataMember]
        internal bool PingResult;
        [DataMember]
        internal string TimeStamp;
        internal static string doPing()
        {
            // PingResult is always true; reaching this line is the result. The timestamp uses the
            // same 12-hour format as the other actions.
            Ping _Ping = new Ping() { PingResult = true, TimeStamp = DateTime.Now.ToString("hh:mm:ss:fff") };
            return JSONHelper.SerializeToJSON(typeof(Ping), _Ping);
        }

    }
}
