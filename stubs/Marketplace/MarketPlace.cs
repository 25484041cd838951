// Stand-in for the app-store edition's licence query: this build was not bought in the store, so
// it answers false and the program's own licence and trial check runs. Only a test sets it.
namespace GAlarm.Marketplace
{
	public static class MarketPlace
	{
		public static bool Marketplace = false;
	}
}
