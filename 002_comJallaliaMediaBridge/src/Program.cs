namespace com.Jallalia.MediaBridge
{
	static class Program
	{
		static void Main() { }
	}
}
