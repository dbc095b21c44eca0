/*
 * Blocks updates to calrera_dummy records. The constructor registers a stage 10 (pre-validation)
 * Update handler, and PluginBase.Execute runs it. The handler throws, so the platform cancels the
 * update before any change is saved.
 */
using System;
using Microsoft.Xrm.Sdk;

namespace CALRERA
{
    /// <summary>
    /// Prevent updating the calrera_dummy entity.
    /// </summary>
    public class PreValidateDummyUpdate : PluginBase
    {
        #region CONSTRUCTOR

        /// <summary>
        /// PluginBase.Execute matches this entry only for stage 10, message "Update" and primary
        /// entity calrera_dummy.
        /// </summary>
        public PreValidateDummyUpdate() : base(typeof(PreValidateDummyUpdate))
        {
            // Setup desired event registrations.
            RegisteredEvents.Add( // All parameters are lower case.
                new Tuple<int, string, string, Action<LocalPluginContext>>
                (10, "Update", "calrera_dummy", new Action<LocalPluginContext>(
                           this.ExecutePreValidateDummyUpdate
                           )
                 )
            );
        }

        #endregion

        #region EVENT METHODS

        protected void ExecutePreValidateDummyUpdate(LocalPluginContext localContext)
        {
            // The handler ignores localContext and throws for every matched update.
            throw new ArgumentNullException("Updateing a dummy is not allowed.");
        }
        #endregion
    }
}
