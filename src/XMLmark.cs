/*
 * Generates the load and runs the two measured workloads. AgentController runs one thread per
 * agent and blocks until all of them end. Each Agent loops for the whole run, refreshing its
 * RunParams every iteration with a weighted random model and random serialization and validation
 * flags. It counts the iterations that finish in the steady-state window. BenchDOM builds a DOM,
 * reads and changes LineItem prices and structure, and may save the result, while BenchPullParser
 * streams through the same bytes and only reads prices.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.IO;
using System.Collections;
using System.Runtime.InteropServices;
using System.Threading;

namespace XMLmark {
    public class Agent {

      /// <summary>
      /// Index into RunInfo.TotalTransactions; each agent writes only its own slot, so threads do
      /// not share a counter.
      /// </summary>
      private int agentID;
      private DateTime startTime;
      private DateTime endTime;
      private DateTime currentTime;
      private DateTime SteadyStateStart;
      private DateTime SteadyStateEnd;
      private long runLength;
      private Random xmlRand;
      private RunParams runParams;

      public Agent(int id) {
        agentID = id;
	// Total loop time in seconds; with the defaults it is 10 + 20 + 10 = 40.
	runLength = RunInfo.RampUp + RunInfo.SteadyState + RunInfo.RampDown;  //In Seconds
        xmlRand = new Random();
      }

      public int SelectXmlModel() {
        // trxMix holds cumulative weights in ascending order, so the first entry at or above the
        // draw wins. With PullParser 30 and DOM 70, the entries are 300000 and 1000000 and
        // TotalWeight is 1000000. A draw from 1 to 300000 picks PullParser and a higher draw picks
        // DOM.
        int xmlRandNumber = xmlRand.Next(1, (int)RunInfo.TotalWeight);
        for (int i=0 ; i<RunInfo.trxMix.Length; i++) {
          if (xmlRandNumber <= RunInfo.trxMix[i].weight) {
 	    return RunInfo.trxMix[i].parseType;
          }
        }
        // Returned when no cumulative weight reaches the draw; RunXmlBench then runs nothing for
        // this iteration.
        return XmlModel.INVALID;
      }

      public bool IsSerializationRequired() {
	int serializationRandNumber = xmlRand.Next(1, 1000000);
	// The percentage is scaled by WEIGHT_MULTIPLIER to a count out of a million. For example, 50
	// gives 500000, so draws from 1 to 500000 out of 1 to 999999 return true, about half of them.
	if (serializationRandNumber <= (RunInfo.WEIGHT_MULTIPLIER * RunInfo.Serialization)) {
	     return true;
	}
	return false;
      }

      public bool IsValidationRequired() {
	int validationRandNumber = xmlRand.Next(1, 1000000);
	if (validationRandNumber <= (RunInfo.WEIGHT_MULTIPLIER * RunInfo.Validation)) {
	     return true;
	}
	return false;
      }

      public int SelectDocument() {
	//Always selects the first document in the list.
	return RunInfo.DOCINDEX;
      }

      /// <summary>
      /// Sets once per agent the fields that stay fixed for the run; PreProcess then overwrites the
      /// per-iteration fields of this same instance.
      /// </summary>
      public void InitProcess() {
	/* Initialize the Paramters that will be passed into the
	   benchmark method call.
	*/
        runParams = new RunParams();
	runParams.selectPercent = RunInfo.Selection;
	runParams.validatePercent = RunInfo.Validation;
	runParams.contentModPercent = RunInfo.ContentModification;
	runParams.structModPercent = RunInfo.StructureModification;
	runParams.schemaFile = RunInfo.SchemaFile;
      }

      public void PreProcess() {
	//These data members must be updated at each transaction
	//iteration.
	runParams.input = RunInfo.xmlList[(SelectDocument())].data;
	runParams.parseMethod = SelectXmlModel();
	runParams.serialization = IsSerializationRequired();
	runParams.validation = IsValidationRequired();
      }      
      public void Process() {
        try {
	   // Exceptions from a transaction are printed and swallowed, so the iteration still ends and
	   // can still be counted.
	   RunXmlBench.runTimeTest(runParams);
        } catch (Exception Ex) {
	   Console.WriteLine("Exception in RunXmlBench.runTimeTest {0}", Ex);
        }
      }
      public void PostProcess() {
	//do nothing
      }

      /// <summary>
      /// The agent thread's body. Iterations run until runLength seconds have passed since the
      /// start; only those that finish inside the steady state are counted.
      /// </summary>
      public void Start() {
	startTime = DateTime.Now;
	// The ramp-up and steady-state boundaries come from this agent's own start time, so agents
	// started at slightly different moments have slightly shifted windows.
	endTime = startTime.AddSeconds(runLength);
	SteadyStateStart = startTime.AddSeconds(RunInfo.RampUp);
	SteadyStateEnd = SteadyStateStart.AddSeconds(RunInfo.SteadyState);
	InitProcess();
	currentTime = startTime;
	// The clock is checked only between iterations, so the last iteration can run past endTime.
	while (currentTime < endTime) {
	  PreProcess();
	  Process();
	  PostProcess();
	  currentTime = DateTime.Now;
	  // Only the finish time is tested, so an iteration that began in ramp-up but ended after
	  // SteadyStateStart is counted.
	  if (currentTime >= SteadyStateStart && currentTime <= SteadyStateEnd) {
	    RunInfo.TotalTransactions[agentID]++;
	  }
	}
      }

    } //endof class


    public class AgentController {
      
      private int agentCnt = 0;
      private ArrayList agentList = null;
      public AgentController() {
        agentCnt = RunInfo.Agents;
        agentList = new ArrayList();
	for (int agentID=0; agentID<agentCnt; agentID++) {
	  Agent tmpAgent = new Agent(agentID);
	  Thread tmpThread = new Thread(new ThreadStart(tmpAgent.Start));
	  agentList.Add(tmpThread);
	}
      }
      public void LaunchAgents() {
	//All the threads are launched in this method.
	for (int agentID=0; agentID<agentCnt; agentID++) {
	  Thread thrd = (Thread)agentList[agentID];
	  thrd.Start();
	}

        /* Wait untill all the threads are done. 
           Call the Join method so that main thread blocks untill worker threads are done.
        */
	for (int agentID=0; agentID<agentCnt; agentID++) {
	  Thread thrd = (Thread)agentList[agentID];
	  // Joining every thread means Report.Generate, which Main calls next, sees each agent's final
	  // count.
	  thrd.Join();
	}
      }
    }//endof class

    public class BenchDOM {

        XmlReader reader;
        RunParams rParams;

        /// <summary>
        /// Any validation event prints the reader position and the message, then ends the whole
        /// process with code -3.
        /// </summary>
        public void ValidationCallBack(Object sender, ValidationEventArgs args) {
            // XmlTextReader of the XmlValidatingReader is used to determine position in the file.            
            XmlTextReader xmlTextReader = (XmlTextReader)((XmlValidatingReader)reader).Reader;    
            Console.Error.WriteLine("Position in file: (" + xmlTextReader.LineNumber + "," +
                                      xmlTextReader.LinePosition + ")" + args.Message);
            Console.Error.Write(args.Exception.StackTrace); 
            Environment.Exit(-3);
        }


        //build method builds the DOM and enables validation if needed.
        //@return: XmlDocument, reference to the DOM created.
        protected XmlDocument build() {

	    bool validation = rParams.validation;
	    String schFileName = rParams.schemaFile;
	    byte[] input = rParams.input;

            MemoryStream readStream = new MemoryStream(input);
            XmlTextReader textReader = new XmlTextReader(readStream);
            reader = textReader;

            if (validation) {
                try {
                    // The reader field must hold the validating wrapper, because
                    // ValidationCallBack casts it back to reach the inner XmlTextReader for line
                    // numbers.
                    reader = new XmlValidatingReader(reader);
                    XmlSchemaCollection myschema = new XmlSchemaCollection();

                    // The schema file is registered under a fixed target namespace; a failure to
                    // load it ends the process with code -1.
                    myschema.Add("http://www.sun.com/schema/spidermarkexpress/sm-inv", schFileName);
                    ((XmlValidatingReader)reader).ValidationEventHandler += new ValidationEventHandler(ValidationCallBack);
                    ((XmlValidatingReader)reader).Schemas.Add(myschema);
                
                } catch (Exception e) {
                    Console.Error.WriteLine(e.StackTrace);
                    Environment.Exit(-1);
                }
            }
            XmlDocument doc = new XmlDocument();

            try {
                // Loading through the validating reader validates the document while the DOM is
                // built; a parse failure exits with code -1.
                doc.Load(reader);
            } catch (Exception e) {
                Console.Error.WriteLine(e.StackTrace);
                Environment.Exit(-1);
            }

            return doc;
        }

        //output method outputs the generated xml file
        //@params: doc, the DOM document.
        //@return void
        protected void output(XmlDocument doc) {
            try {
	        rParams.output.SetLength(0);  //This line was added here to reset the byte array for repeated iterations
                doc.Save(rParams.output);
            } catch (Exception e) {
                    Console.Error.WriteLine(e.StackTrace);
                    Environment.Exit(-2);
            }
        }

        //walk selects nodes based on 
        //input parameters.
        //@params: doc -- DOM representation of the XML document
        //@return: void
        protected void walk(XmlDocument doc) {

            XmlElement rootElement = doc.DocumentElement;

            XmlNode header = rootElement.FirstChild;
            while (header.NodeType != XmlNodeType.Element  ||
                    header.Name != "Header") {
                    header = header.NextSibling;
            }

            XmlNode lineItemCount = header.LastChild;
            while (lineItemCount.NodeType != XmlNodeType.Element ||
                     lineItemCount.Name != "LineItemCountValue") {
                        lineItemCount = lineItemCount.PreviousSibling;
            }
            int tot = Convert.ToInt32(lineItemCount.InnerText);
            // With selectPercent 50 and a count of 20, selectp is (int)(0.5 × 20) = 10 LineItems;
            // any fraction is truncated.
            int selectp = (int)((rParams.selectPercent/100f)*tot);

            XmlNode node = header.NextSibling;
            for(int cnt=0; cnt<selectp && node!=null; node = node.NextSibling) {
                if(node.NodeType == XmlNodeType.Element &&
                     node.Name == "LineItem") {
                        // Reads the first GrossUnitPriceAmount anywhere under the LineItem, taking
                        // its currencyId and the text of its first child.
                        XmlNodeList childList = node.SelectNodes(".//GrossUnitPriceAmount");
                        XmlElement gross  = (XmlElement)childList.Item(0);
                        String curName  = gross.GetAttribute("currencyId");
                        String grossPriceStr  = gross.FirstChild.InnerText;
                        cnt++;
                }
            }
        }

        //modify the document based on select parameters
        //@params: doc, the DOM document
        //return void
        protected void modify(XmlDocument doc) {

            XmlElement rootElement = doc.DocumentElement;

            XmlNode header = rootElement.FirstChild;
            while (header.NodeType != XmlNodeType.Element  ||
                    header.Name != "Header") {
                    header = header.NextSibling;
            }

            XmlNode lineItemCount = header.LastChild;
            while (lineItemCount.NodeType != XmlNodeType.Element ||
                     lineItemCount.Name != "LineItemCountValue") {
                        lineItemCount = lineItemCount.PreviousSibling;
            }
            int tot = Convert.ToInt32(lineItemCount.InnerText);
            // Both counts come from the same total; for example, contentModPercent 10 and
            // structModPercent 20 with 20 items give 2 and 4.
            int contentModp = (int)((rParams.contentModPercent/100f)*tot);
            int structModp = (int)((rParams.structModPercent/100f)*tot);

            XmlNode node = header.NextSibling;
            for(int cnt=0; cnt<contentModp && node!=null; node = node.NextSibling) {
                if(node.NodeType == XmlNodeType.Element &&
                     node.Name == "LineItem") {
                        XmlNodeList childList = node.SelectNodes(".//GrossUnitPriceAmount");
                        XmlElement gross  = (XmlElement)childList.Item(0);
                        float valFloat  = Convert.ToSingle(gross.FirstChild.InnerText);
                        // Each selected price is raised by 10%, so 100 becomes about 110, and the
                        // result is written back as text.
                        valFloat = valFloat*1.10f;
                        gross.FirstChild.InnerText = Convert.ToString(valFloat);
                        cnt++;
                }
            }

            if(structModp>0) {
                // The first node after Header is used as the template LineItem, and its first
                // child's text is the starting line number; both are captured before anything is
                // removed.
                XmlNode sampleLineItem = header.NextSibling;
                XmlNode sampleLineItemNumberNode = sampleLineItem.FirstChild;
                Int32 lineItemNumber = Convert.ToInt32(sampleLineItemNumberNode.FirstChild.InnerText);

                node = header.NextSibling;
                // Removes the first structModp LineItem children, saving the next sibling before
                // each removal because RemoveChild detaches the node.
                for(int cnt=0; cnt<structModp; ) {
                    XmlNode nextNode = node.NextSibling;
                    if(node.NodeType == XmlNodeType.Element && node.Name == "LineItem") {
                        rootElement.RemoveChild(node);
                        cnt++;
                    }
                    node = nextNode;
                }
                // New items are numbered from the template's number shifted by the total; for
                // example, template 1 and total 20 give 21, 22 and so on.
                lineItemNumber += tot;

                // If removal stopped on another LineItem, the insertion point moves to just past
                // the last LineItem in the root. Otherwise the clones go before the node where
                // removal stopped, or at the end when that node is null.
                if(node != null && node.NodeType == XmlNodeType.Element && node.Name == "LineItem") {
                    node = rootElement.LastChild;
                    while (node.Name != "LineItem") {
                        node = node.PreviousSibling;
                    }
                    node = node.NextSibling;
                }
                for (int i=0; i<structModp; i++) {
                    // Deep clones of the template replace the removed items one for one, so the
                    // number of LineItems stays the same.
                    XmlNode clonedLineItem = sampleLineItem.CloneNode(true);
                    clonedLineItem.FirstChild.InnerText= Convert.ToString(lineItemNumber++);
                    rootElement.InsertBefore(clonedLineItem,node);
                }
            }
       }
       /// <summary>
       /// walk runs before modify, so selection reads the prices as loaded; output happens only
       /// when PreProcess drew serialization.
       /// </summary>
       public void runTimeTest(RunParams r) {
           rParams = r;
           XmlDocument doc = build();
           walk(doc);
           modify(doc);
           if (r.serialization) {
               output(doc);
           }
       }
    }//endof class
}

