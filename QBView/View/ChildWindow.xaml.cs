/*
 * Code-behind for a child window that exposes the WPF Window through IChildWindow. The constructor
 * only loads the markup and does not assign a DataContext, which can be set through the
 * IWindow.DataContext member. Every other explicit IWindow member forwards straight to the Window
 * member of the same name.
 */
using System.Windows;
using Intuit.FenriVex.QBOWinClient.QBView.Interfaces;
using Intuit.FenriVex.QBOWinClient.ViewModel;
using Intuit.FenriVex.QBOWinClient.QBView;

namespace Intuit.FenriVex.QBOWinClient.QBView.View
{
    /// <summary>
    /// Interaction logic for ChildWindow.xaml
    /// </summary>
    public partial class ChildWindow : Window, IChildWindow
    {
        public ChildWindow(ChildWindowViewModel childviewmodel)
        {            
            InitializeComponent();
        }

        /// <summary>
        /// Explicit members are reachable only through an IWindow or IChildWindow reference; on a
        /// ChildWindow reference the public Window members are called directly.
        /// </summary>
        void IWindow.Show()
        {
            base.Show();
        }

        /// <summary>
        /// After Close the same instance cannot be shown again, as WPF throws on Show for a closed
        /// window.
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
        /// Unlike Close, Hide keeps the window alive so it can be shown again.
        /// </summary>
        void IWindow.Hide()
        {
            base.Hide();
        }

        /// <summary>
        /// A handler can set Cancel on its event arguments to keep the window open.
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
        /// Raised once the native window handle exists, before the window is first shown.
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
        /// Blocks until the window closes, then returns its DialogResult.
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

        bool IWindow.Activate()
        {
            return base.Activate();
        }

        /// <summary>
        /// Only takes effect if set before the window is first shown.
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
        /// Top and Left are in device-independent units, not physical pixels.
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
        /// WPF throws unless the left mouse button is held down when this runs.
        /// </summary>
        void IWindow.DragMove()
        {
            base.DragMove();
        }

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
    }
}
