using System;
using System.Collections.ObjectModel;
using System.Globalization;
using Microsoft.Xrm.Sdk;
using System.ServiceModel;
using System.Linq;

namespace CALRERA
{
    /// <summary>
    /// The base class for C# class plugins.
    /// </summary>
    public class PluginBase : IPlugin
    {
        #region NESTED TYPES

        /// <summary>
        /// Holds the services for a single Execute call and is built fresh on every call, so
        /// nothing stored here carries over to the next request.
        /// </summary>
        protected class LocalPluginContext
        {
            #region MEMBERS

            internal IServiceProvider ServiceProvider { get; private set; }
            internal IOrganizationService OrganizationService { get; private set; }
            internal IPluginExecutionContext PluginExecutionContext { get; private set; }
            internal ITracingService TracingService { get; private set; }

            #endregion

            #region CONSTRUCTOR

            // Hide the default constructor to make creating LocalPluginContext without a valid
            // IServiceProvider reference impossible.
            private LocalPluginContext() { }

            // Initializes a new instance of the LocalPluginContext class.
            internal LocalPluginContext(IServiceProvider serviceProvider)
            {
                // Validate the service provider.
                if (serviceProvider == null)
                {
                    // Fails before any GetService call, so a missing provider never surfaces later
                    // as a null reference.
                    throw new ArgumentNullException("serviceProvider");
                }

                // Obtain execution context service from the service provider.
                this.PluginExecutionContext = (IPluginExecutionContext)
                serviceProvider.GetService(typeof(IPluginExecutionContext));
                // The tracing service may be null; Trace checks for that before every write, so
                // callers need not.
                this.TracingService = (ITracingService)
                serviceProvider.GetService(typeof(ITracingService));

                // Obtain the organization service reference which you will need for accessing web service.
                IOrganizationServiceFactory factory = (IOrganizationServiceFactory)serviceProvider.
                      GetService(typeof(IOrganizationServiceFactory));
                // Service calls made through this run as the context's UserId, so the placeholder
                // created by checkdummy is subject to that user's permissions.
                this.OrganizationService = factory.CreateOrganizationService(this.
                      PluginExecutionContext.UserId);
            }

            #endregion

            #region METHODS

            /// <summary>
            /// Writes a trace message to the trace log.
            /// </summary>
            /// <param name="message">Message name to trace.</param>
            internal void Trace(string message)
            {
                // If nothing is being passed, or if there is no tracing service, return.
                if (String.IsNullOrWhiteSpace(message) || this.TracingService == null)
                {
                    // Blank messages are dropped without output.
                    return;
                }

                if (this.PluginExecutionContext == null)
                {
                    this.TracingService.Trace(message);
                }
                else
                {
                    // Correlation id and initiating user are appended so lines from one request
                    // can be matched across the pipeline steps.
                    this.TracingService.Trace(
                        "{0}, Correlation Id: {1}, Initiating User: {2}",
                        message,
                        this.PluginExecutionContext.CorrelationId,
                        this.PluginExecutionContext.InitiatingUserId);
                }
            }

            #endregion
        }

        #endregion
        #region PROPS / MEMBERS

        /// <summary>
        /// Each entry is stage, message name, primary entity name and handler. The list is created
        /// on first access, so subclass constructors can add entries straight away.
        /// </summary>
        private Collection<Tuple < int, string, string, Action<LocalPluginContext>>> registeredEvents;
        protected Collection<Tuple<int, string, string, Action<LocalPluginContext>>> RegisteredEvents
        {
            get
            {
                if (this.registeredEvents == null)
                {
                    this.registeredEvents = new Collection<Tuple<int, string, string,
                            Action<LocalPluginContext>>>();
                }
                return this.registeredEvents;
            }
        }

        // Gets or sets the name of the child class.
        protected string ChildClassName { get; private set; }

        #endregion

        #region CONSTRUCTORS

        // Initializes a new instance of the <see cref="PluginBase" /> class.
        // Only caller is the constructor of the child class.
        //
        // childClassName The <see cref=" Type" /> of the derived class.
        // Ex: MyPlugin.MyAccountUpdate
        internal PluginBase(Type childClassName)
        {
            // Full type name, e.g. "CALRERA.PostDummyRetrieveMultiple".
            this.ChildClassName = childClassName.ToString();
        }

        #endregion

        #region METHODS

        public void Execute(IServiceProvider serviceProvider)
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException("serviceProvider");
            }

            // Construct the local plug-in context.
            LocalPluginContext localcontext = new LocalPluginContext(serviceProvider);

            localcontext.Trace(string.Format(CultureInfo.InvariantCulture, "Entered {0}.Execute()", this.ChildClassName));

            // Only the first matching registration runs. Stage and message must match exactly and
            // case-sensitively, e.g. 40 and "RetrieveMultiple"; a blank entity name matches any
            // entity.
            try
            {
                // Try to fetch the first registered event that matches the criteria provided by the
                // CRM runtime.
                Action<LocalPluginContext> pluginEvent =
                       this.RegisteredEvents.Where(a => a.Item1 == localcontext.PluginExecutionContext.Stage &&
                       a.Item2 == localcontext.PluginExecutionContext.MessageName &&
                       (string.IsNullOrWhiteSpace(a.Item3) || a.Item3 == localcontext.PluginExecutionContext.PrimaryEntityName
                       )
                       )
                       .Select(a => a.Item4).FirstOrDefault();

                // With no match the step returns without doing anything, apart from the entry and
                // exit traces.
                if (pluginEvent != null)
                {
                    // Invoke the plugin events.
                    localcontext.Trace(string.Format(CultureInfo.InvariantCulture, "{0} is firing for Entity: {1}, Message: {2}",
                        this.ChildClassName,
                        localcontext.PluginExecutionContext.PrimaryEntityName,
                        localcontext.PluginExecutionContext.MessageName)
                        );
                    pluginEvent(localcontext);
                }
            }
            catch (FaultException<OrganizationServiceFault> e)
            {
                // Only organization service faults are traced here; other exceptions pass through
                // with just the exit trace.
                localcontext.Trace(string.Format(CultureInfo.InvariantCulture, "Exception: {0}", e.ToString()));
                // A bare throw keeps the original stack trace.
                throw;
            }
            finally
            {
                // Runs on both success and failure.
                localcontext.Trace(string.Format(CultureInfo.InvariantCulture, "Exiting {0}.Execute()", this.ChildClassName));
            }
        }

        #endregion
    }
}
