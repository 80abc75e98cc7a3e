/*
 * Castle Windsor component activator that first constructs a component the usual way and then
 * links view and view model. If the new component is a FrameworkElement and one of its constructor
 * arguments implements IViewModel, that argument becomes the element's DataContext. If the element
 * also implements IWindow, it is written into the view model's first writable IWindow-typed
 * property. WindowActivatorFacility attaches this activator to component models whose services are
 * IWindow or UserControl types and that have no custom activator yet.
 */
using System.Linq;

namespace Intuit.FenriVex.QBOWinClient.QBView.Windsor
{
    using System;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;

    using Castle.Core;
    using Castle.MicroKernel;
    using Castle.MicroKernel.ComponentActivator;
    using Castle.MicroKernel.Context;

    using Intuit.FenriVex.QBOWinClient.QBView.Interfaces;
    using Intuit.FenriVex.QBOWinClient.ViewModel.Interfaces;

    public class WindowActivator : DefaultComponentActivator
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public WindowActivator(
            ComponentModel model, IKernelInternal kernel, ComponentInstanceDelegate onCreation, ComponentInstanceDelegate onDestruction)
            : base(model, kernel, onCreation, onDestruction)
        {
        }

        /// <summary>
        /// Creates a new instance of the component.
        /// </summary>
        /// <remarks>
        /// Assigns the View.DataContext when a view model is among the arguments.
        /// </remarks>
        protected override object CreateInstance(CreationContext context, ConstructorCandidate constructor, object[] arguments)
        {
            // The base activator invokes the chosen constructor with the resolved arguments; the
            // view model wiring runs only on the finished instance.
            object component = base.CreateInstance(context, constructor, arguments);

            this.AssignViewModel(component, arguments);
            return component;
        }

        /// <summary>
        /// Assign the DataContext of <paramref name="component"/> to the first view model among <paramref name="arguments"/>.
        /// </summary>
        private void AssignViewModel(object component, object[] arguments)
        {
            FrameworkElement frameworkElement = component as FrameworkElement;

            if (frameworkElement == null || arguments == null)
            {
                return;
            }

            // Only the first IViewModel argument is used; with none, DataContext is left
            // untouched.
            object viewModel = arguments.Where(a => a is IViewModel).FirstOrDefault();

            if (viewModel != null)
            {
                frameworkElement.DataContext = viewModel;
                // Runs after DataContext is set, so the view model receives a view already bound
                // to it.
                this.AssignParentView(frameworkElement, viewModel);
            }
        }

        private void AssignParentView(FrameworkElement frameworkElement, object dataContext)
        {
            var view = frameworkElement as IWindow;

            if (view == null)
            {
                return;
            }

            // Matches public instance properties with setters whose type is IWindow or derives
            // from it, e.g. IWebViewWindow. GetProperties returns no guaranteed order, so when
            // there are several candidates the one picked is not fixed.
            PropertyInfo propertyInfo =
                dataContext.GetType()
                    .GetProperties(BindingFlags.Instance | BindingFlags.Public)
                    .Where(p => p.CanWrite && typeof(IWindow).IsAssignableFrom(p.PropertyType))
                    .FirstOrDefault();

            if (propertyInfo != null)
            {
                propertyInfo.SetValue(dataContext, frameworkElement, null);
            }
        }
    }
}
