using System;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace CALRERA
{
    /// <summary>
    /// Pull information out of the input and change query to get dummy record.
    /// </summary>
    public class PreValidateDummyRetrieveMultiple : PluginBase
    {
        #region CONSTRUCTOR

        /// <summary>
        /// This stage 10 step must run before the stage 40 step, which reads the query it saves.
        /// </summary>
        public PreValidateDummyRetrieveMultiple() : base(typeof(PreValidateDummyRetrieveMultiple))
        {
            // Setup desired event registrations.
            RegisteredEvents.Add( // All parameters are lower case.
                new Tuple<int, string, string, Action<LocalPluginContext>>
                (10, "RetrieveMultiple", "calrera_dummy", new Action<LocalPluginContext>(
                           this.ExecutePreValidateDummyRetrieveMultiple
                           )
                 )
            );
        }

        #endregion

        #region EVENT METHODS

        /// <summary>
        /// Replaces the caller's query with one that returns only records named "dummy". The
        /// caller's conditions therefore choose the action, not the records. Only calrera_name is
        /// selected, and the post step relies on that when it adds calrera_val1. The original query
        /// is kept under "RESTQuery" for the post step.
        /// </summary>
        protected void ExecutePreValidateDummyRetrieveMultiple(LocalPluginContext localContext)
        {
            if (localContext == null)
                throw new ArgumentNullException("localContext");

            IPluginExecutionContext context = localContext.PluginExecutionContext;

            // A call without a query, or whose query is not a QueryExpression, is rejected before
            // anything is saved or replaced.
            if (context.InputParameters == null || !context.InputParameters.Contains("Query"))
                throw new ArgumentNullException("REST Query missing.");

            // pull the query out of the input parameters
            QueryExpression incomingQuery = context.InputParameters["Query"] as QueryExpression;
            if (incomingQuery == null)
                throw new ArgumentException("REST Query must be a QueryExpression.");
            // store it as a shared variable for the post event
            context.SharedVariables.Add("RESTQuery", incomingQuery);

            // make a new query expression to get the dummy entity
            QueryExpression QEx = new QueryExpression(incomingQuery.EntityName);
            // grab the name that identifies the dummy
            QEx.ColumnSet.AddColumn("calrera_name");

            // build the query so that ONLY the dummy record is returned
            QEx.Criteria.AddCondition("calrera_name", ConditionOperator.Equal,"dummy");

            // Replace the input parameters with the exchanged query expression.
            context.InputParameters["Query"] = QEx;

        }

        #endregion
    }
}
