/*
 * Drive the modelling and metrics clients that a ContextManager hands out through open, save,
 * close, element, property, drill-down and recalculation calls, and check both the returned values
 * and the text of each expected failure. Every test builds its context with NewContext from
 * ExpressionEngineTests, which takes setting names and values in alternating order, and disposes
 * it at the end. Most failure checks match only a prefix or fragment of the message, so wording
 * after that fragment can change without breaking them.
 */
using System;
using System.Collections.Generic;
using SELVANO.SELVANOSuite.AcceleratorTools;
using Xunit;
using static AcceleratorTools.Tests.ExpressionEngineTests;

namespace AcceleratorTools.Tests
{
    /// <summary>
    /// The modelling and metrics clients against the in-process stand-ins of stubs/Interop. Each test
    /// works on elements that it creates itself, so the order of the tests does not matter.
    /// </summary>
    public class ClientTests
    {
        /// <summary>
        /// Only servername, username and password are given, so the sign-in mode is the context's
        /// default, which ContextManagerTests shows to be password.
        /// </summary>
        private static ContextManager Connected()
        {
            return NewContext("servername", "localhost", "username", "modeller", "password", "secret");
        }

        [Fact]
        public void ModellingModelsOpenSaveAndClose()
        {
            using (ContextManager context = Connected())
            {
                IModellingClient client = context.getModellingClient();
                // Supply Chain is expected to exist already, under id 2.
                int modelId = client.getModelIdByName("Supply Chain");
                Assert.Equal(2, modelId);

                client.openModel(modelId);
                // The open model is addressed here as 0 and later by its id 2, and the test
                // expects both to reach the same model: the saved property is read back through
                // each.
                int saved = client.createElement(0, "Process", "Saved", "");
                client.setProperty(0, saved, "Owner", "Logistics");
                client.saveModel();
                // The model was saved just before, so closing without saving must keep the element
                // and its Owner, which the reopen then reads as Logistics.
                client.closeModelWithoutSaving();
                client.openModel(modelId);
                Assert.Equal("Logistics", client.getProperty(0, saved, "Owner"));

                // This element is never saved, so after closing without saving and reopening,
                // reading it fails with the client's error-code message.
                int dropped = client.createElement(modelId, "Process", "Dropped", "");
                client.closeModelWithoutSaving();
                client.openModel(modelId);
                Assert.StartsWith("SELVANO Modelling Client returned an error code", Assert.Throws<Exception>(() => client.getProperty(modelId, dropped, "Owner")).Message);
                // The saved property is read again after Dispose, so the test expects the client
                // to stay usable while its context is alive.
                client.Dispose();
                Assert.Equal("Logistics", client.getProperty(modelId, saved, "Owner"));
            }
        }

        [Fact]
        public void ModellingElementsInstancesAndProperties()
        {
            using (ContextManager context = Connected())
            {
                IModellingClient client = context.getModellingClient();
                // Model 1 is never opened in this test, yet elements are created, changed and read
                // in it by id.
                int element = client.createElement(1, "Activity", "Pack goods", "");
                string first = client.createInstance(1, element, "");
                string second = client.createInstance(1, element, "");
                Assert.NotEqual(first, second);
                var table = new int[,] { { 1, 2, 3 } };
                client.setProperty(1, element, "Matrix", table);
                // Assert.Same needs the very array that was stored, not an equal copy, so property
                // values are expected to be kept by reference.
                Assert.Same(table, client.getProperty(1, element, "Matrix"));
                // Element 10 and its Owner are not created by this test; they must already exist
                // in model 1.
                Assert.Equal("Sales", client.getProperty(1, 10, "Owner"));
                // deleteElement returns the id it deleted, and any later write to that element
                // fails.
                Assert.Equal(element, client.deleteElement(1, element, ""));
                Assert.Contains("Error occurred when setting property", Assert.Throws<Exception>(() => client.setProperty(1, element, "Owner", "x")).Message);
                // Reading a property that was never set is an error rather than a null result.
                Assert.Contains("Error occurred when getting property", Assert.Throws<Exception>(() => client.getProperty(1, 11, "NeverSet")).Message);
                Assert.Contains("Error occurred when opening server model", Assert.Throws<Exception>(() => client.openModel(404)).Message);
                Assert.Equal("model with name \"Nothing \" was not found", Assert.Throws<Exception>(() => client.getModelIdByName("Nothing")).Message);
            }
        }

        [Fact]
        public void MetricsModels()
        {
            using (ContextManager context = Connected())
            {
                IMetricsClient client = context.getMetricsClient();
                int modelId = client.getModelIdByName("Operations Scorecard");
                Assert.Equal(2, modelId);
                // The model argument need not match the open model: with model 2 open, a refresh
                // for model 1 and element 101 still passes.
                client.openModel(1);
                client.refreshDrillDown(0, 100);
                client.refreshDrillDown(1, 100);
                client.openModel(2);
                client.refreshDrillDown(1, 101);

                client.openModel(modelId);
                client.refreshDrillDown(modelId, 200);
                client.applyInheritanceProperties(modelId, 200, "all", 1);
                client.recalculate(modelId, 1, new DateTime(2026, 12, 31));
                client.recalculate(1, 2, new DateTime(2027, 1, 31));

                // Element 200 was refreshed above only with model 2; paired with model 1 it fails
                // with the client's error-code message.
                Assert.StartsWith("SELVANO Metrics Client returned an error code", Assert.Throws<Exception>(() => client.refreshDrillDown(1, 200)).Message);
                // The same call that passes with a DateTime fails when the date is given as a
                // string.
                Assert.Contains("Error occurred when Recalculate", Assert.Throws<Exception>(() => client.recalculate(1, 1, "2026-12-31")).Message);
                Assert.Contains("Error occurred when opening model by id", Assert.Throws<Exception>(() => client.openModel(404)).Message);
                Assert.Equal("model with name \"Nothing\" was not found", Assert.Throws<Exception>(() => client.getModelIdByName("Nothing")).Message);
            }
        }

        [Fact]
        public void ClientsNeedAServerName()
        {
            // No servername is set, yet building the context succeeds; the failure comes only once
            // the metrics client is fetched or its model opened.
            using (ContextManager context = NewContext("username", "modeller"))
            {
                Assert.Equal("Setting \"servername\" is not found. This is probably an error in the application configuration.",
                    Assert.Throws<Exception>(() => context.getMetricsClient().openModel(1)).Message);
            }
            // 70000 is above 65535, the largest TCP port, so the connection cannot be made and the
            // modelling client reports a connection error.
            using (ContextManager context = NewContext("servername", "localhost", "username", "modeller", "modellingserverport", "70000"))
            {
                Assert.Contains("Error occurred when connecting to server", Assert.Throws<Exception>(() => context.getModellingClient().openModel(1)).Message);
            }
        }
    }
}
