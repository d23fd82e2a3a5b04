/*
 * Carries the settings an agent hands to the benchmark classes; the constructor's INVALID parse
 * method makes RunXmlBench do nothing until PreProcess picks a model.
 */
using System;
using System.IO;
 
namespace XMLmark {
    public class RunParams {
	public  int parseMethod;
	public float contentModPercent;
	public float structModPercent;
	public float selectPercent;
	public float validatePercent;
	public bool serialization;
	public bool validation;
	public byte[] input;
	public MemoryStream output;
	public String schemaFile;
	
	public RunParams() {
	    parseMethod=XmlModel.INVALID;
	    selectPercent=0;
	    validatePercent=0;
	    serialization=false;
	    validation=true;
	    contentModPercent=0;
	    structModPercent=0;
	    input=null;
	    schemaFile=null;
	    // Each instance has one output stream, and BenchDOM empties it before each save so it can
	    // be reused across iterations.
	    output=new MemoryStream();
	}
    }//endof class
}
