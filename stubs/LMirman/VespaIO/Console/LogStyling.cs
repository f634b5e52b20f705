// Stand-in for the console's log styles (LMirman.VespaIO.Console).
namespace LMirman.VespaIO.Console
{
	public enum LogStyling
	{
		Plain,
		Error
	}
}
