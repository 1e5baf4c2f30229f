using System.Windows;
using System.Windows.Controls;

namespace AdvanceGuardPlugin.Views
{
	/// <summary>
	/// Interaction logic for EventsView.xaml
	/// </summary>
	internal partial class EventsView : UserControl
	{
		public EventsView()
		{
			InitializeComponent();
			this.SizeChanged += EventsViewSizeChanged;
		}

		/// <summary>
		/// Runs on every resize; a 500-wide view yields 480. The value stays 0 until the first
		/// SizeChanged and goes negative below 20 wide.
		/// </summary>
		private void EventsViewSizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Note the 20 is to make sure the text wraps correctly
			ActualWidthMinus = this.ActualWidth - 20;
		}

		public double ActualWidthMinus
		{
			get { return (double)GetValue(ActualWidthMinusProperty); }
			set { SetValue(ActualWidthMinusProperty, value); }
		}

		// Using a DependencyProperty as the backing store for ActualWidthMinus.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty ActualWidthMinusProperty =
			DependencyProperty.Register("ActualWidthMinus", typeof(double), typeof(EventsView), new PropertyMetadata(0d));
	}
}
