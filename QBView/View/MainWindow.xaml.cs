/*
 * Code-behind for the main window: the constructor loads the markup and then copies every hotkey
 * binding from the shared command registry into the window's input bindings, and the Loaded
 * handler runs the view model's MainWindowLoaded command. That handler reads the view model from
 * DataContext, so a DataContext of any other type makes its cast throw. The window is exposed
 * through IMainWindow, with each explicit IWindow member forwarding to the matching Window member.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Intuit.FenriVex.QBOWinClient.QBView.Interfaces;
using Intuit.FenriVex.QBOWinClient.ViewModel;
using Intuit.FenriVex.QBOWinClient.Features.QBCommands;

namespace Intuit.FenriVex.QBOWinClient.QBView.View
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IMainWindow
    {
        public MainWindow(MainWindowViewModel viewModel)
        {
            // Bindings are added after InitializeComponent, so they follow any bindings declared
            // in the markup.
            this.InitializeComponent();

            // register hotkeys
            QBCommandInitForHotKeys();
        }


        /// <summary>
        /// Runs once per window; a second call would add each binding again. Each binding fires
        /// within this window whichever element inside it has focus, and an empty collection leaves
        /// the window without shortcuts.
        /// </summary>
        private void QBCommandInitForHotKeys()
        {
            foreach (KeyBinding hotKey in QBCommandCentral.Instance.IBCollectionHotKeys)
            {
                this.InputBindings.Add(hotKey);
            }
        }

        /// <summary>
        /// Tells the view model that the shell is shown, so the window manager attaches the menu
        /// and the toolbar. DataContext is the view model WindowActivator assigned.
        /// </summary>
        private void QBMainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ((MainWindowViewModel)this.DataContext).MainWindowLoaded.Execute(null);
        }

        #region IWindow member

        void IWindow.Show()
        {
            base.Show();
        }

        /// <summary>
        /// Once closed, this instance cannot be shown again.
        /// </summary>
        void IWindow.Close()
        {
            base.Close();
        }

        WindowStyle IWindow.WindowStyle
        {
            get
            {
                return base.WindowStyle;
            }
            set
            {
                base.WindowStyle = value;
            }
        }

        event System.EventHandler IWindow.Closed
        {
            add
            {
                base.Closed += value;
            }
            remove
            {
                base.Closed -= value;
            }
        }

        object IWindow.DataContext
        {
            get
            {
                return base.DataContext;
            }
            set
            {
                base.DataContext = value;
            }
        }

        /// <summary>
        /// Keeps the window and its state so it can be shown again.
        /// </summary>
        void IWindow.Hide()
        {
            base.Hide();
        }

        /// <summary>
        /// Setting Cancel in a handler keeps the window open.
        /// </summary>
        event System.ComponentModel.CancelEventHandler IWindow.Closing
        {
            add
            {
                base.Closing += value;
            }
            remove
            {
                base.Closing -= value;
            }
        }

        event SizeChangedEventHandler IWindow.SizeChanged
        {
            add
            {
                base.SizeChanged += value;
            }
            remove
            {
                base.SizeChanged -= value;
            }
        }

        /// <summary>
        /// Fires once the native handle exists, which is when interop code can first use it.
        /// </summary>
        event System.EventHandler IWindow.SourceInitialized
        {
            add
            {
                base.SourceInitialized += value;
            }
            remove
            {
                base.SourceInitialized -= value;
            }
        }

        /// <summary>
        /// Returns only after the window closes, with its DialogResult.
        /// </summary>
        bool? IWindow.ShowDialog()
        {
            return base.ShowDialog();
        }

        WindowState IWindow.WindowState
        {
            get
            {
                return base.WindowState;
            }
            set
            {
                base.WindowState = value;
            }
        }

        /// <summary>
        /// Returns whether the window was activated.
        /// </summary>
        bool IWindow.Activate()
        {
            return base.Activate();
        }

        /// <summary>
        /// Read when the window is first shown; later changes have no effect.
        /// </summary>
        WindowStartupLocation IWindow.WindowStartupLocation
        {
            get
            {
                return base.WindowStartupLocation;
            }
            set
            {
                base.WindowStartupLocation = value;
            }
        }

        /// <summary>
        /// Measured in device-independent units.
        /// </summary>
        double IWindow.Top
        {
            get
            {
                return base.Top;
            }
            set
            {
                base.Top = value;
            }
        }

        double IWindow.Left
        {
            get
            {
                return base.Left;
            }
            set
            {
                base.Left = value;
            }
        }

      
        event System.Windows.Input.MouseButtonEventHandler IWindow.MouseDown
        {
            add
            {
                base.MouseDown += value;
            }
            remove
            {
                base.MouseDown -= value;
            }
        }

        /// <summary>
        /// Throws unless the left mouse button is down.
        /// </summary>
        void IWindow.DragMove()
        {
            base.DragMove();
        }

        /// <summary>
        /// Setting Visible shows the window and Hidden or Collapsed hides it, as Show and Hide do.
        /// </summary>
        System.Windows.Visibility IWindow.Visibility
        {
            get
            {
                return this.Visibility;
            }
            set
            {
                this.Visibility = value;
            }
        }

        #endregion
    }
}
