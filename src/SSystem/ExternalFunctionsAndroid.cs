/*
 * Implements IExternalFunctions with inert results: the void methods do nothing, the bool methods
 * return false and the string methods return an empty string. They are explicit interface
 * implementations, so they are reachable only through an IExternalFunctions reference, as
 * ExternalFunctions holds them.
 */
using UnityEngine;

namespace SSystem
{
    public class ExternalFunctionsAndroid : IExternalFunctions
    {

        #region IExternalFunctions implementation
        void IExternalFunctions.SetProgress(float val)
        {
        }

        bool IExternalFunctions.PlanetariumLaunch()
        {
            return false;
        }

        string IExternalFunctions.TargetPlanet()
        {
            return string.Empty;
        }

        void IExternalFunctions.ShowDemoAlert()
        {
        }

        void IExternalFunctions.ShowSinglePlanetModeAlert ()
        {
        }

		string IExternalFunctions.ShowSaveFileDialog ()
		{
			return string.Empty;
		}

		bool IExternalFunctions.HasMemoryWarning ()
		{
			return false;
		}

        #endregion

    }
}
