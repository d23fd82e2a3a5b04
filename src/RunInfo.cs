using System;
using System.IO;

namespace XMLmark {
    /// <summary>
    /// Process-wide settings and results shared by all agents, filled by Init.
    /// </summary>
    public class RunInfo {
        public const int WEIGHT_MULTIPLIER = 10000; //this value is used to store
                                                    //weight as whole numbers,
                                                    //as opposed to a float
        // separator
        public const String SEPARATOR = ", "; 
        public const int DOCINDEX = 0; //for now assume we always use the first doc

	public static int Agents;
	public static float PullParserUsage;
	public static float DOMUsage;
	public static float Selection;
	public static float Validation;
	public static float ContentModification;
	public static float StructureModification;
	public static float Serialization;
	public static int RampUp;
	public static int SteadyState;
	public static int RampDown;
	public static int XMLDocCount;
	public static String SchemaFile;
	public static String OutputDir;
	public static String OutputFilePrefix;
    public static float TotalWeight = 0;
    public static float Throughput = 0;
	public static XmlInfo[] xmlList;
	public static TransactionWeight[] trxMix;
	public static long[] TotalTransactions;

	public RunInfo() {
	}

	public static void Default() {
	  Agents=1;
	  PullParserUsage=50;
	  DOMUsage=50;
	  Selection=50;
	  Validation=50;
	  ContentModification=50;
	  StructureModification=50;
	  Serialization=50;
	  RampUp=10;
	  SteadyState=20;
	  RampDown=10;
	  XMLDocCount=0;
	  SchemaFile="";
	  OutputDir=".\\";
	  OutputFilePrefix="XmlMark_";
	}
	
	public static void ComputeResults() {
	    	//This currently calculates throughput based on total transactions and steady state time.

	    	long totalTrx = 0;

			for(int i=0; i<Agents; i++) {
		    	totalTrx = totalTrx + TotalTransactions[i];
	    	}
            // Transactions per second of steady-state time, e.g. 600 transactions over 20 seconds
            // gives 30. SteadyState 0 yields infinity or NaN rather than an exception, since this
            // is float division.
            Throughput = (float) totalTrx / SteadyState;
	    Console.WriteLine ("Transactions per second = {0:00.00000}", Throughput);
	}
	
	//Expects a valid StringWriter to be opened and passed in as its argument
	public static void Print(TextWriter tw) {
		tw.WriteLine("******* XMLMark Report Summary *******");
		tw.WriteLine("      ");
		PrintConfig(tw);
		tw.WriteLine("      ");
		PrintResults(tw);
	}
	
	//Expects a valid StringWriter to be opened and passed in as its argument
	public static void PrintConfig(TextWriter tw) {
		tw.WriteLine("XMLMark Configuration:");

		tw.WriteLine("Agents                = " + Agents);
		tw.WriteLine("PullParserUsage       = " + PullParserUsage);
		tw.WriteLine("DOMUsage              = " + DOMUsage);
		tw.WriteLine("Selection             = " + Selection);
		tw.WriteLine("Validation            = " + Validation);
		tw.WriteLine("ContentModification   = " + ContentModification);
		tw.WriteLine("StructureModification = " + StructureModification);
		tw.WriteLine("Serialization         = " + Serialization);
		tw.WriteLine("RampUp                = " + RampUp);
		tw.WriteLine("SteadyState           = " + SteadyState);
		tw.WriteLine("RampDown              = " + RampDown);
		tw.WriteLine("XMLDocCount           = " + XMLDocCount);
		tw.WriteLine("SchemaFile            = " + SchemaFile);
		tw.WriteLine("OutputDir             = " + OutputDir);
		tw.WriteLine("OutputFilePrefix      = " + OutputFilePrefix);
	}
	
	//Expects a valid StringWriter to be opened and passed in as its argument
	public static void PrintResults(TextWriter tw) {
         tw.WriteLine("XMLMark Results: ");	
	     // 00.00000 pads to two integer digits and five decimals, so 3.5 prints as 03.50000.
	     tw.WriteLine("Throughput            = {0:00.00000}" + " " + "Transactions/Seconds", Throughput);
	}

