using System;

// Utility class for Loggin and Date Formats
namespace XMLmark {
    public class Util {
	public const String DATEFORMAT = "yyyyMMdd_HHmmss";
	private Util() {} //no instance

	public static String GetFormatedCurrentDate(String format) {
	    // Invariant culture keeps the stamp independent of the machine's locale, and the format
	    // has no colons, so it fits in a file name.
	    return System.DateTime.Now.ToString(format, System.Globalization.DateTimeFormatInfo.InvariantInfo); 
	}//endof method
    }//endof class
}
