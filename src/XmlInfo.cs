/*
 * Loads one configured XML file fully into memory so that agents parse bytes rather than reading
 * the disk; if the file cannot be opened, the process ends with code -4.
 */
using System;
using System.IO;

namespace XMLmark {
     public class XmlInfo {
        public String name;
	public int size;
	public byte[] data;
	
	public XmlInfo(String file) {
	    FileStream inFile=null;
	    try {
		inFile = new FileStream(file, FileMode.Open);
	    } catch (Exception excp){
		Console.Error.WriteLine("Error opening " + file + ": " + excp.Message);
		Console.Error.WriteLine(excp.StackTrace);
		System.Environment.Exit(-4);
	    }
	    name = file;
	    size = (int) inFile.Length;
	    data = new byte[size];
	    
	    int readBytes = 0;
	    // Read can return fewer bytes than requested, so it repeats until the buffer is full.
	    do {
		readBytes += inFile.Read(data, readBytes, size-readBytes);
	    } while (readBytes < data.Length);

	    inFile.Close();
	}
    }
}
