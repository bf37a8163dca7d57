/*
 * Holds one process-wide splash screen reference in a settable static property.
 */
namespace IxroVex.Utils {

public class SplashScreenHelper
{
	public static IRSSplashScreen Instance { get; set; }
}
    
}
