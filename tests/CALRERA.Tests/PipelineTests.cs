using System;
using CrmHost;
using Microsoft.Xrm.Sdk;
using Xunit;

namespace CALRERA.Tests
{
    // Each action and each refusal, requested through the stand-in's organization service with the
    // four steps registered.
    public class PipelineTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test starts with an
        /// empty in-memory store and records never carry over between tests.
        /// </summary>
        private readonly OrganizationService service = Program.CreateServer();

        [Fact]
        public void PingAnswersInThePlaceholder()
        {
            Requests.CreateDummy(service);

            // The stored placeholder's name is "dummy", yet the query asks for "ping". One record
            // can come back only if the stage 10 step has changed the query before the core's
            // Equal filter runs, and the post step has written the answer into the returned copy.
            Entity record = Assert.Single(Requests.Retrieve(service, "calrera_name", "ping").Entities);

            Assert.Equal("ping", record["calrera_name"]);
            Assert.Contains("\"PingResult\":true", (string)record["calrera_val1"]);
        }

        [Fact]
        public void EchoReturnsTheValue()
        {
            Requests.CreateDummy(service);

            Entity record = Assert.Single(Requests.Retrieve(service, "calrera_name", "echo", "calrera_val1", "hello").Entities);

            Assert.Equal("echo", record["calrera_name"]);
            Assert.Contains("\"InputParameters\":\"hello\"", (string)record["calrera_val1"]);
        }

        [Fact]
        public void CheckDummyCreatesThePlaceholderThenReportsIt()
        {
            // No placeholder is seeded here. The first call is expected to create one and report
            // its id in the exception, and the second call is expected to find it.
            ApplicationException created = Assert.Throws<ApplicationException>(() => Requests.Retrieve(service, "calrera_name", "checkdummy"));
            Assert.Contains("\"Message\":\"Dummy record created. id: ", created.Message);

            ApplicationException reported = Assert.Throws<ApplicationException>(() => Requests.Retrieve(service, "calrera_name", "checkdummy"));
            Assert.Contains("\"Message\":\"There is a dummy record in the Dummy Entity.\"", reported.Message);
        }

        [Fact]
        public void DeleteIsRefusedAndTheRecordKept()
        {
            Guid id = Requests.CreateDummy(service);

            // The refusal is thrown from stage 10, so Run never reaches the core that removes the
            // record.
            ArgumentNullException refused = Assert.Throws<ArgumentNullException>(() => service.Delete("calrera_dummy", id));

            Assert.Contains("Deleting dummies is not allowed.", refused.Message);
            // Retrieve with no pairs lists every calrera_dummy record, which must still be only
            // the one created above.
            Assert.Equal(id, Assert.Single(Requests.Retrieve(service).Entities).Id);
        }

        [Fact]
        public void UpdateIsRefusedAndTheRecordKept()
        {
            Guid id = Requests.CreateDummy(service);
            Entity change = new Entity("calrera_dummy", id);
            change["calrera_name"] = "changed";

            ArgumentNullException refused = Assert.Throws<ArgumentNullException>(() => service.Update(change));

            // Assert.Contains matches the exact substring, so the expected text must be spelled as
            // the plug-in writes it.
            Assert.Contains("Updateing a dummy is not allowed.", refused.Message);
            // The name is still "dummy" because the exception at stage 10 stops the request before
            // the core copies the changed attribute.
            Assert.Equal("dummy", Assert.Single(Requests.Retrieve(service).Entities)["calrera_name"]);
        }
    }
}