namespace XMLmark {

    public class BenchPullParser {
        const string GROSS_UNIT_PRICE_AMT = "GrossUnitPriceAmount";
        XmlReader reader = null;

        //walk selects nodes based on pull parsing model.
        //@params selectPercent -- test parameter. Specifies percent of nodes to be selected
        //@returns void
        private void walk(float selectPercent) {
            // MoveToContent skips whitespace, comments and processing instructions, so the loop
            // advances until the reader stands on the LineItemCountValue element.
            while (reader.MoveToContent() != XmlNodeType.Element || reader.Name != "LineItemCountValue") {
                reader.Read();
            }
            reader.MoveToElement();
            int total = Convert.ToInt32(reader.ReadElementString());
            int selectp = (int) ((selectPercent/100f)*total);
            
            for(int cnt=0; cnt<selectp; ) {
                // Each pass finds the next GrossUnitPriceAmount start tag in document order.
                // ReadElementString then moves past it, so the next pass finds the following one.
                while (reader.MoveToContent() != XmlNodeType.Element || reader.Name != GROSS_UNIT_PRICE_AMT) {
                    reader.Read();
                }
                reader.MoveToAttribute("currencyId");
                String curName = reader.Value;
                reader.MoveToElement();
                String grossPriceStr  = reader.ReadElementString();
                cnt++;
            }
        }