	//Expects a valid StringWriter to be opened and passed in as its argument
	public static void PrintRawData(TextWriter tw, bool headerRequired) {
		
		// The header columns must stay in the same order as the values written below.
		if(headerRequired) { //print header
	        tw.Write("NumAgents, PullParserpercent, DOMpercent, SelectionPercent, ValidationPercent,");
                tw.Write("ContentModificationPercent, StructureModificationPercent, SerializationPercent,");
                tw.Write("TransactionsPerSecond, XMLFileSize, XMLFile");
	        tw.Write("\r\n");
		}
            // {0:00} pads to two digits, so 5 agents print as 05.
            tw.Write("{0:00}", Agents);
	    	tw.Write(SEPARATOR);
            tw.Write("{0:00}", PullParserUsage);
	    	tw.Write(SEPARATOR);
            tw.Write("{0:00}", DOMUsage);
	    	tw.Write(SEPARATOR);
            tw.Write("{0:00}", Selection);
	    	tw.Write(SEPARATOR);
            tw.Write("{0:00}", Validation);
	    	tw.Write(SEPARATOR);
            tw.Write("{0:00}", ContentModification);
	    	tw.Write(SEPARATOR);
            tw.Write("{0:00}", StructureModification);
	    	tw.Write(SEPARATOR);
            tw.Write("{0:00}", Serialization);
	    	tw.Write(SEPARATOR);
            tw.Write("{0:00.00000}", Throughput);
	    	tw.Write(SEPARATOR);
            // Only the first document is reported, which is the one every agent processes. This
            // needs XMLDocCount to be at least 1.
            tw.Write(xmlList[DOCINDEX].size);
	    	tw.Write(SEPARATOR);
            tw.Write(xmlList[DOCINDEX].name);
	    	tw.Write("\r\n");
	}

