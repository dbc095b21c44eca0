/*
 * Blocks deletes of calrera_dummy records. The constructor registers a handler for stage 10
 * (pre-validation) Delete on that entity. PluginBase.Execute then runs that handler, which throws,
 * so the platform cancels the delete.
 */
using System;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace CALRERA
{
    /// <summary>
    /// do not allow dummy deletes
    /// </summary>
    public class PreValidateDummyDelete : PluginBase
    {
        #region CONSTRUCTOR

        /// <summary>
        /// PluginBase.Execute picks this handler only when the stage is 10, the message is "Delete"
        /// and the primary entity is calrera_dummy.
        /// </summary>
        public PreValidateDummyDelete() : base(typeof(PreValidateDummyDelete))
        {
            // Setup desired event registrations.
            RegisteredEvents.Add( // All parameters are lower case.
                new Tuple<int, string, string, Action<LocalPluginContext>>
                (10, "Delete", "calrera_dummy", new Action<LocalPluginContext>(
                           this.ExecutePreValidateDummyDelete
                           )
                 )
            );
        }

        #endregion

        #region EVENT METHODS

        protected void ExecutePreValidateDummyDelete(LocalPluginContext localContext)
        {
            // The handler never reads localContext, so every matched delete fails.
            throw new ArgumentNullException("Deleting dummies is not allowed.");
        }

        #endregion
    }
}
