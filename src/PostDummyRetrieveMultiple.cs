using System;
using System.Collections.Generic;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace CALRERA
{
    /// <summary>
    /// Implement the REST call
    /// </summary>
    public class PostDummyRetrieveMultiple : PluginBase
    {
        #region CONSTRUCTOR

        /// <summary>
        /// Initializes a new instance of the <see cref="PostDummyRetrieveMultiple"/> class.
        /// </summary>
        public PostDummyRetrieveMultiple() : base(typeof(PostDummyRetrieveMultiple))
        {
            // Setup desired event registrations.
            RegisteredEvents.Add( // All parameters are lower case.
                new Tuple<int, string, string, Action<LocalPluginContext>>
                (40, "RetrieveMultiple", "calrera_dummy", new Action<LocalPluginContext>(
                           this.ExecutePostDummyRetrieveMultiple
                           )
                 )
            );
        }

        #endregion

        #region EVENT METHODS

        /// <summary>
        /// Executes the post dummy retrieve multiple function.
        /// </summary>
        /// <param name="localContext">The local context for the plug-in execution.</param>
        protected void ExecutePostDummyRetrieveMultiple(LocalPluginContext localContext)
        {
            if (localContext == null)
                throw new ArgumentNullException("localContext");

            IPluginExecutionContext context = localContext.PluginExecutionContext;

            string method = string.Empty;
            string inputParameters = string.Empty;
            EntityCollection DummyEntitesCollection = null;

            //  this method uses values found in the input to determine the method to be performed and its's inputs
            FindTheMethodAndParamters(out method, out inputParameters, context);
            // Must run after the method is known, because checkdummy skips the single-record
            // check.
            GetAndValidateTheDummyEntity(out DummyEntitesCollection, method, context);

            // this method called the method and builds the return JSON
            string JSON = string.Empty;
            // The count matters only to checkdummy; for every other method it has already been
            // checked to be exactly one.
            CallTheMethod(out JSON, method, inputParameters, localContext, DummyEntitesCollection.Entities.Count);

            // this method builds the return EntityCollection and places it in the output parameters
            ReturnTheEntityCollection(method, JSON, DummyEntitesCollection, context);
        }

        // this methods outputs the method and it's inputs (created in this class)
        private void FindTheMethodAndParamters(out string method, out string inputParameters, IPluginExecutionContext context)
        {
            method = string.Empty;
            inputParameters = string.Empty;

            // This is the caller's original query, saved by the pre-validation step under this
            // key. The query that actually ran holds only the placeholder filter and no method
            // name.
            QueryExpression RESTQuery = context.SharedVariables["RESTQuery"] as QueryExpression;

            // With exactly one nested filter, only that filter is read and the top-level
            // conditions are ignored; otherwise only the top-level conditions are read.
            if (RESTQuery.Criteria.Filters.Count == 1)
            {
                foreach (ConditionExpression condition in RESTQuery.Criteria.Filters[0].Conditions)
                {
                    // Only the first value of a condition is used. The method is lower-cased, so
                    // "Ping" selects ping, while the input is kept as given. If the same attribute
                    // appears twice, the later condition wins.
                    if (condition.AttributeName == "calrera_name")
                        method = condition.Values[0].ToString().ToLower();

                    if (condition.AttributeName == "calrera_val1")
                        inputParameters = condition.Values[0].ToString();
                }
            }
            else
            {
                foreach (ConditionExpression condition in RESTQuery.Criteria.Conditions)
                {
                    if (condition.AttributeName == "calrera_name")
                        method = condition.Values[0].ToString().ToLower();

                    if (condition.AttributeName == "calrera_val1")
                        inputParameters = condition.Values[0].ToString();
                }
            }
            RESTQuery = null;
        }

        // this method outputs the Entity collection with the calrera_dummy entities
        private void GetAndValidateTheDummyEntity(out EntityCollection DummyEntitesCollection, string method, IPluginExecutionContext context)
        {
            DummyEntitesCollection = context.OutputParameters["BusinessEntityCollection"] as EntityCollection;

            // validates there is a single dummy event
            if (method != "checkdummy")
            {
                // Every method except checkdummy writes its result into record zero, so exactly
                // one placeholder must be returned.
                if (DummyEntitesCollection.Entities.Count == 0)
                    throw new ApplicationException("There is no dummy record in the Dummy Entity.  Please create a single record with the name 'dummy'.  You may have to disable the dummy plug-in to do so, or use the Test Dummy page.");

                if (DummyEntitesCollection.Entities.Count > 1)
                    throw new ApplicationException("There are to many dummy records in the Dummy Entity.  Please disable the plug-ins, open the entity and delete the offending records.  Only one record with the name 'dummy' is allowed for this solution to work.");
            }
        }

        // this methods outputs the JSON REST API call
        private void CallTheMethod(out string JSON, string method, string inputParameters, LocalPluginContext localContext, int DummyEntityCount)
        {
            JSON = string.Empty;
            // With no calrera_name condition, JSON stays empty and the query results pass through
            // unchanged.
            if (!string.IsNullOrEmpty(method))
            {
                switch (method)
                {
                    case "ping":
                        JSON = Ping.doPing();
                        break;
                    case "echo":
                        JSON = Echo.EchoParms(inputParameters);
                        break;
                    case "checkdummy":
                        // Zero records creates one, one record reports that it exists, and more
                        // than one reports too many.
                        if (DummyEntityCount == 0)
                            JSON = Dummy.CreateDummy(localContext.OrganizationService);
                        else if (DummyEntityCount == 1)
                            JSON = Dummy.DummyMsg("There is a dummy record in the Dummy Entity."); 
                        else
                            JSON = Dummy.DummyMsg("There are to many dummy records in the Dummy Entity.  Please disable the plug-ins, open the entity and delete the offending records.  Only one record with the name 'dummy' is allowed for this solution to work.");

                        // checkdummy always ends by throwing its JSON as the exception message, so
                        // its result never reaches ReturnTheEntityCollection.
                        throw new ApplicationException(JSON);
                    default:
                        throw new ApplicationException("Dummy method '" + method + "' not found.");
                }
            }
        }

        //  this methods builds the return EntityCollection with the JSON results in it's output
        private void ReturnTheEntityCollection(string method, string JSON, EntityCollection DummyEntitesCollection, IPluginExecutionContext context)
        {
            // Counts string characters, not encoded bytes.
            if (JSON.Length > 1000000)
                throw new ApplicationException("Dummy return Object serializes to more than 1,000,000 bytes.");

            if (!string.IsNullOrEmpty(JSON))
            {
                // Overwrites the record's name with the method name, so the caller sees which
                // action ran.
                DummyEntitesCollection.Entities[0].Attributes["calrera_name"] = method;
                // Add works here because the replacement query selects only calrera_name, so
                // calrera_val1 is not yet in the record.
                DummyEntitesCollection.Entities[0].Attributes.Add(new
                KeyValuePair<string, object>("calrera_val1", JSON));

                // The same collection is assigned back, now holding the JSON.
                context.OutputParameters["BusinessEntityCollection"] = DummyEntitesCollection;

            }
        }
        #endregion

    }
}