	//Debug method to print
	public static void Debug(String name, float data) {
		Console.WriteLine ("<Debug> Name = {0}, Value = {1}", name, data);
	}
	public static bool isDataNull(String data) {
		if(data == null || data.Equals("")) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Run this once per process, before any agent is built. TotalWeight is added to here and would
	/// double on a second call.
	/// </summary>
	public static void Init(Properties prop) {
	  //Parse 'agents' and check for error conditions.
	  if(!isDataNull(prop.GetValue ("CONFIG", "Agents"))) {
		Agents=Convert.ToInt32(prop.GetValue ("CONFIG", "Agents"),10);
	  }
	  //Parse 'PullParserUsage' and check for error conditions.
	  if(!isDataNull(prop.GetValue ("CONFIG", "PullParserUsage"))) {
		PullParserUsage=Convert.ToSingle(prop.GetValue ("CONFIG", "PullParserUsage"));
	  }
	  //Parse 'DOMUsage' and check for error conditions.
	  if(!isDataNull(prop.GetValue ("CONFIG", "DOMUsage"))) {
		DOMUsage=Convert.ToSingle(prop.GetValue ("CONFIG", "DOMUsage"));
	  }
	  //Parse 'Selection' and check for error conditions.
	  if(!isDataNull(prop.GetValue ("CONFIG", "Selection"))) {
		Selection=Convert.ToSingle(prop.GetValue ("CONFIG", "Selection"));
	  }
	  //Parse 'Validation' and check for error conditions.
	  if(!isDataNull(prop.GetValue ("CONFIG", "Validation"))) {
		Validation=Convert.ToSingle(prop.GetValue ("CONFIG", "Validation"));
	  }
	  //Parse 'ContentModification' and check for error conditions.
	  if(!isDataNull(prop.GetValue ("CONFIG", "ContentModification"))) {
		ContentModification=Convert.ToSingle(prop.GetValue ("CONFIG", "ContentModification"));
	  }
	  //Parse 'StructureModification' and check for error conditions.
	  if(!isDataNull(prop.GetValue ("CONFIG", "StructureModification"))) {
		StructureModification=Convert.ToSingle(prop.GetValue ("CONFIG", "StructureModification"));
	  }
	  //Parse 'Serialization' and check for error conditions.
	  if(!isDataNull(prop.GetValue ("CONFIG", "Serialization"))) {
		Serialization=Convert.ToSingle(prop.GetValue ("CONFIG", "Serialization"));
	  }
	  //Parse 'RampUp' and check for error conditions.
	  RampUp=Convert.ToInt32(prop.GetValue ("CONFIG", "RampUp"),10);
	  //Parse 'SteadyState' and check for error conditions.
	  SteadyState=Convert.ToInt32(prop.GetValue ("CONFIG", "SteadyState"),10);
	  //Parse 'RampDown' and check for error conditions.
	  RampDown=Convert.ToInt32(prop.GetValue ("CONFIG", "RampDown"),10);
	  //Parse 'XMLDocCount' and check for error conditions.
	  if(!isDataNull(prop.GetValue ("CONFIG", "XMLDocCount"))) {
		XMLDocCount=Convert.ToInt32(prop.GetValue ("CONFIG", "XMLDocCount"),10);
		if(XMLDocCount<=0) {
		    Console.WriteLine("XMLDocCount is invalid. Please check the config file and rerun");
		    System.Environment.Exit(-1);
		}
	  }
	  //Parse 'SchemaFile' and check for error conditions.
	  SchemaFile=prop.GetValue ("CONFIG", "SchemaFile");
	  // A schema is required only when some iterations may validate.
	  if((Validation>0) && (SchemaFile.Equals(""))) {
		Console.WriteLine("SchemaFile is invalid. Please check the config file and rerun");
		System.Environment.Exit(-1);
	  }
	  //Parse 'OutputDir' and check for error conditions.
	  OutputDir=prop.GetValue ("CONFIG", "OutputDir");
	  //Parse 'OutputFilePrefix' and check for error conditions.
	  OutputFilePrefix=prop.GetValue ("CONFIG", "OutputFilePrefix");

	  TotalTransactions = new long[Agents];
	  xmlList = new XmlInfo[XMLDocCount];
	  for(int i=0; i< XMLDocCount; i++) {
		// Document keys are numbered from 1 in the CONFIG section, so XML_FILE_1 fills xmlList[0].
		String keyName = "XML_FILE_"+Convert.ToString((i+1),10);
		if(isDataNull(prop.GetValue ("CONFIG", keyName))) {
		    Console.WriteLine("{0} is invalid. Please check the config file and rerun", keyName);
		    System.Environment.Exit(-1);
		}
		// Each file is read fully into memory here, before any agent starts.
		XmlInfo info = new XmlInfo(prop.GetValue ("CONFIG", keyName));
		xmlList[i] = info;
	  }
	
      trxMix = new TransactionWeight[] {new TransactionWeight("PullParser", XmlModel.PullParser, PullParserUsage),
                  new TransactionWeight("DOM", XmlModel.DOM, DOMUsage)};
	  Array.Sort(trxMix);
      //Update weight with the multiplier to allow accurate comparison
	  //Makes weight a preserved whole number calculations
      for (int k = 0; k < trxMix.Length; k++) {
         // Scales percentages to whole numbers: 30 and 70 become 300000 and 700000, with
         // TotalWeight 1000000.
         trxMix[k].weight = trxMix[k].weight * WEIGHT_MULTIPLIER;
         TotalWeight += trxMix[k].weight;
      }
      // Turns the weights into running totals, so 300000 and 700000 become 300000 and 1000000.
      for (int i = 1; i < trxMix.Length; i++) {
         trxMix[i].weight = trxMix[i].weight + trxMix[i-1].weight;
      }
		  
	  // Initialize to 0
	  for(int i = 0; i < Agents; i++) {
	    TotalTransactions[i] = 0;
	  }
	}
  }//endof class
}
