/// <summary>
/// The scripted start-up run mode; nothing in this program turns it on, so the saved view is
/// restored and no run steps are taken.
/// </summary>
public static class RunApplication
{
	public static bool IsActive()
	{
		return false;
	}

	public static void Step()
	{
	}
}
