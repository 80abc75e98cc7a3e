/*
 * Abstraction over WPF Window members, so code can show, close, size, move and observe a window
 * without referencing Window itself. WindowActivator hands a view implementing it to the first
 * writable IWindow-typed property of its view model.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Intuit.FenriVex.QBOWinClient.QBView.Interfaces
{
    public interface IWindow
    {
        void Show();

        void Close();

        object Content { get; set; }

        string Title { get; set; }

        double Height { get; set; }

        double Width { get; set; }

        WindowStyle WindowStyle { get; set; }

        Visibility Visibility { get; set; }

        event EventHandler Closed;

        object DataContext { get; set; }

        void Hide();

        event CancelEventHandler Closing;

        event SizeChangedEventHandler SizeChanged;

        event EventHandler SourceInitialized;
        event KeyEventHandler KeyDown;

        bool Focus();

        bool? ShowDialog();

        WindowState WindowState { get; set; }

        bool Activate();

        WindowStartupLocation WindowStartupLocation { get; set; }

        [TypeConverter(typeof(LengthConverter))]
        double Top { get; set; }

        [TypeConverter(typeof(LengthConverter))]
        double Left { get; set; }

		event  MouseButtonEventHandler MouseDown;

		/// <summary>
		/// WPF's Window.DragMove works only while the left mouse button is pressed, typically from
		/// a MouseDown handler; otherwise it throws InvalidOperationException.
		/// </summary>
		void DragMove();

    }
}
