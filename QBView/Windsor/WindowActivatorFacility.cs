using System.Linq;
using System.Windows.Controls;

using Castle.Core;
using Castle.MicroKernel;
using Castle.MicroKernel.Facilities;

using Intuit.FenriVex.QBOWinClient.QBView.Interfaces;

namespace Intuit.FenriVex.QBOWinClient.QBView.Windsor
{
    /// <summary>
    /// Assigns <see cref="WindowActivator"/> as the <see cref="IComponentActivator"/> used to create instances of <see cref="IWindow"/> and <see cref="UserControl"/> components. The custom activator assigns a ViewModel to the View's DataContext property.
    /// </summary>
    public class WindowActivatorFacility : AbstractFacility
    {
        /// <summary>
        /// Subscribing in Init means only components registered after the facility is added get the
        /// custom activator.
        /// </summary>
        protected override void Init()
        {
            Kernel.ComponentModelCreated += this.OnComponentModelCreated;
        }

        /// <summary>
        /// Matches on the service type, so a window registered under a service other than IWindow
        /// or a UserControl type is not covered.
        /// </summary>
        private void OnComponentModelCreated(ComponentModel model)
        {
            bool showAware = model.Services.Any(s => typeof(IWindow).IsAssignableFrom(s));
            if (!showAware)
            {
                var isAssignable = model.Services.Any(s => typeof(UserControl).IsAssignableFrom(s));
                if (!isAssignable)
                {
                    return;
                }
            }

            // An activator already set at registration takes precedence.
            if (model.CustomComponentActivator == null)
            {
                model.CustomComponentActivator = typeof(WindowActivator);
            }
        }
    }

}
