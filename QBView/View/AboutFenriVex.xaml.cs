/*
 * Code-behind for an about dialog whose view model becomes its DataContext, and which exposes the
 * WPF Window through IWindow so callers holding only the interface can show, close, move and watch
 * it. Each explicit IWindow member forwards directly to the matching Window member and keeps no
 * state of its own.
 */
using System.Windows;
using Intuit.FenriVex.QBOWinClient.QBView.Interfaces;
using Intuit.FenriVex.QBOWinClient.ViewModel;

namespace Intuit.FenriVex.QBOWinClient.QBView.View
{
	/// <summary>
	/// Interaction logic for AboutFenriVex.xaml
	/// </summary>
	public partial class AboutFenriVex : Window, IAboutDialog
	{
		public AboutFenriVex(DialogViewModel viewModel)
		{
			// The view model is assigned before the markup loads, so elements built by
			// InitializeComponent inherit it from the start.
			DataContext = viewModel;
			this.InitializeComponent();
		}

		void IWindow.Show()
		{
			base.Show();
		}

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

		/// <summary>
		/// Handlers go onto the Window's own event, so removing one through IWindow removes the
		/// same delegate that was added.
		/// </summary>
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
		/// Blocks until the window closes and returns its DialogResult.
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

		void IWindow.DragMove()
		{
			base.DragMove();
		}

		/// <summary>
		/// Reads and writes the same Visibility property that base would reach, since this class
		/// does not hide it.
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
	}
}
