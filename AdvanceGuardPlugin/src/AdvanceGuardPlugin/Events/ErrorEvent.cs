using Prism.Events;

namespace AdvanceGuardPlugin.Events
{
	/// <summary>
	/// An error message to show, or null when there is none.
	/// </summary>
	internal class ErrorEvent : PubSubEvent<string>
	{
	}
}
