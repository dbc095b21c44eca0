// A stand-in for the CRM server: reads requests from standard input, one a line, and runs each
// through the in-memory organization service with the CALRERA plug-ins registered.
using System;
using System.Linq;
using CALRERA;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace CrmHost
{
    public static class Program
    {
        /// <summary>
        /// The service with the four steps registered, one instance of each plug-in class.
        /// </summary>
        public static OrganizationService CreateServer()
        {
            return new OrganizationService(
                new PreValidateDummyRetrieveMultiple(),
                new PostDummyRetrieveMultiple(),
                new PreValidateDummyDelete(),
                new PreValidateDummyUpdate());
        }

        public static void Main()
        {
            OrganizationService service = CreateServer();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (string.IsNullOrWhiteSpace(line))
                    continue;
                try
                {
                    Handle(service, line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                }
                catch (Exception e)
                {
                    // One line an error, though some messages hold a line break.
                    Console.WriteLine("error: {0}: {1}", e.GetType().FullName, e.Message.Replace(Environment.NewLine, " "));
                }
            }
        }

        // <Message> <entity> [<id>] [attribute=value ...]
        private static void Handle(OrganizationService service, string[] words)
        {
            string message = words[0];
            string entityName = words[1];
            bool hasId = message == "Update" || message == "Delete";
            Guid id = hasId ? Guid.Parse(words[2]) : Guid.Empty;
            var attributes = words.Skip(hasId ? 3 : 2).Select(w => w.Split(new[] { '=' }, 2));

            switch (message)
            {
                case "RetrieveMultiple":
                    QueryExpression query = new QueryExpression(entityName) { ColumnSet = new ColumnSet(true) };
                    foreach (string[] pair in attributes)
                        query.Criteria.AddCondition(pair[0], ConditionOperator.Equal, pair[1]);
                    foreach (Entity record in service.RetrieveMultiple(query).Entities)
                        Console.WriteLine(string.Join(" ", new[] { record.Id.ToString() }
                            .Concat(record.Attributes.Select(a => a.Key + "=" + a.Value))));
                    break;
                case "Create":
                case "Update":
                    Entity entity = new Entity(entityName, id);
                    foreach (string[] pair in attributes)
                        entity[pair[0]] = pair[1];
                    if (message == "Create")
                        Console.WriteLine(service.Create(entity));
                    else
                        service.Update(entity);
                    break;
                case "Delete":
                    service.Delete(entityName, id);
                    break;
                default:
                    throw new NotSupportedException("Unknown message '" + message + "'.");
            }
        }
    }
}
