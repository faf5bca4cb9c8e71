using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;

namespace SELBENOR.ApplicationServer.ExeHost {
    /// <summary>
    /// Defines a behavior extension that allows user to access web services from different scripting variants (e.g. AJAX
    /// enabled web sites)
    /// </summary>
    public class CorsSupportBehaviorElement : BehaviorExtensionElement {
        /// <summary>
        /// Gets the type of behavior.
        /// </summary>
        public override System.Type BehaviorType {
            // Configuration uses this type to match the element to its behavior, so it must stay
            // the same type that CreateBehavior returns.
            get { return typeof(CorsSupportBehavior); }
        }

        /// <summary>
        /// Creates a behavior extension based on the current configuration settings.
        /// </summary>
        /// <returns>
        /// The behavior extension.
        /// </returns>
        protected override object CreateBehavior() {
            // A new instance is returned on each call, and no settings are read from
            // configuration.
            return new CorsSupportBehavior();
        }
    }
}
