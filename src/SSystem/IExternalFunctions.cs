namespace SSystem
{
	/// <summary>
	/// Platform hooks behind the ExternalFunctions facade.
	/// </summary>
	public interface IExternalFunctions
	{
		void SetProgress(float val);
		bool PlanetariumLaunch();
		string TargetPlanet();
		void ShowDemoAlert();
		void ShowSinglePlanetModeAlert();
		string ShowSaveFileDialog();
		bool HasMemoryWarning();
	}
}
