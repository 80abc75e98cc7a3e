/*
 * Code-behind for the login window: the constructor loads the markup and sends one analytics event
 * each time a login window is built, and a left-button-down handler drags the window with the
 * mouse. The window exposes itself through ILoginWindow; each explicit IWindow member forwards
 * straight to the matching Window member.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Intuit.FenriVex.QBOWinClient.Features.Analytics;
using Intuit.FenriVex.QBOWinClient.QBView.Interfaces;
using Intuit.FenriVex.QBOWinClient.ViewModel;
using System.Windows.Controls;

namespace Intuit.FenriVex.QBOWinClient.QBView.View
{
    /// <summary>
    /// Interaction logic for LoginScreen.xaml
    /// </summary>
    public partial class LoginScreen : Window, ILoginWindow
    {
        public LoginScreen(LoginViewModel viewModel)
        {
            // Markup loads before tracking, so a failure in InitializeComponent throws before any
            // event is sent.
            InitializeComponent();

            // Track login window opened
            QBAnalyticsWebTracker.Instance.TrackEvent(QBDAnalyticsEvent.CATEGORY_LOGIN, QBDAnalyticsEvent.ACTION_LOGIN_SHOWN);
        }

        /// <summary>
        /// DragMove blocks while the button stays down and moves the window with the mouse; it
        /// throws if the left button is not pressed, which a left-button-down handler avoids.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        void IWindow.Show()
        {
            base.Show();
        }

        /// <summary>
        /// A closed window cannot be shown again; Hide keeps it reusable.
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

        void IWindow.Hide()
        {
            base.Hide();
        }

        /// <summary>
        /// Handlers may set Cancel to keep the window open.
        /// </summary>
        event CancelEventHandler IWindow.Closing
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
        /// Raised after the native handle is created and before the window first appears.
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
        /// Modal: returns only after the window closes, giving its DialogResult.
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
        /// Has effect only when set before the window is first shown.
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
        /// Same DragMove as the drag handler; throws unless the left button is pressed.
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
                return base.Visibility;
            }
            set
            {
                base.Visibility = value;
            }
        }    
    }   
}
