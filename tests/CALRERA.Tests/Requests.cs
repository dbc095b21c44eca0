using System;
using CrmHost;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace CALRERA.Tests
{
    // Builds requests as the stand-in's Main does.
    static class Requests
    {
        internal static Guid CreateDummy(OrganizationService service)
        {
            Entity dummy = new Entity("calrera_dummy");
            dummy["calrera_name"] = "dummy";
            return service.Create(dummy);
        }

        // Each pair of arguments is an attribute and the value of an Equal condition.
        internal static EntityCollection Retrieve(OrganizationService service, params string[] pairs)
        {
            QueryExpression query = new QueryExpression("calrera_dummy") { ColumnSet = new ColumnSet(true) };
            for (int i = 0; i < pairs.Length; i += 2)
                query.Criteria.AddCondition(pairs[i], ConditionOperator.Equal, pairs[i + 1]);
            return service.RetrieveMultiple(query);
        }
    }
}
