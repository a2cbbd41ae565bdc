/*
 * Declares the handler signature for events that pass a sender and MessageEventArgs.
 */
namespace Se.AlteTec.Event
{
	public delegate void MessageEventHandler(object sender,MessageEventArgs e);
}
