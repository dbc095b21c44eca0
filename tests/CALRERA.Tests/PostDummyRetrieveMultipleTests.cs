/*
 * Pins down how the post step picks an action from the query's conditions and what it answers. The
 * rules covered are case folding, preference for a single nested filter, the absent, unknown or
 * duplicated placeholder, and the size limit on the answer. Each test seeds the store through
 * Requests and runs a RetrieveMultiple through the full pipeline. It then checks the returned
 * record or the exact exception text.
 */
using System;
using CrmHost;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Xunit;

namespace CALRERA.Tests
{
    // The rules by which the post step chooses and answers an action.
    public class PostDummyRetrieveMultipleTests
    {
        private readonly OrganizationService service = Program.CreateServer();

        [Fact]
        public void TheActionNameIsMatchedLowerCased()
        {
            Requests.CreateDummy(service);

            // The action is given as "Ping". The record is expected to carry "ping", so the name
            // is lower-cased before it is matched and written back.
            Entity record = Assert.Single(Requests.Retrieve(service, "calrera_name", "Ping").Entities);

            Assert.Equal("ping", record["calrera_name"]);
            Assert.Contains("\"PingResult\":true", (string)record["calrera_val1"]);
        }

        [Fact]
        public void WithOneNestedFilterOnlyItsConditionsAreRead()
        {
            Requests.CreateDummy(service);
            QueryExpression query = new QueryExpression("calrera_dummy") { ColumnSet = new ColumnSet(true) };
            query.Criteria.AddCondition("calrera_name", ConditionOperator.Equal, "ping");
            // The top level asks for "ping", while the nested And filter asks for "Echo" with
            // value "nested". An echo answer shows that only the nested filter's conditions were
            // used.
            FilterExpression filter = query.Criteria.AddFilter(LogicalOperator.And);
            filter.AddCondition("calrera_name", ConditionOperator.Equal, "Echo");
            filter.AddCondition("calrera_val1", ConditionOperator.Equal, "nested");

            Entity record = Assert.Single(service.RetrieveMultiple(query).Entities);

            Assert.Equal("echo", record["calrera_name"]);
            Assert.Contains("\"InputParameters\":\"nested\"", (string)record["calrera_val1"]);
        }

        [Fact]
        public void WithoutAnActionThePlaceholderComesBackUnchanged()
        {
            Requests.CreateDummy(service);

            // The placeholder has no calrera_val1, so the core's Equal filter would exclude it.
            // Getting it back unchanged shows that the query was altered at stage 10, even with no
            // action named.
            Entity record = Assert.Single(Requests.Retrieve(service, "calrera_val1", "ignored").Entities);

            Assert.Equal("dummy", record["calrera_name"]);
            Assert.False(record.Contains("calrera_val1"));
        }

        [Fact]
        public void AnUnknownActionFails()
        {
            Requests.CreateDummy(service);

            ApplicationException e = Assert.Throws<ApplicationException>(() => Requests.Retrieve(service, "calrera_name", "nosuch"));

            // Assert.Equal fixes the whole message, with the action name quoted as given.
            Assert.Equal("Dummy method 'nosuch' not found.", e.Message);
        }

        [Fact]
        public void WithoutThePlaceholderAnActionFails()
        {
            // No placeholder exists. StartsWith allows further text after the fixed sentence.
            ApplicationException e = Assert.Throws<ApplicationException>(() => Requests.Retrieve(service, "calrera_name", "ping"));

            Assert.StartsWith("There is no dummy record in the Dummy Entity.", e.Message);
        }

        [Fact]
        public void WithTwoPlaceholdersAnActionFailsAndCheckDummyReportsIt()
        {
            Requests.CreateDummy(service);
            Requests.CreateDummy(service);

            // With two placeholders, an ordinary action fails outright. checkdummy instead reports
            // the problem inside its JSON Message field.
            ApplicationException ping = Assert.Throws<ApplicationException>(() => Requests.Retrieve(service, "calrera_name", "ping"));
            ApplicationException check = Assert.Throws<ApplicationException>(() => Requests.Retrieve(service, "calrera_name", "checkdummy"));

            Assert.StartsWith("There are to many dummy records in the Dummy Entity.", ping.Message);
            Assert.Contains("\"Message\":\"There are to many dummy records in the Dummy Entity.", check.Message);
        }

        [Fact]
        public void AnAnswerOverAMillionCharactersFails()
        {
            Requests.CreateDummy(service);

            ApplicationException e = Assert.Throws<ApplicationException>(() =>
                Requests.Retrieve(service, "calrera_name", "echo", "calrera_val1", new string('x', 1000000)));

            Assert.Equal("Dummy return Object serializes to more than 1,000,000 bytes.", e.Message);
        }
    }
}
