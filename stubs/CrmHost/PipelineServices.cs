// A stand-in for the CRM server: the services that the server hands to each plug-in's Execute.
using System;
using System.IO;
using Microsoft.Xrm.Sdk;

namespace CrmHost
{
    /// <summary>
    /// The execution context of one request; the same instance is passed to every step, so
    /// SharedVariables carry over from stage 10 to stage 40.
    /// </summary>
    public class PluginExecutionContext : IPluginExecutionContext
    {
        public PluginExecutionContext(string messageName, string primaryEntityName, Guid userId)
        {
            MessageName = messageName;
            PrimaryEntityName = primaryEntityName;
            UserId = userId;
            InitiatingUserId = userId;
            CorrelationId = Guid.NewGuid();
        }

        public int Stage { get; set; }
        public string MessageName { get; }
        public string PrimaryEntityName { get; }
        public Guid UserId { get; }
        public Guid InitiatingUserId { get; set; }
        public Guid CorrelationId { get; }
        public ParameterCollection InputParameters { get; } = new ParameterCollection();
        public ParameterCollection OutputParameters { get; } = new ParameterCollection();
        public ParameterCollection SharedVariables { get; } = new ParameterCollection();

        public IPluginExecutionContext ParentContext => throw new NotSupportedException();
        public int Mode => throw new NotSupportedException();
        public int IsolationMode => throw new NotSupportedException();
        public int Depth => throw new NotSupportedException();
        public Guid? RequestId => throw new NotSupportedException();
        public string SecondaryEntityName => throw new NotSupportedException();
        public Guid BusinessUnitId => throw new NotSupportedException();
        public Guid OrganizationId => throw new NotSupportedException();
        public string OrganizationName => throw new NotSupportedException();
        public Guid PrimaryEntityId => throw new NotSupportedException();
        public EntityImageCollection PreEntityImages => throw new NotSupportedException();
        public EntityImageCollection PostEntityImages => throw new NotSupportedException();
        public EntityReference OwningExtension => throw new NotSupportedException();
        public bool IsExecutingOffline => throw new NotSupportedException();
        public bool IsOfflinePlayback => throw new NotSupportedException();
        public bool IsInTransaction => throw new NotSupportedException();
        public Guid OperationId => throw new NotSupportedException();
        public DateTime OperationCreatedOn => throw new NotSupportedException();
    }

    /// <summary>
    /// Writes each trace line to the given writer (standard error when the host runs a request).
    /// </summary>
    public class TracingService : ITracingService
    {
        private readonly TextWriter writer;

        public TracingService(TextWriter writer)
        {
            this.writer = writer;
        }

        public void Trace(string format, params object[] args)
        {
            writer.WriteLine(format, args);
        }
    }

    /// <summary>
    /// Hands every plug-in the request's context, the tracing service and the organization
    /// service of this host, whatever user it is asked for.
    /// </summary>
    public class ServiceProvider : IServiceProvider, IOrganizationServiceFactory
    {
        private readonly IPluginExecutionContext context;
        private readonly IOrganizationService service;
        private readonly ITracingService tracing;

        public ServiceProvider(IPluginExecutionContext context, IOrganizationService service, ITracingService tracing)
        {
            this.context = context;
            this.service = service;
            this.tracing = tracing;
        }

        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(IPluginExecutionContext))
                return context;
            if (serviceType == typeof(ITracingService))
                return tracing;
            if (serviceType == typeof(IOrganizationServiceFactory))
                return this;
            return null;
        }

        public IOrganizationService CreateOrganizationService(Guid? userId)
        {
            return service;
        }
    }
}