    public void ValidationCallBack(Object sender, ValidationEventArgs args) {

        // XmlTextReader of the XmlValidatingReader is used to determine position in the file.          

        XmlTextReader xmlTextReader = (XmlTextReader)((XmlValidatingReader)reader).Reader;    
        Console.Error.WriteLine("Position in file: (" + xmlTextReader.LineNumber + "," +
                                  xmlTextReader.LinePosition + ")" + args.Message);
        Console.Error.Write(args.Exception.StackTrace); 
        Environment.Exit(-3);

    }

    public void runTimeTest (RunParams r) {
	MemoryStream readStream = new MemoryStream(r.input);
	bool validation = r.validation;
        XmlTextReader textReader = new XmlTextReader(readStream);
        reader = textReader;

        try {
            if (validation) {
                // With validation on, nodes are validated as walk reads them, and walk stops after
                // the last selected price, so content after that is never read.
                reader = new XmlValidatingReader(reader);
                XmlSchemaCollection myschema = new XmlSchemaCollection();
                myschema.Add("http://www.sun.com/schema/spidermarkexpress/sm-inv", r.schemaFile);
                ((XmlValidatingReader)reader).ValidationEventHandler += new ValidationEventHandler(ValidationCallBack);
                ((XmlValidatingReader)reader).Schemas.Add(myschema);
            }                
        } catch (Exception e) {
            Console.Error.WriteLine(e.StackTrace);
            Environment.Exit(-1);
        }

	walk(r.selectPercent);
    }//endof runTimeTest()
  }
}
