/*
 * Reads and writes INI-file keys through the kernel32 profile-string functions, so it works only
 * on Windows, and the path given at construction is used for every call.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace XMLmark {
    public class Properties {
        String path;
        public Properties(String INIPath) {
            path = INIPath;
        }
        [DllImport("kernel32")]
	private static extern long WritePrivateProfileString(string section,
							 string key,
							 string val,
							 string filePath);
        [DllImport("kernel32")]
	private static extern int GetPrivateProfileString(string section,
							  string key,
							  string def,
							  StringBuilder retVal,
							  int size,
							  string filePath);
        public void PutValue(String Section, String Key, String Value) {
	    WritePrivateProfileString (Section, Key, Value, path);
        }
	
        public String GetValue (String Section, String Key) {
	    StringBuilder temp = new StringBuilder(255);
	    // A missing key returns the empty default, and a value longer than the 255-character
	    // buffer comes back cut short.
	    GetPrivateProfileString(Section, Key, "", temp, 255, path);
	    return temp.ToString();
    	}	        
    }//endof class
}
