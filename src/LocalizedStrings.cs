/*
 * Exposes one shared AppResources instance through an instance property, so bindings can reach the
 * localized strings.
 */
using System.Resources;
using ApplicationSettings.Resources;
namespace ApplicationSettings
{
    	public class LocalizedStrings
	    {
		    private static AppResources _localizedResources = new AppResources();

		    public AppResources LocalizedResources { get { return _localizedResources; } }
	    }
}
