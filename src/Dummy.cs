/*
 * Produces the JSON replies about the dummy record. CreateDummy inserts one calrera_dummy record
 * named "dummy" through the given service and reports its new id. DummyMsg stamps any message with
 * the time and serializes it through JSONHelper.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Microsoft.Xrm.Sdk;

namespace CALRERA
{
    //  a simple class to support dummy records creation through the REST service
    [DataContract]
    class Dummy
    {
        [DataMember]
        internal string Message;
        [DataMember]
        internal string TimeStamp;
        internal static string CreateDummy(IOrganizationService service)
        {
            // Create a dummy record.
            Entity dummy = new Entity("calrera_dummy");
            dummy.Attributes.Add(new KeyValuePair<string, object>("calrera_name", "dummy"));
            Guid _dummyId = service.Create(dummy);

            string CreateDummyMessage = string.Format("Dummy record created. id: {0}", _dummyId.ToString());
            return DummyMsg(CreateDummyMessage);

        }

        internal static string DummyMsg(string msg)
        {
            // The time stamp is local time on a 12-hour clock with milliseconds and no AM/PM
            // marker, so 14:05:09.123 is written as 02:05:09:123.
            Dummy _Dummy = new Dummy() { Message = msg, TimeStamp = DateTime.Now.ToString("hh:mm:ss:fff") };
            return JSONHelper.SerializeToJSON(typeof(Dummy), _Dummy);
        }
    }
}
