/*
 * Static front for platform services: load progress, planetarium launch, target planet, alerts,
 * save dialog and memory warnings. Each method forwards to one IExternalFunctions instance, which
 * the static constructor sets to ExternalFunctionsAndroid before any call can reach it.
 */
using UnityEngine;

namespace SSystem
{
    public static class ExternalFunctions
    {
        private static IExternalFunctions _impl;

        static ExternalFunctions()
        {
            _impl = new ExternalFunctionsAndroid();
        }

        public static void SetProgress(float progress)
        {
            _impl.SetProgress(progress);
        }

        public static bool PlanetariumLaunch()
        {
            return _impl.PlanetariumLaunch();
        }

        public static string TargetPlanet()
        {
            return _impl.TargetPlanet();
        }

        public static void ShowDemoAlert()
        {
            _impl.ShowDemoAlert();
        }

        public static void ShowSinglePlanetModeAlert()
        {
            _impl.ShowSinglePlanetModeAlert();
        }
        
        public static string ShowSaveFileDialog()
        {
            return _impl.ShowSaveFileDialog();
        }

		public static bool HasMemoryWarning()
		{
			return _impl.HasMemoryWarning();
		}
    }
}
