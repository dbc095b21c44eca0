// A stand-in for the CRM server: an in-memory organization service that runs the event pipeline
// of each request through the registered plug-ins.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace CrmHost
{
    /// <summary>
    /// A request for a message or entity with no registered step still passes every plug-in at each
    /// stage. The plug-ins themselves must filter on the context.
    /// </summary>
    public class OrganizationService : IOrganizationService
    {
        private readonly Dictionary<Guid, Entity> records = new Dictionary<Guid, Entity>();
        private readonly IPlugin[] plugins;
        private readonly Guid userId = Guid.NewGuid();

        public OrganizationService(params IPlugin[] plugins)
        {
            this.plugins = plugins;
        }

        public Guid Create(Entity entity)
        {
            return (Guid)Run("Create", entity.LogicalName, "Target", entity, "id", input =>
            {
                Entity target = (Entity)input["Target"];
                Entity stored = new Entity(target.LogicalName, Guid.NewGuid());
                foreach (KeyValuePair<string, object> attribute in target.Attributes)
                    stored.Attributes[attribute.Key] = attribute.Value;
                records.Add(stored.Id, stored);
                return stored.Id;
            });
        }

        public void Update(Entity entity)
        {
            Run("Update", entity.LogicalName, "Target", entity, null, input =>
            {
                Entity target = (Entity)input["Target"];
                foreach (KeyValuePair<string, object> attribute in target.Attributes)
                    records[target.Id].Attributes[attribute.Key] = attribute.Value;
                return null;
            });
        }

        public void Delete(string entityName, Guid id)
        {
            Run("Delete", entityName, "Target", new EntityReference(entityName, id), null, input =>
                records.Remove(((EntityReference)input["Target"]).Id));
        }

        public EntityCollection RetrieveMultiple(QueryBase query)
        {
            QueryExpression expression = (QueryExpression)query;
            return (EntityCollection)Run("RetrieveMultiple", expression.EntityName, "Query", query, "BusinessEntityCollection", input =>
            {
                QueryExpression q = (QueryExpression)input["Query"];
                // Only Equal conditions on the top-level criteria filter records here. Other
                // operators, nested filters and an Or operator are ignored, unlike the CRM server,
                // which applies them all.
                IEnumerable<Entity> found = records.Values.Where(r => r.LogicalName == q.EntityName &&
                    q.Criteria.Conditions.Where(c => c.Operator == ConditionOperator.Equal).All(c =>
                        r.Attributes.Contains(c.AttributeName) && Equals(r[c.AttributeName], c.Values[0])));
                EntityCollection result = new EntityCollection { EntityName = q.EntityName };
                foreach (Entity record in found)
                {
                    Entity copy = new Entity(record.LogicalName, record.Id);
                    foreach (KeyValuePair<string, object> attribute in record.Attributes)
                        if (q.ColumnSet.AllColumns || q.ColumnSet.Columns.Contains(attribute.Key))
                            copy.Attributes[attribute.Key] = attribute.Value;
                    result.Entities.Add(copy);
                }
                return result;
            });
        }

        // One request: stage 10 steps, the core operation on the input as the steps left it,
        // stage 40 steps; the result is read back from the output parameters.
        private object Run(string message, string entityName, string inputName, object input,
            string outputName, Func<ParameterCollection, object> core)
        {
            PluginExecutionContext context = new PluginExecutionContext(message, entityName, userId);
            context.InputParameters[inputName] = input;
            ServiceProvider provider = new ServiceProvider(context, this, new TracingService(Console.Error));

            RunStage(10, context, provider);
            object output = core(context.InputParameters);
            if (outputName != null)
                context.OutputParameters[outputName] = output;
            RunStage(40, context, provider);

            return outputName == null ? null : context.OutputParameters[outputName];
        }

        /// <summary>
        /// Only stages 10 and 40 run, and every plug-in runs at both. The server runs only the
        /// steps registered for that stage, message and entity.
        /// </summary>
        private void RunStage(int stage, PluginExecutionContext context, IServiceProvider provider)
        {
            context.Stage = stage;
            foreach (IPlugin plugin in plugins)
                plugin.Execute(provider);
        }

        public Entity Retrieve(string entityName, Guid id, ColumnSet columnSet)
        {
            // Throws, unlike the server, which returns the record.
            throw new NotSupportedException();
        }

        public OrganizationResponse Execute(OrganizationRequest request)
        {
            throw new NotSupportedException();
        }

        public void Associate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities)
        {
            throw new NotSupportedException();
        }

        public void Disassociate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities)
        {
            throw new NotSupportedException();
        }
    }
}
