namespace Agilent.Cdf.Api.UI.UIAdapters
{
	/// <summary>
	/// The transaction of a <see cref="CommandUIAction"/>.
	/// </summary>
	internal class CommandUITransaction : UITransaction
	{
		internal CommandUITransaction(CommandUIAction action, SessionId sessionId)
			: base(action, sessionId)
		{
		}
	}
}
