using AdvanceGuardPlugin.Events;

namespace AdvanceGuardPlugin.ViewModels
{
	/// <summary>
	/// The plug-in's frame around the header and body regions: shows the error message published by the views.
	/// </summary>
	internal class PrimaryViewModel : BaseViewModel
	{
		#region Properties

		/// <summary>
		/// The error to show, null when there is none.
		/// </summary>
		public string ErrorMessage
		{
			get => _errorMessage;
			set => SetProperty(ref _errorMessage, value);
		}

		#endregion Properties

		#region Constructor

		public PrimaryViewModel()
		{
			// The latest message replaces the previous one; null clears the banner.
			Aggregator.GetEvent<ErrorEvent>().Subscribe(message => ErrorMessage = message);
		}

		#endregion Constructor

		#region Fields

		private string _errorMessage;

		#endregion Fields
	}
}
