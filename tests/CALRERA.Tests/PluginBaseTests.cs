/*
 * Calls the plug-in classes directly with hand-built contexts, for cases the pipeline's Run never
 * produces. Examples are a missing or wrongly typed Query input, a null provider, and a caller
 * that differs from the user. Traces go to a StringWriter so that the exact lines can be compared.
 */
using System;
using System.IO;
using CrmHost;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Xunit;

namespace CALRERA.Tests
{
    // PluginBase's match on stage, message and entity, its trace, and the pre-validation step's
    // guard, called with the stand-in's service provider where the pipeline never builds the call.
    public class PluginBaseTests
    {
        private readonly OrganizationService service = Program.CreateServer();
        /// <summary>
        /// Collects the trace lines in memory instead of standard error. The trace test reads them
        /// back in the order they were written.
        /// </summary>
        private readonly StringWriter trace = new StringWriter();

        /// <summary>
        /// Each call wraps the test's context and server with a new tracing service over the same
        /// writer, so traces from several Execute calls add up in order.
        /// </summary>
        private ServiceProvider Provider(PluginExecutionContext context)
        {
            return new ServiceProvider(context, service, new TracingService(trace));
        }

        [Fact]
        public void ADeleteOfAnotherEntityIsNotRefused()
        {
            Guid id = service.Create(new Entity("account"));

            service.Delete("account", id);

            Assert.Empty(service.RetrieveMultiple(new QueryExpression("account")).Entities);
        }

        [Fact]
        public void ExecuteWithoutAServiceProviderFails()
        {
            Assert.Throws<ArgumentNullException>(() => new PreValidateDummyDelete().Execute(null));
        }

        [Fact]
        public void ARetrieveMultipleWithoutAQueryExpressionFailsBeforeSavingAnything()
        {
            // The context has no "Query" input at first, which should give ArgumentNullException.
            // A QueryByAttribute is added next, which should give ArgumentException.
            PluginExecutionContext context = new PluginExecutionContext("RetrieveMultiple", "calrera_dummy", Guid.NewGuid()) { Stage = 10 };

            Assert.Throws<ArgumentNullException>(() => new PreValidateDummyRetrieveMultiple().Execute(Provider(context)));

            context.InputParameters["Query"] = new QueryByAttribute("calrera_dummy");
            Assert.Throws<ArgumentException>(() => new PreValidateDummyRetrieveMultiple().Execute(Provider(context)));

            // Neither failure may leave anything in SharedVariables, the only state carried from
            // stage 10 to stage 40.
            Assert.Equal(0, context.SharedVariables.Count);
        }

        [Fact]
        public void AMatchingStepTracesItsFiringAndAnotherOnlyEntryAndExit()
        {
            // Called on behalf of another user, so the initiating user differs from UserId.
            PluginExecutionContext context = new PluginExecutionContext("RetrieveMultiple", "calrera_dummy", Guid.NewGuid())
                { Stage = 10, InitiatingUserId = Guid.NewGuid() };
            context.InputParameters["Query"] = new QueryExpression("calrera_dummy");
            // Every trace line is expected to end with this suffix. The initiating user was set
            // apart from UserId, so the suffix shows which of the two is written.
            string ids = ", Correlation Id: " + context.CorrelationId + ", Initiating User: " + context.InitiatingUserId;

            new PreValidateDummyRetrieveMultiple().Execute(Provider(context));
            // The delete step is given a RetrieveMultiple context. It is expected to trace only
            // entry and exit, with no firing line, since its message does not match.
            new PreValidateDummyDelete().Execute(Provider(context));

            // RemoveEmptyEntries drops the empty piece after the final line break, leaving exactly
            // five lines.
            Assert.Equal(new[]
            {
                "Entered CALRERA.PreValidateDummyRetrieveMultiple.Execute()" + ids,
                "CALRERA.PreValidateDummyRetrieveMultiple is firing for Entity: calrera_dummy, Message: RetrieveMultiple" + ids,
                "Exiting CALRERA.PreValidateDummyRetrieveMultiple.Execute()" + ids,
                "Entered CALRERA.PreValidateDummyDelete.Execute()" + ids,
                "Exiting CALRERA.PreValidateDummyDelete.Execute()" + ids,
            }, trace.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
