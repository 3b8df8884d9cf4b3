/*
 * Supplies the iOS Facebook implementation to the loader base, fetching its component or adding
 * one if absent.
 */
namespace Facebook
{
    using FB;
    using UnityEngine;

    public class IOSFacebookLoader : CompiledFacebookLoader
    {
        protected override IFacebook fb
        {
            get
            {
                return FBComponentFactory.GetComponent<IOSFacebook>(IfNotExist.AddNew);
            }
        }
    }
}
