// Stand-in for the FOG more-games SDK, not the real one: it opens nothing and only says that the page was asked for.
namespace FOG {
	public static class API {
		public static void GoToMore() => System.Console.WriteLine("FOG: more-games page asked for");
	}
}
