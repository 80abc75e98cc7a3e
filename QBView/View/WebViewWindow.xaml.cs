/*
 * Code-behind for a WPF window that exposes itself through IWebViewWindow. Because it explicitly
 * implements IWindow members, IWebViewWindow must derive from IWindow. Explicit implementations
 * forward to the inherited Window members. IWindow members not listed here, such as Content,
 * Title, Height, Width, Focus and KeyDown, are satisfied by Window's own public members.
 */
using Intuit.FenriVex.QBOWinClient.QBView.Interfaces;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Intuit.FenriVex.QBOWinClient.QBView.View
{
    /// <summary>
    /// Interaction logic for webViewWindow.xaml
    /// </summary>
    public partial class WebViewWindow : Window, IWebViewWindow
    {
        
            /// <summary>
            /// InitializeComponent loads the XAML-defined content and must run before the window is
            /// used.
            /// </summary>
            public WebViewWindow()
            {
                InitializeComponent();
            }
            /// <summary>
            /// Inside an explicit implementation, this.Show() resolves to Window.Show, not back to
            /// IWindow.Show, so the call does not recurse.
            /// </summary>
            void IWindow.Show()
            {
                this.Show();
            }

            void IWindow.Close()
            {
                this.Close();
            }

            WindowStyle IWindow.WindowStyle { get { return this.WindowStyle; } set { this.WindowStyle = value; } }

            Visibility IWindow.Visibility { get { return this.Visibility; } set { this.Visibility = value; } }
            /// <summary>
            /// Event accessors forward subscriptions straight to the Window event, so handlers
            /// added through IWindow are raised by WPF itself.
            /// </summary>
            event EventHandler IWindow.Closed { add { this.Closed += value; } remove { this.Closed -= value; } }

            object IWindow.DataContext { get { return this.DataContext; } set { this.DataContext = value; } }
            void IWindow.Hide() { this.Hide(); }
            event System.ComponentModel.CancelEventHandler IWindow.Closing { add { this.Closing += value; } remove { this.Closing -= value; } }
            event SizeChangedEventHandler IWindow.SizeChanged { add { this.SizeChanged += value; } remove { this.SizeChanged -= value; } }
            event EventHandler IWindow.SourceInitialized { add { this.SourceInitialized += value; } remove { this.SourceInitialized -= value; } }

            bool? IWindow.ShowDialog() { return this.ShowDialog(); }

            WindowState IWindow.WindowState { get { return this.WindowState; } set { this.WindowState = value; } }
            bool IWindow.Activate() { return this.Activate(); }

            WindowStartupLocation IWindow.WindowStartupLocation { get { return this.WindowStartupLocation; } set { this.WindowStartupLocation = value; } }
            double IWindow.Top { get { return this.Top; } set { this.Top = value; } }
            double IWindow.Left { get { return this.Left; } set { this.Left = value; } }
            event MouseButtonEventHandler IWindow.MouseDown { add { this.MouseDown += value; } remove { this.MouseDown -= value; } }
            void IWindow.DragMove() { this.DragMove(); }
        
    }
}
