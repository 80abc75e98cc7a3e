using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Intuit.FenriVex.QBOWinClient.QBView
{
	/// <summary>
	/// Read-only rich-text box with a bindable Document, which the base class does not expose as a
	/// dependency property.
	/// </summary>
	public class RichTextBoxEx : RichTextBox
	{
		public RichTextBoxEx() : base()
		{
			IsReadOnly = true;
			Background = Brushes.WhiteSmoke;
			ScrollViewer.SetVerticalScrollBarVisibility(this, ScrollBarVisibility.Auto);
		}

		/// <summary>
		/// Hides the base Document so bindings target DocumentProperty instead of the plain CLR
		/// property.
		/// </summary>
		public new FlowDocument Document
		{
			get
			{
				return (FlowDocument)GetValue(DocumentProperty);
			}
			set
			{
				SetValue(DocumentProperty, value);
			}
		}

		// Using a DependencyProperty as the backing store for Document.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty DocumentProperty =
			DependencyProperty.Register("Document", typeof(FlowDocument), typeof(RichTextBoxEx), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnDocumentChanged)));

		/// <summary>
		/// Copies the new value into the base RichTextBox.Document; the cast to RichTextBox makes
		/// this hit the base property, not the hiding one, so it does not recurse. The base takes
		/// no null, so a cleared value shows an empty document.
		/// </summary>
		public static void OnDocumentChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			var rtbe = (RichTextBox)obj;
			rtbe.Document = (FlowDocument)args.NewValue ?? new FlowDocument();
		}
	}
}
